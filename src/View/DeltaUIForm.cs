using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using PrimeWorks.PlugIn;

namespace Valmebex.Logger.DeltaSeries.UI.View
{
    /// <summary>
    /// The plug-in's form in the host: it holds the control panel.
    /// </summary>
    public class DeltaUIForm : Form, IPlugInForm
    {
        /// <summary>
        /// The panel is WPF content hosted through an ElementHost that fills the form.
        /// </summary>
        public DeltaUIForm(IPlugBI plugin, DeltaManager manager)
        {
            Text = Resources.String_DeltaSeries;
            ControlPanel = new ControlPanelViewControl(plugin, manager);
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = ControlPanel });
        }

        /// <summary>
        /// Gets the control panel.
        /// </summary>
        public ControlPanelViewControl ControlPanel { get; private set; }

        /// <summary>
        /// Hides the form when the user closes it, so that the plug-in can show it again; it closes with the host.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Only closes by the user are cancelled, so the form and its panel live on to be
                // shown again; closes from the host or Windows go through.
                e.Cancel = true;
                Hide();
            }
            // FormClosing handlers still run and see Cancel already set.
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Stops the control panel: its windows and dialogs close.
        /// </summary>
        public void Stop()
        {
            ControlPanel.Controller.Stop();
        }

        /// <summary>
        /// Shows the errors that a logger reported.
        /// </summary>
        public void DisplayErrorsOccurredDialog(DeltaLogger logger, List<EventReport> errors)
        {
            ControlPanel.Controller.LoggerErrorsOccurred(logger, errors);
        }
    }
}
