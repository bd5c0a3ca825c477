namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Any Module which is part of a DeltaModel should implement this interface.
    /// </summary>
    public interface IConfigModule : IDataErrorInfo, IDisposable
    {
        string DisplayName { get; }

        /// <summary>
        /// Each HookEvents call should be matched by UnhookEvents so that handlers are released.
        /// </summary>
        void HookEvents();

        void UnhookEvents();

        void Populate();
     }
}
