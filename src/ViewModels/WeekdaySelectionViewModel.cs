/*
 * Keeps a three-state AllDays value in step with a set of weekday schedule flags: true when every
 * flag is set, false when none is, and null when they differ. Setting AllDays to true or false
 * writes that value into every flag. Once HookEvents has run, a change to any flag recomputes
 * AllDays. Populate computes the initial value without writing back to the flags.
 */
using System;
using System.ComponentModel;
using Valmebex.Logger.DeltaSeries.Fields;
using Valmebex.MVVM;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class WeekdaySelectionViewModel : ViewModelSlim, IConfigModule, IDataErrorInfo
    {
        private bool? m_AllDays = false;
        /// <summary>
        /// Value which matches the schedule flag of all weekdays.
        /// </summary>
        public bool? AllDays
        {
            get { return m_AllDays; }
            set
            {
                m_AllDays = value;

                // Both a null value and populating skip the write-back, so the mixed state never
                // touches the flags.
                if (!m_IsPopulating && m_AllDays != null)
                {
                    for (int i = 0; i < DaysFlags.Flags.Count; i++)
                    {
                        DaysFlags.Flags[i].Value = (bool)value;
                    }
                }

                OnPropertyChanged("AllDays");
            }
        }
        private FieldMultiFlag m_DaysFlags;
        /// <summary>
        /// Reference to the schedule flag of weekdays.
        /// </summary>
        public FieldMultiFlag DaysFlags
        {
            get { return m_DaysFlags; }
            set
            {
                m_DaysFlags = value;

                OnPropertyChanged("DaysFlags");
            }
        }
        bool m_IsPopulating;

        public WeekdaySelectionViewModel(FieldMultiFlag daysFlag)
        {
            DaysFlags = daysFlag;
        }

        private void SetAllDaysFlag()
        {
            bool isMixed = false;
            bool isAllTrue = false;

            // isAllTrue ends up meaning at least one flag is set, and isMixed at least one is
            // clear. For example, two set and five clear gives null, while an empty flag list
            // gives false.
            for (int i = 0; i < m_DaysFlags.Flags.Count; i++)
            {
                bool IsChecked = m_DaysFlags[i].Value == true;
                if (IsChecked) isAllTrue = true;
                else isMixed = true;
            }
            if (isMixed && isAllTrue)
            {
                AllDays = null;
                return;
            }

            // Outside Populate, this setter then rewrites each flag with the value it already
            // holds.
            AllDays = isAllTrue;
        }

        private void TransmitDayFlagChangedHandler(object sender, ValueChangedEventsArgs<bool?> e)
        {
            SetAllDaysFlag();
        }
        /// <summary>
        /// Detaches the same handlers as UnhookEvents before the base disposal.
        /// </summary>
        protected override void OnDispose()
        {
            foreach (var flag in DaysFlags.Flags)
            {
                flag.ValueChanged -= TransmitDayFlagChangedHandler;
            }
            base.OnDispose();
        }
        #region IConfigModule Members

        public void HookEvents()
        {
            foreach (var flag in DaysFlags.Flags)
            {
                flag.ValueChanged += TransmitDayFlagChangedHandler;
            }

        }

        public void UnhookEvents()
        {
            foreach (var flag in DaysFlags.Flags)
            {
                flag.ValueChanged -= TransmitDayFlagChangedHandler;
            }

        }

        public void Populate()
        {
            m_IsPopulating = true;
            SetAllDaysFlag();
            m_IsPopulating = false;
        }

        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// Reports no error for the object or for any property.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        public string this[string columnName]
        {
            get { return null; }
        }

        #endregion
    }
}
