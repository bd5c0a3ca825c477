/*
 * A page of five controls for the plug-in's export settings: the constructor copies each value
 * from the given settings into its control, and ApplySettings copies them back in the same order
 * and saves them. Nothing else links the controls to the settings.
 */
using System.Windows.Forms;

namespace Valmebex.Logger.DeltaSeries.UI
{
    /// <summary>
    /// The plug-in's page of the host's properties dialog: its export settings.
    /// </summary>
    public class DeltaPropertiesPage : UserControl
    {
        #region Fields

        /// <summary>
        /// The page keeps the instance it was given, so ApplySettings changes that same object for
        /// every holder of it.
        /// </summary>
        private readonly DeltaSettings m_Settings;
        private readonly CheckBox m_ExportEnabled = new CheckBox { Text = "Export data for WINS", AutoSize = true };
        private readonly TextBox m_ExportLocation = new TextBox { Width = 300 };
        private readonly CheckBox m_ExportCustomNames = new CheckBox { Text = "Export custom channel names", AutoSize = true };
        private readonly CheckBox m_ExportAlarms = new CheckBox { Text = "Export alarms", AutoSize = true };
        private readonly TextBox m_AlarmLocation = new TextBox { Width = 300 };

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the page showing the settings' values.
        /// </summary>
        public DeltaPropertiesPage(DeltaSettings settings)
        {
            m_Settings = settings;
            // TopDown flow stacks the five controls in one column, in the order they are added
            // below.
            var layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            layout.Controls.AddRange(new Control[] { m_ExportEnabled, m_ExportLocation, m_ExportCustomNames, m_ExportAlarms, m_AlarmLocation });
            Controls.Add(layout);
            // Values are copied only here; later changes to the settings don't reach the controls.
            m_ExportEnabled.Checked = settings.IsExportEnabled;
            m_ExportLocation.Text = settings.ExportLocation;
            m_ExportCustomNames.Checked = settings.ExportCustomChannelNames;
            m_ExportAlarms.Checked = settings.ExportAlarms;
            m_AlarmLocation.Text = settings.AlarmExportLocation;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Takes the page's values into the settings and saves them.
        /// </summary>
        public void ApplySettings()
        {
            // Until this runs, edits on the page leave the settings unchanged.
            m_Settings.IsExportEnabled = m_ExportEnabled.Checked;
            m_Settings.ExportLocation = m_ExportLocation.Text;
            m_Settings.ExportCustomChannelNames = m_ExportCustomNames.Checked;
            m_Settings.ExportAlarms = m_ExportAlarms.Checked;
            m_Settings.AlarmExportLocation = m_AlarmLocation.Text;
            // Save creates the settings folder where needed and overwrites the file.
            m_Settings.Save();
        }

        #endregion
    }
}
