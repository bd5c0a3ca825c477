/*
 * Offers a list of logging data types and, for the selected type, the units it can be converted
 * to. Subscribers can prune either list through the filter events. Changing SelectedDataType
 * rebuilds the unit list with unit change events held back, then raises one data type event and
 * one unit event. Each refresh keeps the current selection when it survives the rebuild and
 * otherwise falls back to the first item.
 */
using System;
using System.Linq;
using Valmebex.MVVM.Threading;
using DalleRex.CommonData;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class UnitsViewModel : Valmebex.MVVM.ViewModelBase
    {
        /// <summary>
        /// True only while OnSelectedDataTypeChangedInternal rebuilds units; while true, the
        /// SelectedUnits setter does not raise SelectedUnitChanged.
        /// </summary>
        private bool m_DeferUpdateEvents;

        private System.Collections.Generic.IEnumerable<DalleRex.CommonData.DataUnitsEnum> m_Units;
        private System.Collections.Generic.IEnumerable<DalleRex.CommonData.LoggingFunctionEnum> m_DataTypes;
        private DalleRex.CommonData.DataUnitsEnum m_SelectedUnits;
        private DalleRex.CommonData.LoggingFunctionEnum m_SelectedDataType;

        public event EventHandler SelectedUnitChanged;
        public event EventHandler SelectedDataTypeChanged;
        public event EventHandler<FilterEventArgs<DataUnitsEnum>> FilterUnits;
        public event EventHandler<FilterEventArgs<LoggingFunctionEnum>> FilterDataTypes;
        public System.Collections.Generic.IEnumerable<DalleRex.CommonData.LoggingFunctionEnum> DataTypes { get { return m_DataTypes; } set { m_DataTypes = value; OnPropertyChanged<System.Collections.Generic.IEnumerable<DalleRex.CommonData.LoggingFunctionEnum>>(() => DataTypes); } }
        public System.Collections.Generic.IEnumerable<DalleRex.CommonData.DataUnitsEnum> Units { get { return m_Units; } set { m_Units = value; OnPropertyChanged<System.Collections.Generic.IEnumerable<DalleRex.CommonData.DataUnitsEnum>>(() => Units); } }
        public DalleRex.CommonData.LoggingFunctionEnum SelectedDataType { get { return m_SelectedDataType; } set { m_SelectedDataType = value; OnSelectedDataTypeChangedInternal(); OnPropertyChanged<DalleRex.CommonData.LoggingFunctionEnum>(() => SelectedDataType); } }

        public DalleRex.CommonData.DataUnitsEnum SelectedUnits
        {
            get { return m_SelectedUnits; }
            set
            {
                m_SelectedUnits = value;
                if (SelectedUnitChanged != null && !m_DeferUpdateEvents)
                    SelectedUnitChanged(this, EventArgs.Empty);

                OnPropertyChanged<DalleRex.CommonData.DataUnitsEnum>(() => SelectedUnits);
            }
        }

        public UnitsViewModel()
        {
            // Setting the data type inside RefreshDataTypes already rebuilds units, so units are
            // built twice; no handlers can be attached yet, so both filters accept everything
            // here.
            RefreshDataTypes();
            RefreshUnits();
        }

        public void RefreshUnits()
        {
            DataUnitsEnum currentUnits = SelectedUnits;
            LoggingFunctionType loggingFunctionType = new LoggingFunctionType(SelectedDataType);

            // Units holds a deferred LINQ query, so Contains, FirstOrDefault and every later
            // enumeration rerun it and raise FilterUnits again.
            Units = from unit in DataUnitsType.GetConvertableUnits(SelectedDataType, loggingFunctionType.GetDefaultUnits()).Where(unit => IsDataUnitValid((DataUnitsEnum)unit)).OrderBy(unit => unit.Description) select unit.DataUnitsEnum;
            // If no unit passes the filter, FirstOrDefault yields the enum's default value.
            SelectedUnits = Units.Contains(currentUnits) ? currentUnits : Units.FirstOrDefault();
        }

        public void RefreshDataTypes()
        {
            LoggingFunctionEnum currentDataType = SelectedDataType;

            DataTypes = Enum.GetValues(typeof(LoggingFunctionEnum))
                .OfType<LoggingFunctionEnum>()
                .Where(type => IsDataTypeValid(type))
                .OrderBy(type => new LoggingFunctionType(type).Description);

            SelectedDataType = DataTypes.Contains(currentDataType) ? currentDataType : DataTypes.FirstOrDefault();
        }

        private void OnSelectedDataTypeChangedInternal()
        {
            m_DeferUpdateEvents = true;
            RefreshUnits();
            m_DeferUpdateEvents = false;

            // Raised after the unit list settles and before SelectedUnitChanged; the unit event
            // fires even when the selected unit stayed the same.
            if (SelectedDataTypeChanged != null)
                SelectedDataTypeChanged(this, EventArgs.Empty);

            if (SelectedUnitChanged != null)
                SelectedUnitChanged(this, EventArgs.Empty);
        }

        protected virtual bool IsDataTypeValid(LoggingFunctionEnum dataType)
        {
            // Accepted starts true, so an item is kept unless a handler sets it false; with
            // several handlers, the last value written wins.
            FilterEventArgs<LoggingFunctionEnum> e = new FilterEventArgs<LoggingFunctionEnum>(dataType);
            if (FilterDataTypes != null)
                FilterDataTypes(this, e);

            return e.Accepted;
        }

        protected virtual bool IsDataUnitValid(DataUnitsEnum dataUnit)
        {
            FilterEventArgs<DataUnitsEnum> e = new FilterEventArgs<DataUnitsEnum>(dataUnit);

            if (FilterUnits != null)
                FilterUnits(this, e);

            return e.Accepted;
        }
    }
    public class FilterEventArgs<T> : EventArgs
    {
        private T m_Item;
        public T Item { get { return m_Item; } }
        public bool Accepted { get; set; }

        public FilterEventArgs(T item)
        {
            Accepted = true;
            m_Item = item;
        }
    }
}
