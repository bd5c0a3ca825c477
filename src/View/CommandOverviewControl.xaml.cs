using System.Windows.Controls;
using Valmebex.Logger.DeltaSeries.UI.ViewModels;
using Valmebex.MVVM.Threading;

namespace Valmebex.Logger.DeltaSeries.UI
{
    /// <summary>
    /// The content of the command overview window: every command of a logger's configuration.
    /// </summary>
    public partial class CommandOverviewControl : UserControl
    {
        private DeltaLogger m_CurrentLogger;

        public CommandOverviewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the logger whose commands are shown.
        /// </summary>
        public DeltaLogger CurrentLogger
        {
            get { return m_CurrentLogger; }
            set
            {
                m_CurrentLogger = value;
                DataContext = new CommandOverviewViewModel(value.Config, new DispatcherContext(Dispatcher));
            }
        }
    }
}
