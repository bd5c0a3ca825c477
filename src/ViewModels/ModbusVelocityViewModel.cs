/*
 * Sets up Modbus logging of velocity. The constructor's flag decides IsLoggingEnable, and
 * OnPopulate fixes the data type to calculated velocity in metres per second.
 */
using DalleRex.CommonData;
namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
  public class ModbusVelocityViewModel : ModbusBaseViewModel
  {
    private bool m_VelocityEnabled;
    
    public ModbusVelocityViewModel(bool velocityEnable)
    {
      // Kept until OnPopulate copies it to IsLoggingEnable.
      m_VelocityEnabled = velocityEnable;
      ModbusUnit = new UnitsViewModel();
    }
    
    public override void OnPopulate()
    {
      IsLoggingEnable = m_VelocityEnabled;
      ModbusUnit.SelectedDataType = (LoggingFunctionEnum.ChannelCalculatedValuesVelocity);
      ModbusUnit.SelectedUnits = DataUnitsEnum.UnitsMetrePerSec;
    }
  }
}
