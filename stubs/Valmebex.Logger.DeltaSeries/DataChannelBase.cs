// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries): a channel as a source of data for control outputs.
using System;
using DalleRex.CommonData;

namespace Valmebex.Logger.DeltaSeries
{
    /// <summary>
    /// A channel whose data can switch a control output; tells when its configuration changes.
    /// </summary>
    public class DataChannelBase
    {
        private readonly Channel m_Channel;

        public DataChannelBase(Channel channel)
        {
            m_Channel = channel;
            channel.Configuration.Fields.FieldValueChanged += (sender, e) => Updated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when the channel's configuration changes.
        /// </summary>
        public event EventHandler Updated;

        public ChannelIndex Index
        {
            get { return m_Channel.Index; }
        }

        public bool Enabled
        {
            get { return m_Channel.Configuration.Enabled.Value == true; }
        }

        public LoggingFunctionEnum DataType
        {
            get { return m_Channel.Configuration.ChannelDescriptionEnum.Value; }
        }

        public DataUnitsEnum Units
        {
            get { return m_Channel.Configuration.UnitsEnum.Value; }
        }

        public TimeInterval SampleInterval
        {
            get { return m_Channel.Configuration.SampleInterval.Value; }
        }

        public override string ToString()
        {
            return m_Channel.ToString();
        }
    }
}
