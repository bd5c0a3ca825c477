using System;
using System.Windows.Forms;
using PrimeWorks.PlugIn;
using Valmebex.Logger.DeltaSeries.UI;

namespace ExampleHost
{
    /// <summary>
    /// Loads the Delta Series plug-in as PrimeWorks does: it gives the plug-in its host, starts it, tells it that
    /// every plug-in has started, opens its form, and stops it when the host's main window is closed (closing the
    /// plug-in's form only hides it).
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main()
        {
            try
            {
                var mainForm = new Form { Text = "PrimeWorks" };
                var host = new PrimeWorksHost(mainForm);
                var plugin = new Plugin { Host = host };
                Console.WriteLine("Loaded {0} {1}", plugin.Name, plugin.Version);
                plugin.Init();
                plugin.Exec(new PlugCmd(plugin, plugin.PlugID, "postinitall", null));
                host.CreatePlugInForm(plugin, 0, null);
                Application.Run(mainForm);
                plugin.Term();
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("The host stopped: {0}", ex.Message);
                return 1;
            }
        }
    }
}
