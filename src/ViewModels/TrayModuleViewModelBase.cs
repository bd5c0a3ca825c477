/*
 * Abstract base for configuration tray modules. It stores the context passed at construction and
 * an expansion flag, and turns a view model's Errors dictionary into validation error entries.
 * Derived modules supply HookEvents, UnhookEvents and Populate, and disposal calls UnhookEvents
 * before the base cleanup.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public abstract class TrayModuleViewModelBase : ViewModelBase, IConfigModule, IDataErrorInfo
    {
        bool m_IsExpanded;
        public bool IsExpanded
        {
            get { return m_IsExpanded; }
            set
            {
                m_IsExpanded = value;

                OnPropertyChanged("IsExpanded");
            }
        }
        IContext m_Context;
        public IContext Context
        {
            get { return m_Context; }
        }
        public TrayModuleViewModelBase(IContext context)
        {
            m_Context = context;
        }
        /// <summary>
        /// Valid only when Errors holds no entries at all.
        /// </summary>
        public virtual bool IsValid()
        {
            return (this.Errors.Count == 0);
        }
        public virtual IEnumerable<ValidationErrorViewModel> GetValidationErrors()
        {
            return GetValidationErrors(this);
        }
        /// <summary>
        /// Emits at most one entry per property, using the first message and the view model's
        /// DisplayName as the category; properties with empty message lists are skipped.
        /// </summary>
        public static IEnumerable<ValidationErrorViewModel> GetValidationErrors(ViewModelBase viewModel)
        {
            List<ValidationErrorViewModel> errors = new List<ValidationErrorViewModel>();
            foreach (KeyValuePair<string, List<string>> pair in viewModel.Errors)
            {
                if (pair.Value.Count > 0)
                {
                    errors.Add(new ValidationErrorViewModel(viewModel.DisplayName, pair.Value[0]));
                }
            }
            return errors;
        }
        #region IConfigModule Members

        public abstract void HookEvents();

        public abstract void UnhookEvents();

        public abstract void Populate();

        #endregion
        protected override void OnDispose()
        {
            this.UnhookEvents();
            base.OnDispose();
        }
    }
}
