namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    using System;
    using System.ComponentModel;
    using Valmebex.MVVM;
    using System.Windows;
    using Valmebex.Logger.DeltaSeries.Fields;
    using Valmebex.Logger.DeltaSeries;
    using Valmebex.Logger.DeltaSeries.Commands;
    using Valmebex;
    using DalleRex.CommonData;


    /// <summary>
    /// Base for all view models using dopple sensor data.
    /// </summary>
    public abstract class DopplerSensorBaseViewModel : ViewModelBase
    {
        #region Events
        /// <summary>
        /// Event called when Logging enable value has changed
        /// </summary>
        public event OnLoggingEnableChanged LoggingEnabledChanged;
        #endregion

        #region Protected member data
        /// <summary>
        /// These fields are read by the derived OnChange hooks. Writing them directly skips the
        /// event, the hook and the notification.
        /// </summary>
        protected bool m_IsLoggingEnable;

        protected bool m_MessagingEnable;

        protected DalleRex.CommonData.LoggingFunctionEnum m_ChannelDescription;

        protected UnitsViewModel m_UnitsView;
        #endregion

        #region Public properties

        /// <summary>
        /// LoggingEnable property
        /// </summary>
        public bool IsLoggingEnable
        {
            get
            {
                return m_IsLoggingEnable;
            }
            set
            {
                // The field is written before the event and the hook run, because derived
                // OnChangeLoggingEnabled reads m_IsLoggingEnable. There is no equality check, so
                // assigning the same value still raises the event, runs the hook and notifies.
                m_IsLoggingEnable = value;

                // Listeners hear the new value before the derived class pushes it into its
                // command.
                if (LoggingEnabledChanged != null)
                    LoggingEnabledChanged(this, value);
                OnChangeLoggingEnabled();

                this.OnPropertyChanged(() => IsLoggingEnable);
            }
        }

        /// <summary>
        /// MessagingEnable property
        /// </summary>
        public bool MessagingEnable
        {
            get
            {
                return m_MessagingEnable;
            }
            set
            {
                // OnChangeMessageEnabled reads m_MessagingEnable, so the field has to be set
                // first.
                m_MessagingEnable = value;
                OnChangeMessageEnabled();

                this.OnPropertyChanged(() => MessagingEnable);

            }
        }

        /// <summary>
        /// Channel Description property
        /// </summary>
        public LoggingFunctionEnum ChannelDescription
        {
            get
            {
                return m_ChannelDescription;
            }
            set
            {
                m_ChannelDescription = value;

                this.OnPropertyChanged(() => ChannelDescription);

            }
        }

        /// <summary>
        /// Units selection properties
        /// </summary>
        public UnitsViewModel UnitsView
        {
            get
            {
                return m_UnitsView;
            }

            set
            {
                m_UnitsView = value;
                this.OnPropertyChanged(() => UnitsView);
            }
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Override checks if data type is valid for this view
        /// </summary>

        protected virtual bool IsDataTypeValid(DalleRex.CommonData.LoggingFunctionEnum dataType)
        {
            // Every data type is accepted here. Each derived view narrows this to a single type.
            return true;
        }
        #endregion

        /// <summary>
        /// Derived classes should override this method to populate their view
        /// </summary>
        public abstract void OnPopulate();

        /// <summary>
        /// Called by derived methods to change the appropriate logging enable property
        /// </summary>
        public abstract void OnChangeLoggingEnabled();

        /// <summary>
        /// Called by derived classes to change teh messaging enable property
        /// </summary>
        public abstract void OnChangeMessageEnabled();


    }
}
