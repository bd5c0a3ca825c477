/*
 * Abstract base for the per-measurement Modbus view models: it holds a logging-enable flag that
 * starts true and reports every change through an event, plus a units view model and a populate
 * step that each subclass supplies.
 */
using Valmebex.Logger.DeltaSeries;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.Logger.DeltaSeries.Fields;
using Valmebex.MVVM.Threading;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public abstract class ModbusBaseViewModel : Valmebex.MVVM.ViewModelBase
    {
        protected UnitsViewModel m_ModbusUnit;
          public event OnModbusLoggingEnableChanged LoggingEnabledChanged;
       
        public bool IsLoggingEnable
        {
            get { return m_IsLoggingEnable; }
            // Raises LoggingEnabledChanged on every set, even when the value is unchanged, before
            // the property-changed notice.
            set {
                   m_IsLoggingEnable = value; if (LoggingEnabledChanged != null) LoggingEnabledChanged(this,value);  OnPropertyChanged(() => IsLoggingEnable); }
        }
        public UnitsViewModel ModbusUnit
        {
            get { return m_ModbusUnit; }
            set { m_ModbusUnit = value; OnPropertyChanged(() => ModbusUnit); }
        }

        public abstract void OnPopulate();

        protected bool m_IsLoggingEnable=true;
    }
}
