using System.Windows.Controls;
using PrimeWorks.PlugIn;
using Valmebex.MVVM.Threading;

namespace Valmebex.Logger.DeltaSeries.UI.View
{
    /// <summary>
    /// The control panel: the attached loggers, the selected logger's trays, the dialogs and the commands.
    /// </summary>
    public partial class ControlPanelViewControl : UserControl
    {
        /// <summary>
        /// Creates the control panel and its controller, which runs its view models on this control's dispatcher.
        /// </summary>
        public ControlPanelViewControl(IPlugBI plugin, DeltaManager manager)
        {
            InitializeComponent();
            Controller = new DeltaControlPanelController(plugin, manager, new DispatcherContext(Dispatcher));
            DataContext = Controller;
        }

        /// <summary>
        /// Gets the controller of the control panel.
        /// </summary>
        public DeltaControlPanelController Controller { get; private set; }
    }
}
