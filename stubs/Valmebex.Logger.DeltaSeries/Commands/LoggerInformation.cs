// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Commands): the logger's identity command.
using Valmebex.Logger.DeltaSeries.Fields;

namespace Valmebex.Logger.DeltaSeries.Commands
{
    /// <summary>
    /// The logger's identity and fitted options: "#LI=serial number,has modem,logger type,eco".
    /// </summary>
    public class LoggerInformation : DeltaCommand
    {
        public LoggerInformation(string sendPrefix, string receivePrefix)
            : base("LI", sendPrefix, receivePrefix)
        {
            SerialNumber = Add(new Field<string>(string.Empty));
            HasModem = Add(new Field<bool?>(false));
            LoggerType = Add(new Field<string>(string.Empty));
            EcoFlag = Add(new Field<bool>());
        }

        public Field<string> SerialNumber { get; private set; }

        public Field<bool?> HasModem { get; private set; }

        /// <summary>
        /// Gets the logger's model, such as "PrimeFlo3".
        /// </summary>
        public Field<string> LoggerType { get; private set; }

        /// <summary>
        /// Gets whether the logger is an economy model, on a smaller battery.
        /// </summary>
        public Field<bool> EcoFlag { get; private set; }
    }
}
