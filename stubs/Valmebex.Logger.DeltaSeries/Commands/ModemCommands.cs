// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Commands): the commands of the modem: its windows, SMS numbers, FTP and time sync.
using System;
using Valmebex.Logger.DeltaSeries.Fields;

namespace Valmebex.Logger.DeltaSeries.Commands
{
    /// <summary>
    /// When the modem transmits, receives and stands by, and how it sends its data: "#MPS=...". Each window has a
    /// start and end time, the days it opens on (Monday first) and, for transmit and receive, how often it opens.
    /// </summary>
    public class ModemPowerSchedule : DeltaCommand
    {
        public ModemPowerSchedule(string sendPrefix, string receivePrefix)
            : base("MPS", sendPrefix, receivePrefix)
        {
            IsFTPEnabled = Add(new Field<bool?>(false));
            OldestDataFirst = Add(new Field<bool?>(false));
            TransmitInterval = Add(new Field<TimeInterval>(TimeInterval.None));
            TransmitWindowStart = Add(new Field<DateTime>());
            TransmitWindowEnd = Add(new Field<DateTime>());
            TransmitWindowDayFlags = Add(new FieldMultiFlag(7));
            RecieveInterval = Add(new Field<TimeInterval>(TimeInterval.None));
            RecieveWindowStart = Add(new Field<DateTime>());
            RecieveWindowEnd = Add(new Field<DateTime>());
            RecieveWindowDayFlags = Add(new FieldMultiFlag(7));
            StandbyWindowStart = Add(new Field<DateTime>());
            StandbyWindowEnd = Add(new Field<DateTime>());
            StandbyWindowDayFlags = Add(new FieldMultiFlag(7));
        }

        /// <summary>
        /// Gets whether the logger sends its data by FTP rather than by SMS.
        /// </summary>
        public Field<bool?> IsFTPEnabled { get; private set; }

        public Field<bool?> OldestDataFirst { get; private set; }

        public Field<TimeInterval> TransmitInterval { get; private set; }

        public Field<DateTime> TransmitWindowStart { get; private set; }

        public Field<DateTime> TransmitWindowEnd { get; private set; }

        public FieldMultiFlag TransmitWindowDayFlags { get; private set; }

        public Field<TimeInterval> RecieveInterval { get; private set; }

        public Field<DateTime> RecieveWindowStart { get; private set; }

        public Field<DateTime> RecieveWindowEnd { get; private set; }

        public FieldMultiFlag RecieveWindowDayFlags { get; private set; }

        public Field<DateTime> StandbyWindowStart { get; private set; }

        public Field<DateTime> StandbyWindowEnd { get; private set; }

        public FieldMultiFlag StandbyWindowDayFlags { get; private set; }
    }

    /// <summary>
    /// The numbers that the logger's SMS messages go to: "#SMC=host 1,host 2,host 3,alarm 1,alarm 2".
    /// </summary>
    public class SMSConfiguration : DeltaCommand
    {
        public SMSConfiguration(string sendPrefix, string receivePrefix)
            : base("SMC", sendPrefix, receivePrefix)
        {
            HostNumber1 = Add(new Field<string>(string.Empty));
            HostNumber2 = Add(new Field<string>(string.Empty));
            HostNumber3 = Add(new Field<string>(string.Empty));
            AlarmNumber1 = Add(new Field<string>(string.Empty));
            AlarmNumber2 = Add(new Field<string>(string.Empty));
        }

        public Field<string> HostNumber1 { get; private set; }

        public Field<string> HostNumber2 { get; private set; }

        public Field<string> HostNumber3 { get; private set; }

        public Field<string> AlarmNumber1 { get; private set; }

        public Field<string> AlarmNumber2 { get; private set; }
    }

    /// <summary>
    /// The FTP server that the logger sends its files to: "#FTP=server,user name,password".
    /// </summary>
    public class FTPConfiguration : DeltaCommand
    {
        public FTPConfiguration(string sendPrefix, string receivePrefix)
            : base("FTP", sendPrefix, receivePrefix)
        {
            FTPServerUrl = Add(new Field<string>(string.Empty));
            Username = Add(new Field<string>(string.Empty));
            Password = Add(new Field<string>(string.Empty));
        }

        public Field<string> FTPServerUrl { get; private set; }

        public Field<string> Username { get; private set; }

        public Field<string> Password { get; private set; }
    }

    /// <summary>
    /// The web script that the logger sets its clock from over GPRS: "#GSD=URL,port".
    /// </summary>
    public class GPRSSyncDetails : DeltaCommand
    {
        public GPRSSyncDetails(string sendPrefix, string receivePrefix)
            : base("GSD", sendPrefix, receivePrefix)
        {
            URL = Add(new Field<string>(string.Empty));
            Port = Add(new Field<int>(80));
        }

        public Field<string> URL { get; private set; }

        public Field<int> Port { get; private set; }
    }

    /// <summary>
    /// Whether the logger corrects its clock, and whether it ignores daylight saving: "#TSY=sync,ignore DST".
    /// </summary>
    public class TimeSync : DeltaCommand
    {
        public TimeSync(string sendPrefix, string receivePrefix)
            : base("TSY", sendPrefix, receivePrefix)
        {
            DoSync = Add(new Field<bool?>(false));
            IgnoreDST = Add(new Field<bool?>(false));
        }

        public Field<bool?> DoSync { get; private set; }

        public Field<bool?> IgnoreDST { get; private set; }
    }
}
