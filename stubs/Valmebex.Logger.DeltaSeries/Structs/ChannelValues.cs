// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Structs): the live values of a logger's channels.
using System.Globalization;
using DalleRex.CommonData;

namespace Valmebex.Logger.DeltaSeries.Structs
{
    /// <summary>
    /// The live value of a channel: "number:value:units" in the text form.
    /// </summary>
    public abstract class ChannelValueBase
    {
        public int ChannelIndex { get; set; }

        public double Value { get; set; }

        public DataUnitsEnum Units { get; set; }

        public bool ValueExists { get; set; }

        public virtual string Format()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}", ChannelIndex, Value, (int)Units);
        }

        public virtual bool Parse(string[] parts)
        {
            if (parts.Length < 3 || !int.TryParse(parts[0], out int index) || !int.TryParse(parts[2], out int units)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                return false;
            }
            ChannelIndex = index;
            Value = value;
            Units = (DataUnitsEnum)units;
            ValueExists = true;
            return true;
        }
    }

    public class AnalogueChannelValue : ChannelValueBase
    {
    }

    public class SerialChannelValue : ChannelValueBase
    {
    }

    /// <summary>
    /// The live value of a digital channel, with that of its second input where it has one:
    /// "number:value:units[:value B:units B]".
    /// </summary>
    public class DigitalChannelValue : ChannelValueBase
    {
        public bool HasSubChannel { get; set; }

        public double SubChannelValue { get; set; }

        public DataUnitsEnum SubChannelUnits { get; set; }

        public override string Format()
        {
            return HasSubChannel
                ? string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}", base.Format(), SubChannelValue, (int)SubChannelUnits)
                : base.Format();
        }

        public override bool Parse(string[] parts)
        {
            if (!base.Parse(parts))
            {
                return false;
            }
            HasSubChannel = parts.Length >= 5;
            if (HasSubChannel)
            {
                if (!int.TryParse(parts[4], out int units)
                    || !double.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                {
                    return false;
                }
                SubChannelValue = value;
                SubChannelUnits = (DataUnitsEnum)units;
            }
            return true;
        }
    }
}
