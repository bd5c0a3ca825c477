/*
 * Presents one FieldBase as display strings for its current and original values, its changed flag
 * and its command text. It keeps them current by re-reading the whole field on every
 * PropertyChanged the field raises. The constructor subscribes and reads once, and Dispose removes
 * the subscription.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Valmebex.Logger.DeltaSeries.Fields;
using Valmebex.MVVM;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class FieldViewModel : ViewModelBase, IDisposable
    {
        #region Members

        private int m_Index;

        private FieldBase m_SourceField;

        private bool m_BreakOnChange;

        private bool m_HasChanged;

        /// <summary>
        /// Stays empty until PopulateValues runs; a null source value is shown as the text NULL.
        /// </summary>
        private string m_Value = string.Empty;

        private string m_CommandOutput = string.Empty;

        private string m_OriginalValue = string.Empty;

        public bool HasChanged
        {
            get
            { 
                return m_HasChanged; 
            }
            set 
            { 
                m_HasChanged = value;
                OnPropertyChanged("HasChanged");
            }
        }

        public string OriginalValue
        {
            get
            {
                return m_OriginalValue;
            }
            set
            {
                m_OriginalValue = value;
                OnPropertyChanged("OriginalValue");
            }
        }

        public bool BreakOnChange
        {
            get
            {
                return m_BreakOnChange;
            }
            set
            {
                m_BreakOnChange = value;
                OnPropertyChanged("BreakOnChange");
            }
        }

        public FieldBase SourceField
        {
            get
            {
                return m_SourceField;
            }
            private set
            {
                m_SourceField = value;
                OnPropertyChanged("SourceField");
            }
        }

        public string CommandOutput
        {
            get
            {
                return m_CommandOutput;
            }
            set
            {
                m_CommandOutput = value;
                OnPropertyChanged("CommandOutput");
            }
        }

        /// <summary>
        /// Setting this does not update the source field, and the next change in the source
        /// overwrites it.
        /// </summary>
        public string Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                m_Value = value;
                OnPropertyChanged("Value");
            }
        }

        public int Index
        {
            get
            {
                return m_Index;
            }
            set
            {
                m_Index = value;
                OnPropertyChanged("Index");
            }
        }

        public new string DisplayName
        {
            get
            {
                return base.DisplayName;
            }
            set
            {
                base.DisplayName = value;
            }
        }

        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// sourceField must not be null, because HookEvents dereferences it before the null check
        /// in PopulateValues is reached.
        /// </summary>
        public FieldViewModel(FieldBase sourceField)
        {
            m_SourceField = sourceField;

            HookEvents();
            PopulateValues();
        }
        
        #endregion

        #region Functions
        
        /// <summary>
        /// Rebuilds every property from the field whichever property changed; CommandOutput comes
        /// from the field's ToString(false).
        /// </summary>
        private void PopulateValues()
        {
            if (m_SourceField != null)
            {
                if (m_SourceField.Value != null)
                {
                    this.Value = m_SourceField.Value.ToString();
                }
                else
                {
                    this.Value = "NULL";
                }
                if (m_SourceField.OriginalValue != null)
                {
                    this.OriginalValue = m_SourceField.OriginalValue.ToString();
                }
                else
                {
                    this.OriginalValue = "NULL";
                }
                this.HasChanged = m_SourceField.IsChanged;
                this.CommandOutput = m_SourceField.ToString(false);
            }
        }

        private void HookEvents()
        {
            m_SourceField.PropertyChanged += new PropertyChangedEventHandler(m_SourceField_PropertyChanged);
        }

        private void UnhookEvents()
        {
            // Removing a new delegate works because delegates with the same target and method
            // compare equal.
            m_SourceField.PropertyChanged -= new PropertyChangedEventHandler(m_SourceField_PropertyChanged);
        }

        #endregion

        #region Event Handlers

        void m_SourceField_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PopulateValues();
        }

        #endregion

        /// <summary>
        /// Call this when the view model is discarded so the source field's event no longer
        /// references it.
        /// </summary>
        public void Dispose()
        {
            UnhookEvents();
        }
    }
}
