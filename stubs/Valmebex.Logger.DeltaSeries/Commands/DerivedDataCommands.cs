// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Commands): derived data of a channel and the depth tables that it is worked out from.
using System;
using System.Globalization;
using System.Linq;
using DalleRex.CommonData;
using Valmebex.Logger.DeltaSeries.Enumerations;
using Valmebex.Logger.DeltaSeries.Fields;

namespace Valmebex.Logger.DeltaSeries.Commands
{
    /// <summary>
    /// The data that an analogue channel derives from its readings: "#ADDn=description,units,derived type".
    /// </summary>
    public class AnalogueDerivedDataCommand : DeltaCommand
    {
        public AnalogueDerivedDataCommand(int channelNumber, string sendPrefix, string receivePrefix)
            : base("ADD" + channelNumber, sendPrefix, receivePrefix)
        {
            ChannnelDescription = Add(new Field<LoggingFunctionEnum>());
            UnitsEnum = Add(new Field<DataUnitsEnum>(DataUnitsEnum.None));
            DerivedDataType = Add(new Field<DepthToFlow>());
        }

        public Field<LoggingFunctionEnum> ChannnelDescription { get; private set; }

        /// <summary>
        /// Gets the units of the table's depths.
        /// </summary>
        public Field<DataUnitsEnum> UnitsEnum { get; private set; }

        public Field<DepthToFlow> DerivedDataType { get; private set; }
    }

    /// <summary>
    /// A table file on the logger of depths and the values at them, a "depth,value" line each:
    /// "#CODE=minimum depth,maximum depth,entries,depth:value;depth:value;...".
    /// </summary>
    public class DepthTableFile : DeltaCommand
    {
        private readonly Field<float> m_MinimumDepth;
        private readonly Field<float> m_MaximumDepth;
        private readonly Field<int> m_NumberEntries;
        private readonly Field<string> m_Entries;

        public DepthTableFile(string code, string sendPrefix, string receivePrefix)
            : base(code, sendPrefix, receivePrefix)
        {
            m_MinimumDepth = Add(new Field<float>());
            m_MaximumDepth = Add(new Field<float>());
            m_NumberEntries = Add(new Field<int>());
            m_Entries = Add(new EntriesField());
        }

        public float MinimumDepth
        {
            get { return m_MinimumDepth.Value; }
            set { m_MinimumDepth.Value = value; }
        }

        public float MaximumDepth
        {
            get { return m_MaximumDepth.Value; }
            set { m_MaximumDepth.Value = value; }
        }

        public int NumberEntries
        {
            get { return m_NumberEntries.Value; }
            set { m_NumberEntries.Value = value; }
        }

        /// <summary>
        /// Gets or sets the table, a "depth,value" line each; null before any is set.
        /// </summary>
        public string Entries
        {
            get { return m_Entries.Value; }
            set { m_Entries.Value = value; }
        }

        /// <summary>
        /// The table's lines in the text form: "depth:value" separated by ';'.
        /// </summary>
        private class EntriesField : Field<string>
        {
            private static readonly string[] s_LineBreaks = { "\r\n", "\n" };

            protected override string Format(string value)
            {
                return value == null ? string.Empty
                    : string.Join(";", value.Split(s_LineBreaks, StringSplitOptions.RemoveEmptyEntries).Select(line => line.Replace(',', ':')));
            }

            protected override bool TryConvert(string text, out string value)
            {
                value = string.Concat(text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(line => line.Replace(':', ',') + "\r\n"));
                return text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .All(line => line.Split(':').Length == 2 && line.Split(':').All(n => double.TryParse(n, NumberStyles.Float, CultureInfo.InvariantCulture, out double _)));
            }
        }
    }
}
