using System;
using Valmebex.Logger.DeltaSeries.Fields;
using Valmebex.MVVM.Threading;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    /// <summary>
    /// View model of an analogue channel's configuration.
    /// </summary>
    public class AnalogueChannelViewModel : ChannelViewModel
    {
        private readonly AnalogueChannel m_AnalogueChannel;
        private decimal m_CustomOffset;

        /// <summary>
        /// Initializes a new instance of AnalogueChannelViewModel class.
        /// </summary>
        public AnalogueChannelViewModel(IContext context, DeltaLogger logger, AnalogueChannel channel)
            : base(context, logger, channel)
        {
            m_AnalogueChannel = channel;
            DepthToFlowConversion = new DepthToFlowConversionViewModel(logger, channel);
        }

        /// <summary>
        /// Gets the table that converts the channel's depths to flows.
        /// </summary>
        public DepthToFlowConversionViewModel DepthToFlowConversion { get; private set; }

        /// <summary>
        /// Gets or sets the offset added to the channel's readings.
        /// </summary>
        public decimal CustomOffset
        {
            get { return m_CustomOffset; }
            set
            {
                m_CustomOffset = value;
                // While populating, the value has just been read from the configuration, so
                // writing it back is skipped.
                if (!IsPopulating)
                {
                    // The configuration stores a float, so digits of the decimal beyond float
                    // precision are lost.
                    m_AnalogueChannel.AnalogueCommand.UserOffset.Value = Convert.ToSingle(value);
                }
                OnPropertyChanged(() => CustomOffset);
            }
        }

        /// <summary>
        /// Offers the intervals that the logger's channels log at.
        /// </summary>
        protected override void OnInit()
        {
            UpdateTimeIntervals(Logger.DigitalLogIntervals);
        }

        /// <inheritdoc/>
        public override RecommendedDataIntervals GetIntervals(TimeInterval loggingInterval)
        {
            return GetIntervals(Logger, loggingInterval);
        }

        /// <inheritdoc/>
        protected override void OnPopulate()
        {
            CustomOffset = Convert.ToDecimal(m_AnalogueChannel.AnalogueCommand.UserOffset.Value);
        }

        /// <summary>
        /// Shows an offset that changed in the configuration.
        /// </summary>
        protected override void OnChannelConfigFieldChanged(FieldBase field)
        {
            // Changes during populating are skipped because OnPopulate already sets the offset.
            if (field == m_AnalogueChannel.AnalogueCommand.UserOffset && !IsPopulating)
            {
                // Sets the backing field, not the property, so the value read from the
                // configuration is not written back to it.
                m_CustomOffset = Convert.ToDecimal(m_AnalogueChannel.AnalogueCommand.UserOffset.Value);
                OnPropertyChanged(() => CustomOffset);
            }
        }
    }
}
