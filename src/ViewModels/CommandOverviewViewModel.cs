/*
 * Builds one view model for every command in a logger configuration and shows them through a
 * collection view sorted by display name and filtered by a text box. The constructor sets up the
 * view through the context, then loads the commands on a thread pool thread. Each change to the
 * filter text asks the context to refresh the view.
 */
using System;
using System.Linq;
using Valmebex.Logger.DeltaSeries;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;
using System.Windows.Data;
using Valmebex.Logger.DeltaSeries.Fields;
using System.Threading;
using System.ComponentModel;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    /// <summary>
    /// Contains the viewmodel for the command overview.
    /// </summary>
    public class CommandOverviewViewModel : ViewModelBase
    {
        #region Private Fields

        IContext m_Context;
        DeltaConfig m_CurrentConfig;
        private string _FilterString = string.Empty;
        private bool _AwaitingFilter;
        #endregion

        #region Public Properties

        private CollectionView _CommandCollectionView;
        public string FilterString
        {
            get { return _FilterString; }
            // Storing the text before calling Filter lets the filter predicate read the new value
            // when the refresh runs.
            set { _FilterString = value; Filter(); OnPropertyChanged("FilterString"); }
        }

        public DeltaConfig CurrentConfig
        {
            get { return m_CurrentConfig; }
            set { m_CurrentConfig = value; OnPropertyChanged("CurrentConfig"); }
        }

        private ContextCollection<CommandViewModel> _CommandModels;
        public ContextCollection<CommandViewModel> CommandModels
        {
            get { return _CommandModels; }
            set
            {
                _CommandModels = value;
                OnPropertyChanged("CommandModels");
            }
        }

        #endregion

        #region Constructor(s)
        public CommandOverviewViewModel(DeltaConfig config, IContext context)
        {
            this.m_Context = context;
            this.m_CurrentConfig = config;

            this._CommandModels = new ContextCollection<CommandViewModel>(context);
            // The default view and its sort and filter are created through the context, so they
            // belong to the context's thread, not the caller's.
            this.m_Context.Invoke(new Action(() =>
                {
                    _CommandCollectionView = (CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(_CommandModels);
                    _CommandCollectionView.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
                    // An empty filter shows every item. Otherwise the text is split on commas,
                    // empty parts are dropped, and each part is trimmed. An item is kept if its
                    // DisplayName contains any part, ignoring case. For example, "ab, x" keeps
                    // "XYZ" and "CABLE". Items that are not command view models are hidden.
                    _CommandCollectionView.Filter = new Predicate<object>((object compare) =>
                        {
                            if (string.IsNullOrEmpty(FilterString))
                                return true;

                            if (compare is CommandViewModel)
                            {
                                CommandViewModel model = compare as CommandViewModel;

                                foreach (string filter in FilterString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                                    if (model.DisplayName.ToUpperInvariant().Contains(filter.Trim().ToUpperInvariant()))
                                        return true;
                            }

                            return false;
                        });
                }));
            // Commands load in the background, so the constructor returns before the list is
            // filled. Items are added to the context collection from that worker thread.
            ThreadPool.QueueUserWorkItem(new WaitCallback((object p) =>
            {
                Init();
            }));
        }


        #endregion

        #region Public Methods

        private void Init()
        {
            // Adds one view model per command returned by GetAllCommands, in that order. The
            // view's sort then sets the order shown.
            foreach (Valmebex.Logger.DeltaSeries.Commands.DeltaCommand command in m_CurrentConfig.GetAllCommands())
            {
                _CommandModels.Add(new CommandViewModel(command));
            }
        }

        #endregion

        #region Private Methods

        private void Refresh()
        {
            _AwaitingFilter = false;
            _CommandCollectionView.Refresh();
        }
        /// <summary>
        /// Queues Refresh through BeginInvoke unless _AwaitingFilter is set. Refresh clears the
        /// flag and reapplies the filter and sort.
        /// </summary>
        private void Filter()
        {
            if (!_AwaitingFilter)
                m_Context.BeginInvoke(new Action(Refresh));
        }

        #endregion
    }
}
