namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    /// <summary>
    /// Normal standard non-Modbus Tx logging running status.
    /// </summary>
    public delegate void OnLoggingEnableChanged(object sender, bool isEnabled);

    /// <summary>
    /// ModBus Tx logging running status.
    /// </summary>
    public delegate void OnModbusLoggingEnableChanged(object sender, bool isEnabled);
}
