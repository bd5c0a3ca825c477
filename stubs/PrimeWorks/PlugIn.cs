// Stand-in for the PrimeWorks host program (PrimeWorks.PlugIn): the interfaces between the host and its plug-ins.
using System.Windows.Forms;

namespace PrimeWorks.PlugIn
{
    /// <summary>
    /// What the host tells a plug-in about itself.
    /// </summary>
    public class AppInfo
    {
        /// <summary>
        /// Gets or sets the host's top window, the owner of a plug-in's dialogs.
        /// </summary>
        public Form FormTop { get; set; }
    }

    /// <summary>
    /// The host, as its plug-ins see it.
    /// </summary>
    public interface IHostBI
    {
        AppInfo GetAppInfo();
    }

    /// <summary>
    /// A plug-in of the host.
    /// </summary>
    public interface IPlugBI
    {
        /// <summary>
        /// Gets or sets the host that loaded the plug-in.
        /// </summary>
        IHostBI Host { get; set; }
    }
}
