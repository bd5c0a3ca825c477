// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries): one Delta Series logger.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valmebex.Logger.DeltaSeries
{
    /// <summary>
    /// A Delta Series logger and its configuration.
    /// </summary>
    public class DeltaLogger
    {
        public DeltaLogger()
        {
            Config = new DeltaConfig();
        }

        /// <summary>
        /// Gets the logger's configuration.
        /// </summary>
        public DeltaConfig Config { get; private set; }

        /// <summary>
        /// Gets the intervals that the channels log at: one second to a day.
        /// </summary>
        public IEnumerable<TimeInterval> DigitalLogIntervals
        {
            get
            {
                return Enum.GetValues(typeof(TimeInterval)).Cast<TimeInterval>()
                    .Where(interval => interval.ToTimeSpan() > TimeSpan.Zero)
                    .GroupBy(interval => interval.ToTimeSpan())
                    .OrderBy(group => group.Key)
                    .Select(group => group.First());
            }
        }

        /// <summary>
        /// Gets whether the logger has the waste water functions (volume and event logging, pumps): the models whose
        /// name ends in "WW".
        /// </summary>
        public bool SupportsWasteWater
        {
            get { return Config.LoggerInformation.LoggerType.Value.EndsWith("WW", StringComparison.Ordinal); }
        }
    }
}
