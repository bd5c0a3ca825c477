/*
 * Holds the bindable display state for one logger channel: its index, an optional description, a
 * sequence of ChannelValue readings, and auto-calibration offset, units and commands. Each setter
 * stores its value and raises a change notification. HasDescription and HasValues have no backing
 * field, so the Description and Values setters announce them as well. The constructor builds only
 * the HideAutoZero command; AutoCalCommand is left for the owner to assign through its public
 * setter.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using DalleRex.CommonData;
using Valmebex.Logger.DeltaSeries;
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class ChannelValueViewModel : ViewModelBase
    {
        float m_AutoCalOffset;
        public float AutoCalOffset
        {
            get { return m_AutoCalOffset; }
            set
            {
                m_AutoCalOffset = value;
                OnPropertyChanged(() => AutoCalOffset);
            }
        }

        DataUnitsType m_AutoCalUnits;
        public DataUnitsType AutoCalUnits
        {
            get { return m_AutoCalUnits; }
            set
            {
                m_AutoCalUnits = value;
                OnPropertyChanged(() => AutoCalUnits);
            }
        }

        bool m_ShowAutoZeroOptions;
        public bool ShowAutoZeroOptions
        {
            get { return m_ShowAutoZeroOptions; }
            set
            {
                m_ShowAutoZeroOptions = value;
                OnPropertyChanged(() => ShowAutoZeroOptions);
            }
        }

        /// <summary>
        /// Computed from Description on each read. It is true for any non-null, non-empty text,
        /// including text that is only whitespace.
        /// </summary>
        public bool HasDescription
        {
            get { return !string.IsNullOrEmpty(Description); }
        }

        string m_Description;
        public string Description
        {
            get { return m_Description; }
            set
            {
                m_Description = value;
                OnPropertyChanged(() => Description);
                // HasDescription has no setter of its own, so this is the only place its change is
                // announced.
                OnPropertyChanged(() => HasDescription);
            }
        }

        #region ICommand

        #region CanAutoCal

        bool m_CanAutoCal;
        public bool CanAutoCal
        {
            get { return m_CanAutoCal; }
            set
            {
                m_CanAutoCal = value;
                OnPropertyChanged(() => CanAutoCal);
            }
        }

        #endregion

        #region HideAutoZero

        RelayCommand m_HideAutoZero;
        public RelayCommand HideAutoZero
        {
            get { return m_HideAutoZero; }
            set
            {
                m_HideAutoZero = value;
                OnPropertyChanged(() => HideAutoZero);
            }
        }

        #endregion

        #region AutoCalCommand

        RelayCommand m_AutoCalCommand;

        public RelayCommand AutoCalCommand
        {
            get { return m_AutoCalCommand; }
            set
            {
                m_AutoCalCommand = value;
                OnPropertyChanged(() => AutoCalCommand);
            }
        }

        #endregion

        #endregion

        ChannelIndex m_Index;
        public ChannelIndex Index
        {
            get { return m_Index; }
            set
            {
                m_Index = value;
                OnPropertyChanged(() => Index);
            }
        }

        #region Values

        public bool HasValues
        {
            // Evaluated on each read. A null sequence yields false without enumerating; otherwise
            // Any() looks at the first element, so a lazy query is run again every time.
            get { return Values != null && Values.Any(); }
        }

        IEnumerable<ChannelValue> m_Values;
        public IEnumerable<ChannelValue> Values
        {
            get { return m_Values; }
            set
            {
                // The sequence reference is stored as given. Only replacing it through this setter
                // re-announces Values and HasValues.
                m_Values = value;

                OnPropertyChanged(() => Values);
                OnPropertyChanged(() => HasValues);
            }
        }

        #endregion

        public ChannelValueViewModel(IContext context)
        {
            // Hiding the auto-zero options only clears the flag, and the command ignores its
            // parameter.
            HideAutoZero = new RelayCommand(p =>
            {
                ShowAutoZeroOptions = false;
            });
        }

        private void m_Values_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            
        }
    }

    /// <summary>
    /// Plain data for one reading: a name, units and a numeric value, with a flag and a custom
    /// string carried alongside.
    /// </summary>
    public class ChannelValue
    {
        public string DisplayName { get; set; }

        public DataUnitsType Units { get; set; }

        public double Value { get; set; }

        public bool UseCustomValueString { get; set; }

        public string CustomValueString { get; set; }
    }
}
