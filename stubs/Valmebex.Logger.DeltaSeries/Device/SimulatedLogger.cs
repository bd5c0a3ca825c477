// Stand-in for the Delta logger hardware: a simulated logger in memory that keeps the commands programmed into it
// and answers from them.
using System;
using System.Collections.Generic;

namespace Valmebex.Logger.DeltaSeries.Device
{
    /// <summary>
    /// A simulated Delta logger. It answers each command line with a line:
    /// "#CODE=fields" programs the command and is echoed as "dCODE=fields"; "#CODE?" reads it back as "dCODE=fields";
    /// "#TCOn=1" also switches control output n on (the current state of its "COSn" setup); anything else is
    /// answered "ERR".
    /// </summary>
    public class SimulatedLogger
    {
        private readonly Dictionary<string, string> m_Commands = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly object m_Lock = new object();

        public SimulatedLogger(string serialNumber)
        {
            SerialNumber = serialNumber;
            m_Commands["LI"] = serialNumber + ",0,Delta";
        }

        public string SerialNumber { get; private set; }

        /// <summary>
        /// Answers one command line.
        /// </summary>
        public string Execute(string line)
        {
            line = (line ?? string.Empty).Trim();
            if (!line.StartsWith("#", StringComparison.Ordinal) || line.Length < 2)
            {
                return "ERR";
            }
            string body = line.Substring(1);
            lock (m_Lock)
            {
                if (body.EndsWith("?", StringComparison.Ordinal))
                {
                    string code = body.Substring(0, body.Length - 1);
                    return m_Commands.TryGetValue(code, out string held) ? "d" + code + "=" + held : "ERR";
                }
                int equals = body.IndexOf('=');
                if (equals <= 0)
                {
                    return "ERR";
                }
                string name = body.Substring(0, equals);
                string fields = body.Substring(equals + 1);
                m_Commands[name] = fields;
                if (name.StartsWith("TCO", StringComparison.OrdinalIgnoreCase) && fields.Split(',')[0] == "1"
                    && m_Commands.TryGetValue("COS" + name.Substring(3), out string setup))
                {
                    string[] setupFields = setup.Split(',');
                    setupFields[2] = "1";
                    m_Commands["COS" + name.Substring(3)] = string.Join(",", setupFields);
                }
                return "d" + name + "=" + fields;
            }
        }
    }
}
