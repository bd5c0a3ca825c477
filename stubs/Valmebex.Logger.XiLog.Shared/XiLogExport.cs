// Stand-in for the maker's XiLog shared library (Valmebex.Logger.XiLog.Shared): the export of a site's data for WINS.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DalleRex.CommonData;
using PrimeWorks.CommonData;

namespace Valmebex.Logger.XiLog.Shared
{
    /// <summary>
    /// A site's data to export.
    /// </summary>
    public class XiLogExportSiteData
    {
        public XiLogExportSiteData()
        {
            Channels = new List<XiLogExportChannelData>();
        }

        public string Name { get; set; }

        public string Notes { get; set; }

        public List<XiLogExportChannelData> Channels { get; private set; }
    }

    /// <summary>
    /// A channel's data between two times, to export.
    /// </summary>
    public class XiLogExportChannelData
    {
        public XiLogExportChannelData(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; private set; }

        public DateTime End { get; private set; }

        public bool DetailedTime { get; set; }

        public string Channel { get; set; }

        public bool OutputCalibration { get; set; }

        public double Calibration { get; set; }

        public string CustomDataTypeString { get; set; }

        public LoggingFunctionEnum Type { get; set; }

        public LoggingFunction Average { get; set; }

        public LoggingFunction Minimum { get; set; }

        public LoggingFunction Maximum { get; set; }

        public LoggingFunction Total { get; set; }
    }

    /// <summary>
    /// Writes exports for the host's other programs.
    /// </summary>
    public static class XiLogHostExport
    {
        /// <summary>
        /// Writes a site's data as a WINS file in a folder: "&lt;site&gt;_&lt;yyyyMMddHHmmss&gt;.csv", the site's
        /// header lines and then, for each channel, a line for each reading between its start and end of its average,
        /// minimum, maximum and total series, where set: channel, series, time, value; false where it cannot.
        /// </summary>
        public static bool ExportWINS(string loggerModel, XiLogExportSiteData site, string location)
        {
            if (string.IsNullOrEmpty(location))
            {
                return false;
            }
            try
            {
                Directory.CreateDirectory(location);
                string file = Path.Combine(location, string.Format(CultureInfo.InvariantCulture, "{0}_{1:yyyyMMddHHmmss}.csv", site.Name, DateTime.Now));
                var lines = new List<string> { "Logger," + loggerModel, "Site," + site.Name, "Notes," + site.Notes };
                foreach (XiLogExportChannelData channel in site.Channels.Where(c => c.Average != null))
                {
                    string type = string.IsNullOrEmpty(channel.CustomDataTypeString) ? channel.Type.ToString() : channel.CustomDataTypeString;
                    lines.Add(string.Format(CultureInfo.InvariantCulture, "Channel,{0},{1},{2}", channel.Channel, type,
                        channel.OutputCalibration ? channel.Calibration.ToString(CultureInfo.InvariantCulture) : string.Empty));
                    var series = new Dictionary<string, LoggingFunction>
                    {
                        { "Average", channel.Average }, { "Minimum", channel.Minimum }, { "Maximum", channel.Maximum }, { "Total", channel.Total },
                    };
                    foreach (KeyValuePair<string, LoggingFunction> function in series.Where(f => f.Value != null))
                    {
                        foreach (LoggedDataBlock block in function.Value.Blocks)
                        {
                            for (int i = 0; i < block.Values.Length; i++)
                            {
                                DateTime time = block.Start + TimeSpan.FromTicks(function.Value.DataInterval.Ticks * i);
                                if (time >= channel.Start && time <= channel.End)
                                {
                                    lines.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2:dd/MM/yyyy HH:mm:ss},{3}",
                                        channel.Channel, function.Key, time, block.Values[i]));
                                }
                            }
                        }
                    }
                }
                File.WriteAllLines(file, lines);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
