// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries): one Delta Series logger.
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
    }
}
