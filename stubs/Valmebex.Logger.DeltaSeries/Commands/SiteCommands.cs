// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Commands): what a logger keeps about its site and its logging period.
using System;
using Valmebex.Logger.DeltaSeries.Fields;

namespace Valmebex.Logger.DeltaSeries.Commands
{
    /// <summary>
    /// The site's name: "#NAM=name".
    /// </summary>
    public class SiteNameCommand : DeltaCommand
    {
        public SiteNameCommand(string sendPrefix, string receivePrefix)
            : base("NAM", sendPrefix, receivePrefix)
        {
            SiteName = Add(new Field<string>(string.Empty));
        }

        public Field<string> SiteName { get; private set; }
    }

    /// <summary>
    /// What the host keeps on the logger: the site's phone number, notes and when it was last read: "#HBK=...".
    /// </summary>
    public class HostBlock : DeltaCommand
    {
        public HostBlock(string sendPrefix, string receivePrefix)
            : base("HBK", sendPrefix, receivePrefix)
        {
            PhoneNumber = Add(new Field<string>(string.Empty));
            Notes = Add(new Field<string>(string.Empty));
            LastRead = Add(new Field<DateTime>());
        }

        public Field<string> PhoneNumber { get; private set; }

        public Field<string> Notes { get; private set; }

        public Field<DateTime> LastRead { get; private set; }
    }

    /// <summary>
    /// The details file that the logger sends with its FTP files: "#FRD=file,site name,site ID".
    /// </summary>
    public class FTPFileDetails : DeltaCommand
    {
        public FTPFileDetails(string sendPrefix, string receivePrefix)
            : base("FRD", sendPrefix, receivePrefix)
        {
            FileName = Add(new Field<string>(@"config\details.txt"));
            SiteName = Add(new Field<string>(string.Empty));
            SiteID = Add(new Field<string>(string.Empty));
        }

        public Field<string> FileName { get; private set; }

        public Field<string> SiteName { get; private set; }

        public Field<string> SiteID { get; private set; }
    }

    /// <summary>
    /// When the logger starts and stops logging: "#LGC=start date,start time,end date,end time".
    /// </summary>
    public class LoggingControl : DeltaCommand
    {
        /// <summary>
        /// The end of a logging period that never ends.
        /// </summary>
        public static readonly DateTime MAX_DATE = new DateTime(2099, 12, 31, 23, 59, 0);

        public LoggingControl(string sendPrefix, string receivePrefix)
            : base("LGC", sendPrefix, receivePrefix)
        {
            StartDate = Add(new Field<DateTime>());
            StartTime = Add(new Field<DateTime>());
            EndDate = Add(new Field<DateTime>(MAX_DATE));
            EndTime = Add(new Field<DateTime>(MAX_DATE));
        }

        public Field<DateTime> StartDate { get; private set; }

        public Field<DateTime> StartTime { get; private set; }

        public Field<DateTime> EndDate { get; private set; }

        public Field<DateTime> EndTime { get; private set; }
    }
}
