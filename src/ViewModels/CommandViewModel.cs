/*
 * Wraps one DeltaCommand for display. It lists the command's fields, uses property names as labels
 * where it finds them, sorts them by their position in the command, and keeps a string rendering
 * of the command with a HasChanges flag. The constructor subscribes to the command's field
 * changes, and each change re-renders the output. Dispose removes that subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Valmebex.Logger.DeltaSeries.Fields;
using Valmebex.MVVM;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    /// <summary>
    /// A viewmodel that represents a command model.
    /// </summary>
    public class CommandViewModel : ViewModelBase, IDisposable
    {
        #region Private Fields

        private Valmebex.Logger.DeltaSeries.Commands.DeltaCommand m_Command;
        private ObservableCollection<FieldViewModel> m_Fields = new ObservableCollection<FieldViewModel>();
        private string m_Output = string.Empty;
        ICollectionView m_FieldCollectionView;
        private bool m_HasChanges;
        #endregion

        #region Public Properties

        public bool HasChanges
        {
            get { return m_HasChanges; }
            set { m_HasChanges = value; OnPropertyChanged("HasChanges"); }
        }
        public string Output
        {
            get { return m_Output; }
            set { m_Output = value; OnPropertyChanged("Output"); }
        }

        public ObservableCollection<FieldViewModel> Fields
        {
            get { return m_Fields; }
        }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the CommandViewModel class.
        /// </summary>
        /// <param name="command">The command that will be represented by this viewmodel.</param>
        public CommandViewModel(Valmebex.Logger.DeltaSeries.Commands.DeltaCommand command)
        {
            this.m_Command = command;
            // The command prefix becomes the name that the overview sorts and filters on.
            this.DisplayName = command.CommandPrefix;

            // This runs before the view is created, so the fields and output are set when the sort
            // is added.
            AnalyseFields();

            m_FieldCollectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(this.m_Fields);
            // Sorting by Index shows the fields in command order, not reflection order. For
            // example, a property found first but sitting third in Fields still shows third.
            m_FieldCollectionView.SortDescriptions.Add(new SortDescription("Index", ListSortDirection.Ascending));
            HookEvents();
        }

        /// <summary>
        /// Uses reflection over the command's public properties. Each property whose type derives
        /// from FieldBase becomes a field view model labelled with the property name. That field is
        /// removed from the remaining list, so it is not listed twice. A property typed exactly as
        /// FieldBase does not pass IsSubclassOf and is skipped. Fields not exposed by any property
        /// are added with no name.
        /// </summary>
        private void AnalyseFields()
        {
            Type commandType = this.m_Command.GetType();
            List<FieldBase> remainingFields = new List<FieldBase>(this.m_Command.Fields);

            foreach (PropertyInfo property in commandType.GetProperties())
            {
                if (property.PropertyType.IsSubclassOf(typeof(FieldBase)) == true)
                {
                    FieldBase namedField = (FieldBase)property.GetValue(this.m_Command, null);
                    this.m_Fields.Add(new FieldViewModel(namedField) { DisplayName = property.Name });
                    remainingFields.Remove(namedField);
                }
            }

            foreach (FieldBase field in remainingFields)
                this.m_Fields.Add(new FieldViewModel(field));

            // Index is the field's position in the command's Fields list. A field that is not in
            // that list gets -1 and sorts first.
            foreach (FieldViewModel field in m_Fields)
                field.Index = this.m_Command.Fields.IndexOf(field.SourceField);
            OnPropertyChanged("Fields");

            SetOutput();
        }
        #endregion

        #region Event Handler

        private void HookEvents()
        {
            this.m_Command.Fields.FieldValueChanged += new EventHandler<FieldValueChangedEventArgs>(Fields_FieldValueChanged);
        }

        private void UnhookEvents()
        {
            this.m_Command.Fields.FieldValueChanged -= new EventHandler<FieldValueChangedEventArgs>(Fields_FieldValueChanged);
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Renders the command in string format and copies its change flag, so both stay in step
        /// after every field edit.
        /// </summary>
        private void SetOutput()
        {
            this.Output = m_Command.ToString(DeltaSeries.Commands.CommandFormat.String);
            this.HasChanges = m_Command.HasChanges;
        }
        #endregion



        /// <summary>
        /// Detaching the handler stops the command's field list from calling back into this view
        /// model.
        /// </summary>
        public void Dispose()
        {
            UnhookEvents();
        }

        #region Event Handlers

        void Fields_FieldValueChanged(object sender, FieldValueChangedEventArgs e)
        {
            SetOutput();
        }

        #endregion
    }
}
