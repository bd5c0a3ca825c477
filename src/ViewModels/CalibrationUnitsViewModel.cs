using System;
using System.Collections.Generic;
using System.Linq;
using Valmebex.Logger.DeltaSeries.Additions;
using Valmebex.MVVM;
using DalleRex.CommonData;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    /// <summary>
    /// The choice of the unit that a calibration factor is entered in, among those of a data type.
    /// </summary>
    public class CalibrationUnitsViewModel : ViewModelBase
    {
        #region Fields

        private LoggingFunctionEnum m_DataType;
        /// <summary>
        /// Starts as an empty array, so Selection and the Contains check in Refresh never see null
        /// before DataType is set.
        /// </summary>
        private IEnumerable<CalibrationUnit> m_Selection = new CalibrationUnit[0];
        private CalibrationUnit m_SelectedCalibrationUnit;

        #endregion

        #region Events

        /// <summary>
        /// Raised when the selected calibration unit changes.
        /// </summary>
        public event EventHandler UnitChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the data type whose calibration units are offered.
        /// </summary>
        public LoggingFunctionEnum DataType
        {
            get { return m_DataType; }
            set
            {
                m_DataType = value;
                // Refresh runs before the DataType notification, so listeners already see the new
                // Selection and unit.
                Refresh();
                OnPropertyChanged(() => DataType);
            }
        }

        /// <summary>
        /// Gets the calibration units of the data type.
        /// </summary>
        public IEnumerable<CalibrationUnit> Selection
        {
            get { return m_Selection; }
            private set
            {
                m_Selection = value;
                OnPropertyChanged(() => Selection);
            }
        }

        /// <summary>
        /// Gets or sets the calibration unit chosen.
        /// </summary>
        public CalibrationUnit SelectedCalibrationUnit
        {
            get { return m_SelectedCalibrationUnit; }
            set
            {
                m_SelectedCalibrationUnit = value;
                OnPropertyChanged(() => SelectedCalibrationUnit);
                // UnitChanged is raised on every assignment, even when the same unit is assigned
                // again.
                if (UnitChanged != null)
                {
                    UnitChanged(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Offers the calibration units of the data type, keeping the one chosen where it is among them.
        /// </summary>
        public void Refresh()
        {
            // ToArray takes a snapshot, so Selection does not re-filter on each enumeration.
            Selection = CalibrationUnit.AvaliableUnits.Where(unit => unit.DataType == m_DataType).ToArray();
            if (!m_Selection.Contains(m_SelectedCalibrationUnit))
            {
                // When the data type offers no units, this selects null and raises UnitChanged.
                SelectedCalibrationUnit = m_Selection.FirstOrDefault();
            }
        }

        /// <summary>
        /// Converts a factor entered in the chosen calibration unit to the given units per pulse or event.
        /// </summary>
        public decimal Convert(decimal value, DataUnitsEnum units)
        {
            // Requires a selected unit. The value is converted by the calibration unit into its
            // DataUnit, then into the requested units.
            return DataUnitsType.ConvertUnits(m_SelectedCalibrationUnit.Convert(value), m_SelectedCalibrationUnit.DataUnit, units);
        }

        /// <summary>
        /// Converts a factor in the given units per pulse or event to the chosen calibration unit.
        /// </summary>
        public decimal Inverse(decimal value, DataUnitsEnum units)
        {
            // Applies the steps of Convert in reverse order: first the units into the calibration
            // unit's DataUnit, then the unit's Inverse.
            return m_SelectedCalibrationUnit.Inverse(DataUnitsType.ConvertUnits(value, units, m_SelectedCalibrationUnit.DataUnit));
        }

        #endregion
    }
}
