#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net;

using Valmebex.Logger.DeltaSeries.Commands;

using Valmebex.Logger.DeltaSeries.Additions;
using Valmebex.Logger.DeltaSeries.Fields;
using Valmebex.MVVM;

using Valmebex.MVVM.Threading;
using Valmebex.UILibrary;

#endregion

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    /// <summary>
    /// View model representing a program readback tray.
    /// </summary>
    public class ReadbackViewModel : LoggerConfigTrayModule
    {
        #region Fields

        /// <summary>
        /// Static reference for the maximum date selection for the date picker.
        /// </summary>
        public static readonly DateTime MaxDate = new DateTime(2099, 12, 31, 23, 59, 59);

        // Type of readback selected
        private ReadbackOptions.ReadbackType m_ReadbackType = ReadbackOptions.ReadbackType.LastTriggerEvent;
        //The temporary start date variable. Used to hold any added/changed selection when changing readback types.
        private DateTime m_TempStart = DateTime.Now;
        //The temporary end date variable. Used to hold any added/changed selection when changing readback types.
        private DateTime m_TempEnd = DateTime.Now;
        // Variables to store selected start and end dates for the selection panes.
        private DateTime m_StartDate = DateTime.Now;
        /// <summary>
        /// Dates and times are held in separate fields. Only the date part of m_StartDate and the
        /// time part of m_StartTime are combined, and the same applies to the end pair.
        /// </summary>
        private DateTime m_StartTime = DateTime.Now;
        private DateTime m_EndDate = DateTime.Now;
        private DateTime m_EndTime = DateTime.Now;
        // Commands of the page's readback and remote setup buttons
        private RelayCommand m_ReadbackCommand;
        private RelayCommand m_RequestRemoteSetupCommand;
        // Collection of channels for user selection windows
        private ContextCollection<ChannelReadbackViewModel> m_Channels;
        // Collection of possible communication options based on device connectivity
        private System.Collections.ObjectModel.ObservableCollection<EnumUIObject> m_CommsMethods;
        // Selected communication method
        private CommunicationMethod m_SelectedCommsMethod = CommunicationMethod.Cellular;
        //Boolean view binding for options
        private bool m_SendToHost;
        private bool m_AllowEndTimeSelection;
        private bool m_AllowCommunications = true;
        //FTP details view model
        private FTPDetailsViewModel m_FtpDetails;

        #endregion Fields


        #region Properties

        /// <summary>
        /// Gets or sets a value used to bind the readback command onto the pages data send button.
        /// </summary>
        public RelayCommand ReadbackCommand
        {
            get { return m_ReadbackCommand; }
            set
            {
                m_ReadbackCommand = value;
                OnPropertyChanged("ReadbackCommand");
            }
        }

        /// <summary>
        /// Gets or sets a value used to bind the remote setup command onto the page's configuration setup button.
        /// </summary>
        public RelayCommand RequestRemoteSetupCommand
        {
            get { return m_RequestRemoteSetupCommand; }
            set
            {
                m_RequestRemoteSetupCommand = value;
                OnPropertyChanged(() => RequestRemoteSetupCommand);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the SMS readback data should be sent to the host.
        /// </summary>
        public bool SendToHost
        {
            get { return m_SendToHost; }
            set
            {
                m_SendToHost = value;
                OnPropertyChanged(() => SendToHost);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the end time can be selected.
        /// </summary>
        public bool AllowEndTimeSelection
        {
            get { return m_AllowEndTimeSelection; }
            set
            {
                m_AllowEndTimeSelection = value;
                OnPropertyChanged(() => AllowEndTimeSelection);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the readback options can be comminicated.
        /// </summary>
        public bool AllowCommunications
        {
            get { return m_AllowCommunications; }
            set
            {
                m_AllowCommunications = value;
                OnPropertyChanged("AllowCommunications");
            }
        }

        /// <summary>
        /// Gets or sets a value used to populate the UI's communication method selection box.
        /// </summary>
        public ObservableCollection<EnumUIObject> CommsMethods
        {
            get { return m_CommsMethods; }
            set
            {
                m_CommsMethods = value;
                OnPropertyChanged(() => CommsMethods);
            }
        }

        /// <summary>
        /// Gets or sets a value to represent the selected communication method.
        /// </summary>
        public CommunicationMethod SelectedCommsMethod
        {
            get { return m_SelectedCommsMethod; }
            set
            {
                m_SelectedCommsMethod = value;
                OnPropertyChanged(() => SelectedCommsMethod);
                // The end time is selectable unless the method is Cellular. Cellular and FTP both
                // force UserDates, which restores the stored user dates.
                AllowEndTimeSelection = value != CommunicationMethod.Cellular;
                if (value == CommunicationMethod.Cellular || value == CommunicationMethod.FTP)
                    ReadbackType = ReadbackOptions.ReadbackType.UserDates;
            }
        }

        /// <summary>
        /// Gets or sets a value to represent the list of channels selectable for readback.
        /// </summary>
        public ContextCollection<ChannelReadbackViewModel> Channels
        {
            get { return m_Channels; }
            set
            {
                m_Channels = value;
                OnPropertyChanged("Channels");
            }
        }

        /// <summary>
        /// Gets or sets a value to represent the readbacks end time.
        /// </summary>
        public DateTime EndTime
        {
            // This setter does not raise its own change notification. ValidateReadbackDates raises
            // it for all four date and time properties.
            get { return m_EndTime; }
            set
            {
                m_EndTime = value;
                ValidateReadbackDates();
            }
        }

        /// <summary>
        ///  Gets or sets a value to represent the readbacks start time.
        /// </summary>
        public DateTime StartTime
        {
            get { return m_StartTime; }
            set
            {
                m_StartTime = value;
                ValidateReadbackDates();
            }
        }

        /// <summary>
        /// Gets or sets a value to represent the readbacks end date.
        /// </summary>
        public DateTime EndDate
        {
            get { return m_EndDate; }
            set
            {
                m_EndDate = value;
                ValidateReadbackDates();
            }
        }

        /// <summary>
        /// Gets or sets a value to represent the readbacks start date.
        /// </summary>
        public DateTime StartDate
        {
            get { return m_StartDate; }
            set
            {
                m_StartDate = value;
                ValidateReadbackDates();
            }
        }

        /// <summary>
        /// Gets or sets a value contining the ftp detail view model.
        /// </summary>
        public FTPDetailsViewModel FtpDetails
        {
            get { return m_FtpDetails; }
            set 
            {
                m_FtpDetails = value;
                OnPropertyChanged(() => FtpDetails);
            }
        }

        /// <summary>
        /// Gets or sets a value to represent the readback command selected.
        /// </summary>
        public ReadbackOptions.ReadbackType ReadbackType
        {
            get { return m_ReadbackType; }
            set
            {
                // The old type is captured before it is overwritten, so ChangeDateSelections can
                // save the user dates when leaving UserDates.
                ReadbackOptions.ReadbackType oldType = m_ReadbackType;
                m_ReadbackType = value;
                OnPropertyChanged("ReadbackType");
                ChangeDateSelections(oldType, value);
            }
        }

        #endregion Properties


        #region Constructor

        /// <summary>
        /// Initialises a new instance of the ReadbackViewModel class. 
        /// </summary>
        /// <param name="logger">The logger to be used to communicate with the device.</param>
        /// <param name="dataTray">Remote Data Tray to use to get FTP credentials.</param>
        /// <param name="context">The context in which the view model will execute commands.</param>
        public ReadbackViewModel(DeltaLogger logger, RemoteDataTray dataTray, IContext context)
            : base(logger, context)
        {                       
            // m_Channels and CommsMethods must exist before ChangeCommsMethodOptions, which clears
            // the list and sets the initial method. That setter can switch ReadbackType to
            // UserDates, which applies the construction-time dates.
            m_Channels = new ContextCollection<ChannelReadbackViewModel>(context);
            this.CommsMethods = new System.Collections.ObjectModel.ObservableCollection<EnumUIObject>();            
            this.SendToHost = true;
            ChangeCommsMethodOptions();           

            //Apply the translated resource information.
            this.DisplayName = Resources.String_TrayTitle_ProgramReadback;
            // FtpDetails is created last. Nothing earlier in the constructor reads it.
            FtpDetails = new FTPDetailsViewModel(logger,dataTray);
        }

        #endregion Constructor

         #region Methods

        /// <summary>
        /// Validates dates to ensure the start date is not after the end date.
        /// </summary>
        private void ValidateReadbackDates()
        {
            // The StartTime error is cleared first and is added again only when the check still
            // fails. Example: start at 10:00 and end at 09:00 on the same day gives the error for
            // Ethernet or FTP.
            var startDate = GetReadbackStartDate();
            var endDate = GetReadbackEndDate();            

            //Check that the start date is before the end date.
            RemovePropertyErrors("StartTime");
            // Cellular never gets the error because its end time cannot be selected.
            if (SelectedCommsMethod != CommunicationMethod.Cellular)
            {
                if (startDate > endDate)
                    AddError("StartTime", Resources.String_Error_ReadbackDates);           
            }
            
            OnPropertyChanged("StartDate");
            OnPropertyChanged("EndDate");
            OnPropertyChanged("StartTime");
            OnPropertyChanged("EndTime");
        }


        /// <summary>
        /// Hooks the providing module's events.
        /// </summary>
        public override void HookEvents()
        {
            this.Logger.Connected += new DeltaLogger.ConnectionChangedDelegate(Logger_Connected);
            this.Logger.Disconnected += new DeltaLogger.ConnectionChangedDelegate(Logger_Disconnected);
        }

        /// <summary>
        /// Unhook's from the events of the provided modules.
        /// </summary>
        public override void UnhookEvents()
        {
            // Delegate removal matches on target and method, so these new instances remove the
            // handlers added in HookEvents.
            this.Logger.Connected -= new DeltaLogger.ConnectionChangedDelegate(Logger_Connected);
            this.Logger.Disconnected -= new DeltaLogger.ConnectionChangedDelegate(Logger_Disconnected);
        }

        /// <summary>
        /// Populates the channel selections.
        /// </summary>
        public override void Populate()
        {
            // The channel list is rebuilt from scratch, so selections made earlier are lost.
            m_Channels.Clear();
                            
            bool includesDigital = false;

            foreach (var channel in this.Logger.Config.Channels)
            {
                m_Channels.Add(new ChannelReadbackViewModel(channel));

                //Check if the channel is ACDC and also has a shadow channel, add that as well if it does.
                if (channel is ACDCChannel)
                {
                    // Only ACDC channels reach this check, so a digital channel that is not an
                    // ACDCChannel never sets includesDigital.
                    if (channel is DigitalChannel)
                        includesDigital = true;

                    // A shadow channel is listed directly after its parent channel.
                    if ((channel as ACDCChannel).HasShadowChannel)
                        m_Channels.Add(new ChannelReadbackViewModel((channel as ACDCChannel).ShadowChannel));
                }
            }

            // One synthetic "Digital 1 B" entry is added, however many digital channels exist. It
            // is built here and does not come from the configuration.
            if (includesDigital)
            {
                //Attach a second channel name containing the secondary data to allow user to put readback on secondary 
                //only if it is a basic digital. 
                ChannelReadbackViewModel shadowChannel = new ChannelReadbackViewModel(new DigitalChannel(new ChannelIndex(1, ChannelType.Digital, SubChannel.B, false)));
                shadowChannel.DisplayName = "Digital 1 B";
                m_Channels.Add(shadowChannel);
            }

            // ChangeCommsMethodOptions below resets SelectedCommsMethod, and for FTP or Cellular
            // that switches ReadbackType back to UserDates.
            UpdateStatus();

            //Populates the communication information.
            ChangeCommsMethodOptions();

            //Populate the ftp module
            FtpDetails.Populate();
        }
        
        /// <summary>
        /// Updates the view model to reflect the new network status.
        /// </summary>
        public void UpdateStatus()
        {
            // Communications are allowed when the logger has a modem or a live connection.
            // HasModem must hold a value.
            if (this.Logger.Config.LoggerInformation.HasModem.Value.Value 
                || this.Logger.IsConnected)
            {
                // Logger has modem so reply is enabled
                AllowCommunications = true;
            }
            else
            {
                AllowCommunications = false;
            }
        }

        /// <summary>
        /// Collects the current readback options.
        /// </summary>
        /// <returns>A new instance of ReadbackOptions to reflect the selections chosen by the user.</returns>
        public ReadbackOptions GetReadBackOptions()
        {
            ReadbackOptions readbackOptions = new ReadbackOptions(this.ReadbackType, GetReadbackStartDate(), GetReadbackEndDate());
            readbackOptions.SendSMSDataToHost = this.SendToHost;

            //Build the channels to include
            List<Channel> selectedChannels = new List<Channel>();
            // Channels are added to the options in list order, including the synthetic and shadow
            // entries.
            foreach (var channel in this.Channels)
            {
                if (channel.IsSelected)
                    selectedChannels.Add(channel.Channel);
            }
            //Should return every selected channel if the collection is not empty.
            if (selectedChannels.Count > 0)
                readbackOptions.SelectedChannels = selectedChannels.ToArray();

            // SelectedChannels is assigned only when at least one channel is selected. Otherwise
            // it keeps whatever ReadbackOptions sets by default.
            readbackOptions.CommunicationMode = SelectedCommsMethod;
            //Attach the ftp details if required
            if (SelectedCommsMethod == CommunicationMethod.FTP)
            {
                // The FTP URI is attached only for the FTP method.
                readbackOptions.FTPUri = FtpDetails.GetFTPUri();
            }
            // Credentials are attached for every method, not only FTP.
            readbackOptions.FTPCredentials = new NetworkCredential(FtpDetails.FtpUsername, FtpDetails.FtpPassword);
            
            return readbackOptions;
        }

        /// <summary>
        /// Returns the combined start date and time selection.
        /// </summary>
        /// <returns>DateTime.</returns>
        private DateTime GetReadbackStartDate()
        {
            // Seconds are the finest unit kept. A StartTime of 14:30:15.500 contributes 14:30:15,
            // and the half second is dropped.
            return new DateTime(StartDate.Year, StartDate.Month, StartDate.Day, StartTime.Hour, StartTime.Minute, StartTime.Second);
        }

        /// <summary>
        /// Returns the combined end date and time selection.
        /// </summary>
        /// <returns>DateTime.</returns>
        private DateTime GetReadbackEndDate()
        {
            return new DateTime(EndDate.Year, EndDate.Month, EndDate.Day, EndTime.Hour, EndTime.Minute, EndTime.Second);
        }

        /// <summary>
        /// Changes the date and time selections during different readback selections to 
        /// display correct defaults for the read back commands.
        /// </summary>
        /// <param name="oldType">previously selected readback type</param>
        /// <param name="newType">selected readback type</param>
        private void ChangeDateSelections(ReadbackOptions.ReadbackType oldType, ReadbackOptions.ReadbackType newType)
        {

            // Save old user selection if moving from user dates option
            if (oldType == ReadbackOptions.ReadbackType.UserDates)
            {
                // The user's dates must be saved before the switch below overwrites the four date
                // properties.
                BackupUserDates();
            }

            // The setter stores the new type before calling this method, so ReadbackType here
            // equals newType.
            switch (this.ReadbackType)
            {
                case ReadbackOptions.ReadbackType.LastReadback:
                    //Stop time picker updating causing another refresh when updating the property date. These a reset after the properties have be changed.
                    StartDate = new DateTime(this.Logger.Config.HostBlock.LastRead.Value.Date.Ticks);
                    // Only the time-of-day part of this value is used when the dates are combined.
                    // Each of the four setters reruns validation.
                    StartTime = new DateTime(this.Logger.Config.HostBlock.LastRead.Value.Ticks);
                    EndDate = DateTime.Now;
                    EndTime = DateTime.Now;
                    break;
                case ReadbackOptions.ReadbackType.LastTriggerEvent:
                    //Stop time picker updating causing another refresh when updating the property date. These a reset after the properties have be changed.
                    StartDate = new DateTime(this.Logger.Config.LoggingControl.StartDate.Value.Date.Ticks);
                    // The start comes from the logging control's configured start date and time.
                    // The end is the current moment.
                    StartTime = new DateTime(this.Logger.Config.LoggingControl.StartTime.Value.Ticks);
                    EndDate = DateTime.Now;
                    EndTime = DateTime.Now;
                    break;
                case ReadbackOptions.ReadbackType.UserDates:
                    // Before any backup, the stored dates are the ones captured when the view
                    // model was constructed.
                    ApplyUserDates();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Stores the current user selected values into temporary variables.
        /// These are used when coming back to that date selection type.
        /// </summary>
        private void BackupUserDates()
        {
            // Combined values are stored, so the backup is also truncated to whole seconds.
            this.m_TempStart = GetReadbackStartDate();
            this.m_TempEnd = GetReadbackEndDate();
        }

        /// <summary>
        /// Applys previously stored user dates from temporary variables.
        /// </summary>
        private void ApplyUserDates()
        {
            //Stop time picker updating causing another refresh when updating the property date. These are reset after the properties have be changed.
            StartDate = new DateTime(m_TempStart.Date.Ticks);
            // Only the time part of m_TempStart matters here, because StartDate supplies the date.
            StartTime = new DateTime(m_TempStart.Ticks);            
            EndDate = new DateTime(m_TempEnd.Date.Ticks);
            EndTime = new DateTime(m_TempEnd.Ticks);
        }

        /// <summary>
        /// Populates the comms methods information based upon the internal logger connectivity.
        /// </summary>
        private void ChangeCommsMethodOptions()
        {
            // The list is rebuilt on every call. Setting SelectedCommsMethod afterwards also
            // updates AllowEndTimeSelection and possibly ReadbackType.
            this.m_CommsMethods.Clear();
            // A connected logger offers only Ethernet, and Ethernet leaves ReadbackType unchanged.
            if (this.Logger.IsConnected)
            {
                //Add only one comms method communicating over the ethernet cable
                CommsMethods.Add(new EnumUIObject(CommunicationMethod.Ethernet, EnumLocalisation.ResourceManager, "String_Enum_CommunicationMethod_"));
                SelectedCommsMethod = CommunicationMethod.Ethernet;
            }
            else
            {
                CommsMethods.Add(new EnumUIObject(CommunicationMethod.FTP, EnumLocalisation.ResourceManager, "String_Enum_CommunicationMethod_"));
                CommsMethods.Add(new EnumUIObject(CommunicationMethod.Cellular, EnumLocalisation.ResourceManager, "String_Enum_CommunicationMethod_"));
                // The default is FTP only when the modem power schedule has FTP enabled. That flag
                // must hold a value.
                if (Logger.Config.ModemPowerSchedule.IsFTPEnabled.Value.Value)
                {
                    SelectedCommsMethod = CommunicationMethod.FTP;
                }
                else
                {
                    SelectedCommsMethod = CommunicationMethod.Cellular;
                }
            }
        }

        /// <summary>
        /// Overriden to validate correct ftp credentials being provided if the communication method is FTP. 
        /// </summary>
        /// <returns></returns>
        public override bool IsValid()
        {
            // Only FTP depends on the FTP details' errors. The StartTime date error is not
            // considered here.
            if (SelectedCommsMethod == CommunicationMethod.FTP)
            {
                return (m_FtpDetails.Errors.Count == 0);
            }

            return true;
        }

        /// <summary>
        /// Sends the remote setup's transmit selection to the device.
        /// </summary>
        /// <returns></returns>
        public bool RequestRemoteSetup()
        {
            bool requestSent = false;

            // The result is false when the selected method matches none of the cases, and nothing
            // is sent then.
            TransmitSetUp transmitSetup = new TransmitSetUp();

            List<EventReport> eventReports = new List<EventReport>();

            // Determine which transmit options are valid
            switch (SelectedCommsMethod)
            {
                case CommunicationMethod.Cellular:
                case CommunicationMethod.Ethernet:
                    {
                        transmitSetup.TransmitType = SelectedCommsMethod;
                        requestSent = this.Logger.SendCommands(new[] { transmitSetup }, eventReports);
                        break;
                    }
                case CommunicationMethod.FTP:
                    {
                        // Choosing FTP still sends Cellular when the modem power schedule has FTP
                        // disabled.
                        transmitSetup.TransmitType = (this.Logger.Config.ModemPowerSchedule.IsFTPEnabled.Value.Value == false) ? CommunicationMethod.Cellular : CommunicationMethod.FTP;
                        requestSent = this.Logger.SendCommands(new[] { transmitSetup }, eventReports);
                        break;
                    }
            }            

            return requestSent;
        }

        /// <summary>
        /// Resets the state of the UI module to reflect a disconnected logger.
        /// </summary>
        /// <param name="e"></param>
        private void Logger_Disconnected(ConnectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Event handler for when a new logger is connected to the ui
        /// </summary>
        /// <param name="e"></param>
        private void Logger_Connected(ConnectionChangedEventArgs e)
        {
            //Change the selected communication methods provided.
            ChangeCommsMethodOptions();
        }

        #endregion
    }

    /// <summary>
    /// Class to hold view information related to selectable channels.
    /// </summary>
    public class ChannelReadbackViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Gets the channel of this view model.
        /// </summary>
        public Channel Channel { get; private set; }

        // Boolean to state whether the channel is selected or not
        private bool m_IsSelected;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected
        {
            get { return m_IsSelected; }
            set
            {
                m_IsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        #endregion

        /// <summary>
        /// Initialises a new instance of the ChannelReadbackViewModel class. 
        /// </summary>
        /// <param name="channel"></param>
        public ChannelReadbackViewModel(Channel channel)
        {
            this.Channel = channel;
            // Shadow channels replace this name with the secondary-data resource string.
            this.DisplayName = channel.ToString();

            //Change the display name to show the information contained in the shadow channel if so.
            if(channel is ACDCChannel && (channel as ACDCChannel).IsShadowChannel)
                this.DisplayName = Resources.String_Readback_SecondaryData;
        }

    }

    public class EditPumpFlowRatesViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Each rate setter writes through to this command, so editing a property changes the
        /// command immediately.
        /// </summary>
        private PumpFlowRates m_Command;

        // Command to  transmit pump flow rates
        private RelayCommand m_ExportPumpFlowRatesCommand;

        // Command to import pump flow rates
        private RelayCommand m_ImportPumpFlowRatesCommand;

        // Logging Units
        private DalleRex.CommonData.DataUnitsType m_Units;

        // Stored logger
        private DeltaLogger m_Logger;

        //Individual pump flow rates
        private double m_D1A;
        private double m_D1B;
        private double m_D1A_D1B;
        private double m_D2A;
        private double m_D1A_D2A;
        private double m_D1B_D2A;
        private double m_D1A_D1B_D2A;
        private double m_D2B;
        private double m_D2B_D1A;
        private double m_D2B_D1B;
        private double m_D2B_D1B_D1A;
        private double m_D2B_D2A;
        private double m_D2B_D2A_D1A;
        private double m_D2B_D2A_D1B;
        private double m_D2B_D2A_D1B_D1A;


        /// <summary>
        /// True only when the configuration has exactly nine channels.
        /// </summary>
        private bool m_isNineChannel;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets or sets a value used to bind the export command onto the page.
        /// </summary>
        public RelayCommand ExportPumpFlowRatesCommand
        {
            get
            {
                return m_ExportPumpFlowRatesCommand;
            }
            set
            {
                m_ExportPumpFlowRatesCommand = value;
                OnPropertyChanged(() => ExportPumpFlowRatesCommand);
            }
        }

        /// <summary>
        /// Gets or sets a value used to bind the import command onto the page.
        /// </summary>
        public RelayCommand ImportPumpFlowRatesCommand
        {
            get { return m_ImportPumpFlowRatesCommand; }
            set
            {
                m_ImportPumpFlowRatesCommand = value;
                OnPropertyChanged(() => ImportPumpFlowRatesCommand);
            }
        }

        /// <summary>
        /// Gets the logging units of the shared programming configuration.
        /// </summary>
        public DalleRex.CommonData.DataUnitsType Units
        {
            get { return m_Units; }
            private set
            {
                m_Units = value;
                OnPropertyChanged(() => Units);
            }
        }

        /// <summary>
        /// Gets or sets the logger whose pump flow rates are edited.
        /// </summary>
        public DeltaLogger Logger
        {
            get
            {
                return m_Logger;
            }
            set
            {
                m_Logger = value;
                OnPropertyChanged(() => Logger);
            }
        }

        /// <summary>
        /// Gets or sets the D1A pump flow rate.
        /// </summary>
        public double D1A
        {
            get { return m_D1A; }
            set
            {
                m_D1A = value;
                // The value is narrowed to float, so the command holds the nearest single value,
                // e.g. 0.1 becomes about 0.100000001.
                m_Command.D1A.Value = Convert.ToSingle(value);
                OnPropertyChanged(() => D1A);
            }
        }

        /// <summary>
        /// Gets or sets the D1B pump flow rate.
        /// </summary>
        public double D1B
        {
            get { return m_D1B; }
            set
            {
                m_D1B = value;
                m_Command.D1B.Value = Convert.ToSingle(value);
                OnPropertyChanged(() => D1B);
            }
        }
        /// <summary>
        /// Gets or sets the D1A_D1B pump flow rate.
        /// </summary>
        public double D1A_D1B
        {
            get { return m_D1A_D1B; }
            set
            {
                m_D1A_D1B = value;
                m_Command.D1A_D1B.Value = Convert.ToSingle(value);
                OnPropertyChanged(() => D1A_D1B);
            }
        }

        /// <summary>
        /// Gets or sets the D2A pump flow rate.
        /// </summary>
        public double D2A
        {
            get { return m_D2A; }
            set
            {
                m_D2A = value;
                m_Command.D2A.Value = Convert.ToSingle(value);
                OnPropertyChanged(() => D2A);
            }
        }
        /// <summary>
        /// Gets or sets the D1A_D2A pump flow rate.
        /// </summary>
        public double D1A_D2A
        {
            get { return m_D1A_D2A; }
            set
            {
                m_D1A_D2A = value;
                m_Command.D1A_D2A.Value = Convert.ToSingle(value);
                OnPropertyChanged(() => D1A_D2A);
            }
        }

        /// <summary>
        /// Gets or sets the D1B_D2A pump flow rate.
        /// </summary>
        public double D1B_D2A
        {
            get { return m_D1B_D2A; }
            set
            {
                m_D1B_D2A = value;
                m_Command.D1B_D2A.Value = Convert.ToSingle(value);
                OnPropertyChanged(() => D1B_D2A);
            }
        }

        /// <summary>
        /// Gets or sets the D1A_D1B_D2A pump flow rate.
        /// </summary>
        public double D1A_D1B_D2A
        {
            get { return m_D1A_D1B_D2A; }
            set
            {
                m_D1A_D1B_D2A = value;
                m_Command.D1A_D1B_D2A.Value = Convert.ToSingle(value);
                OnPropertyChanged(() => D1A_D1B_D2A);
            }
        }

        /// <summary>
        /// Gets or sets the D2B pump flow rate.
        /// </summary>
        public double D2B
        {
            get { return m_D2B; }
            set
            {
                m_D2B = value;
                m_Command.D2B.Value = Convert.ToSingle(value);
                OnPropertyChanged(() => D2B);
            }
        }

        /// <summary>
        /// Gets or sets the D2B_D1A pump flow rate.
        /// </summary>
        public double D2B_D1A
        {
            get { return m_D2B_D1A; }
            set
            {
                m_D2B_D1A = value;
                m_Command.D2B_D1A.Value = Convert.ToSingle(value);
                OnPropertyChanged(() => D2B_D1A);
            }
        }

        /// <summary>
        /// Gets or sets the D2B_D1B pump flow rate.
        /// </summary>
        public double D2B_D1B
        {
            get { return m_D2B_D1B; }
            set
            {
                m_D2B_D1B = value;
                m_Command.D2B_D1B.Value = Convert.ToSingle(value);
                OnPropertyChanged(() => D2B_D1B);
            }
        }

        /// <summary>
        /// Gets or sets the D2B_D1B_D1A pump flow rate.
        /// </summary>
        public double D2B_D1B_D1A
        {
            get { return m_D2B_D1B_D1A; }
            set
            {
                m_D2B_D1B_D1A = value;
                m_Command.D2B_D1B_D1A.Value = Convert.ToSingle(value);
                OnPropertyChanged(() => D2B_D1B_D1A);
            }
        }

        /// <summary>
        /// Gets or sets the D2B_D2A pump flow rate.
        /// </summary>
        public double D2B_D2A
        {
            get { return m_D2B_D2A; }
            set
            {
                m_D2B_D2A = value;
                m_Command.D2B_D2A.Value = Convert.ToSingle(value);
                OnPropertyChanged(() => D2B_D2A);
            }
        }

        /// <summary>
        /// Gets or sets the D2B_D2A_D1A pump flow rate.
        /// </summary>
        public double D2B_D2A_D1A
        {
            get { return m_D2B_D2A_D1A; }
            set
            {
                m_D2B_D2A_D1A = value;
                m_Command.D2B_D2A_D1A.Value = Convert.ToSingle(value);
                OnPropertyChanged(() => D2B_D2A_D1A);
            }
        }

        /// <summary>
        /// Gets or sets the D2B_D2A_D1B pump flow rate.
        /// </summary>
        public double D2B_D2A_D1B
        {
            get { return m_D2B_D2A_D1B; }
            set
            {
                m_D2B_D2A_D1B = value;
                m_Command.D2B_D2A_D1B.Value = Convert.ToSingle(value);
                OnPropertyChanged(() => D2B_D2A_D1B);
            }
        }
        /// <summary>
        /// Gets or sets the D2B_D2A_D1B_D1A pump flow rate.
        /// </summary>
        public double D2B_D2A_D1B_D1A
        {
            get { return m_D2B_D2A_D1B_D1A; }
            set
            {
                m_D2B_D2A_D1B_D1A = value;
                m_Command.D2B_D2A_D1B_D1A.Value = Convert.ToSingle(value);
                OnPropertyChanged(() => D2B_D2A_D1B_D1A);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the logger has nine channels.
        /// </summary>
        public bool IsNineChannel
        {
            get
            {
                return m_isNineChannel;
            }
            set
            {
                m_isNineChannel = value;
                OnPropertyChanged(() => IsNineChannel);
            }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        ///  Initialises a new instance of the EditPumpFlowRatesViewModel class. 
        /// </summary>
        /// <param name="logger">The logger.</param>
        public EditPumpFlowRatesViewModel(DeltaLogger logger)
        {
            // The setters write into the PumpFlowRates command taken from the logger's
            // configuration.
            this.m_Command = logger.Config.PumpFlowRates;
            this.m_Logger = logger;
        }

        #endregion

        #region Methods 

        /// <summary>
        /// Populates the pump flow rates and logging units from the logger configuration.
        /// </summary>
        public void Populate()
        {
            //Update the module to be aware of nine channel installation
            if (this.m_Logger.Config.Channels.Count() == 9)
            {
                IsNineChannel = true;
            }
            else
            {
                IsNineChannel = false;
            }

            //Update the individual rates.
            this.D1A = this.m_Command.D1A.Value;
            // These assignments go through the setters, so each value is written back to the
            // command. Widening float to double and narrowing back is exact, so the stored values
            // do not change.
            this.D1B = this.m_Command.D1B.Value;
            this.D1A_D1B = this.m_Command.D1A_D1B.Value;
            this.D2A = this.m_Command.D2A.Value;
            this.D2B = this.m_Command.D2B.Value;
            this.D1A_D2A = this.m_Command.D1A_D2A.Value;
            this.D1B_D2A = this.m_Command.D1B_D2A.Value;
            this.D1A_D1B_D2A = this.m_Command.D1A_D1B_D2A.Value;
            this.D2B_D1A = this.m_Command.D2B_D1A.Value;
            this.D2B_D1B = this.m_Command.D2B_D1B.Value;
            this.D2B_D1B_D1A = this.m_Command.D2B_D1B_D1A.Value;
            this.D2B_D2A = this.m_Command.D2B_D2A.Value;
            this.D2B_D2A_D1A = this.m_Command.D2B_D2A_D1A.Value;
            this.D2B_D2A_D1B = this.m_Command.D2B_D2A_D1B.Value;
            this.D2B_D2A_D1A = this.m_Command.D2B_D2A_D1A.Value;
            this.D2B_D2A_D1B_D1A = this.m_Command.D2B_D2A_D1B_D1A.Value;

            //Extract the logging units for share programming.
            var extendedEventConfigs = (from d in m_Logger.Config.DigitalChannels
                                        from ext in new[] { d.ExtendedEventConfigurationA, d.ExtendedEventConfigurationB }
                                        select new { Channel = d, ext }).Where(a => a.ext.SensorType.Value == ExtendedEventSensorType.SharedProgramming).Select(a => a.ext);

            //Only retrieve unit if at least one shared programming extended event is configured.
            if (extendedEventConfigs.FirstOrDefault() != null)
            {
                // The query pairs each digital channel's A and B extended configurations and keeps
                // only shared programming ones. It is evaluated again by each FirstOrDefault call.
                // When nothing matches, Units keeps its previous value.
                Units = new DalleRex.CommonData.DataUnitsType(extendedEventConfigs.FirstOrDefault().LoggingUnits.Value);
            }
        }
        #endregion
    }
}
