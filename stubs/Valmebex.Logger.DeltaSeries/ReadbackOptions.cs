// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries): what a readback reads and how.
using System;
using System.Net;

namespace Valmebex.Logger.DeltaSeries
{
    /// <summary>
    /// What a readback reads from a logger, over which dates and channels, and by which way.
    /// </summary>
    public class ReadbackOptions
    {
        /// <summary>
        /// Which data a readback reads.
        /// </summary>
        public enum ReadbackType
        {
            LastTriggerEvent,
            LastReadback,
            SinceLastReadback,
            UserDates,
        }

        public ReadbackOptions(ReadbackType type, DateTime start, DateTime end)
        {
            Type = type;
            Start = start;
            End = end;
            CommunicationMode = CommunicationMethod.Local;
        }

        public ReadbackType Type { get; private set; }

        public DateTime Start { get; private set; }

        public DateTime End { get; private set; }

        /// <summary>
        /// Gets or sets the channels to read; null for all.
        /// </summary>
        public Channel[] SelectedChannels { get; set; }

        public bool SendSMSDataToHost { get; set; }

        public CommunicationMethod CommunicationMode { get; set; }

        public Uri FTPUri { get; set; }

        public NetworkCredential FTPCredentials { get; set; }
    }
}
