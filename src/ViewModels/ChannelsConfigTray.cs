using System.Collections.Generic;
using System.Linq;
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    /// <summary>
    /// The tray that configures a logger's channels, one view model each.
    /// </summary>
    public class ChannelsConfigTray : LoggerConfigTrayModule
    {
        #region ChannelModules

        ContextCollection<ChannelViewModel> m_ChannelModules;
        /// <summary>
        /// Gets the view models of the logger's channels.
        /// </summary>
        public ContextCollection<ChannelViewModel> ChannelModules
        {
            get { return m_ChannelModules; }
        }

        #endregion

        #region LastAnalogueChannel

        /// <summary>
        /// Gets the last analogue channel, whose depths the depth to flow table converts.
        /// </summary>
        public AnalogueChannelViewModel LastAnalogueChannel
        {
            // Recomputed on each read from the current modules. It is null when there is no
            // analogue channel, so every use checks it first.
            get { return m_ChannelModules.OfType<AnalogueChannelViewModel>().LastOrDefault(); }
        }

        RelayCommand m_SaveFlowDataCommand;
        /// <summary>
        /// Gets or sets the command that saves the depth to flow table to a file; the table offers it.
        /// </summary>
        public RelayCommand SaveFlowDataCommand
        {
            get { return m_SaveFlowDataCommand; }
            set
            {
                // Only the last analogue channel present at the time of setting receives the
                // command. With none, the command is only stored here.
                m_SaveFlowDataCommand = value;
                if (LastAnalogueChannel != null)
                    LastAnalogueChannel.DepthToFlowConversion.SaveFlowDataCommand = value;
                OnPropertyChanged(() => SaveFlowDataCommand);
            }
        }

        RelayCommand m_ReadFlowDataCommand;
        /// <summary>
        /// Gets or sets the command that reads the depth to flow table from a file; the table offers it.
        /// </summary>
        public RelayCommand ReadFlowDataCommand
        {
            get { return m_ReadFlowDataCommand; }
            set
            {
                m_ReadFlowDataCommand = value;
                if (LastAnalogueChannel != null)
                    LastAnalogueChannel.DepthToFlowConversion.ReadFlowDataCommand = value;
                OnPropertyChanged(() => ReadFlowDataCommand);
            }
        }

        #endregion

        #region EditPumpFlowRatesCommand

        RelayCommand m_EditPumpFlowRatesCommand;
        /// <summary>
        /// Gets or sets the command that edits the pump flow rates; the extended event logging of each digital
        /// channel offers it.
        /// </summary>
        public RelayCommand EditPumpFlowRatesCommand
        {
            get { return m_EditPumpFlowRatesCommand; }
            set
            {
                // Both event logging models, A and B, of every digital channel present now get the
                // same command. Channels added later do not get it.
                m_EditPumpFlowRatesCommand = value;
                foreach (DigitalChannelViewModel digital in m_ChannelModules.OfType<DigitalChannelViewModel>())
                {
                    digital.EventLoggingAModel.ExtendedEventLoggingVM.EditPumpFlowRatesCommand = value;
                    digital.EventLoggingBModel.ExtendedEventLoggingVM.EditPumpFlowRatesCommand = value;
                }
                OnPropertyChanged(() => EditPumpFlowRatesCommand);
            }
        }

        #endregion

        #region Constructor

        public ChannelsConfigTray(DeltaLogger logger, IContext context)
            : base(logger, context)
        {
            DisplayName = Resources.String_TrayTitle_Channels;
            m_ChannelModules = new ContextCollection<ChannelViewModel>(context);
            foreach (Channel channel in logger.Config.Channels)
            {
                ChannelViewModel module = ChannelViewModelFactory.GetViewModel(context, logger, channel);
                if (module != null)
                {
                    // Init runs before the check, so the fallback to the logger's digital log
                    // intervals applies only if the list is still empty afterwards.
                    module.Init();
                    if (module.AvailableTimeIntervals.Count == 0)
                    {
                        module.UpdateTimeIntervals(logger.DigitalLogIntervals);
                    }
                    m_ChannelModules.Add(module);
                }
            }
        }

        #endregion

        #region TrayModuleViewModelBase Members

        /// <summary>
        /// The channel modules hook their own events when they are initialised.
        /// </summary>
        public override void HookEvents()
        {
        }

        /// <summary>
        /// Hooking is left to the modules, but unhooking is done here for each of them.
        /// </summary>
        public override void UnhookEvents()
        {
            foreach (ChannelViewModel module in m_ChannelModules)
            {
                module.UnhookEvents();
            }
        }

        public override void Populate()
        {
            foreach (ChannelViewModel module in m_ChannelModules)
            {
                module.Populate();
            }
            // This runs after every module has populated. The depth to flow table is emptied
            // before its own populate, so each populate starts from an empty list.
            if (LastAnalogueChannel != null)
            {
                LastAnalogueChannel.DepthToFlowConversion.FlowTableList.Clear();
                LastAnalogueChannel.DepthToFlowConversion.OnPopulate();
            }
        }

        public override bool IsValid()
        {
            // With no channel modules, All yields true and validity rests on the base tray alone.
            return base.IsValid() && m_ChannelModules.All(module => module.IsValid());
        }

        public override IEnumerable<ValidationErrorViewModel> GetValidationErrors()
        {
            // Base errors come first, then each channel's errors in module order.
            return base.GetValidationErrors().Concat(m_ChannelModules.SelectMany(module => module.GetValidationErrors()));
        }

        protected override void OnDispose()
        {
            // The tray's own disposal runs before the channel modules are disposed.
            base.OnDispose();
            foreach (ChannelViewModel module in m_ChannelModules)
            {
                module.Dispose();
            }
        }

        #endregion
    }
}
