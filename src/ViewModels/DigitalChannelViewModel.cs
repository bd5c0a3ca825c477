/*
 * Turns one digital channel's stored command, totaliser and configuration fields into bindable
 * pickers and selections, and writes user choices back into those fields. A shared list of
 * built-in sensor profiles, sorted by name, plus a custom entry for each instance decides which
 * options are locked. Choosing a profile cascades through layout, pulse direction, pulse
 * combining, data type, continuous power and voltage doubler. OnInit must run before OnPopulate,
 * because it builds the collections and the calibration-unit view that populating and the
 * calibration logic read. Calibration factors entered in display units become command factors
 * (FCAL) and totaliser factors (TCAL), and many setters re-derive the alarm and configuration
 * sample intervals. Several setters skip writing to the channel while IsInitialising or
 * IsPopulating is set, so values loaded from the channel are not written back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Windows.Data;
using DalleRex.CommonData;
using Valmebex.Logger.DeltaSeries.Additions;
using Valmebex.Logger.DeltaSeries.Fields;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.MVVM.Threading;
using Valmebex.MVVM;
using Valmebex.UILibrary;
using TotaliserUnit = Valmebex.Logger.DeltaSeries.Additions.TotaliserUnits.TotaliserUnit;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class DigitalChannelViewModel : ChannelViewModel
    {
        #region Overridden

        #region Enums and Types

        /// <summary>
        /// Debounce picker entries, built once by the static constructor from TimeInterval values
        /// and sorted by their span. Each entry takes its localized name from resources with the
        /// String_Enum_TimeInterval_ prefix.
        /// </summary>
        public static EnumUIObject[] AvailableDebounceIntervals;

        #region Types

        /// <summary>
        /// Built-in sensor profiles shared by all instances, filled once and sorted by name.
        /// PopulateSensorProfiles copies them into each instance's list after its own custom entry.
        /// </summary>
        private static SensorProfile[] SensorProfileBaseList = null;

        #endregion

        #region Static

        /// <summary>
        /// The lock and the flag make PopulateBaseSensorProfiles fill the shared list only once; a
        /// later call returns without rebuilding it.
        /// </summary>
        private static object sensorProfileLock = new object();
        private static bool sensorProfilesPopulated = false;

        /// <summary>
        /// Each profile fixes the settings it assigns, and ApplySensorProfile leaves a setting with
        /// no value free for the user. Only the combination profile sets CombineFlows. The general
        /// contact-closure profile assigns no DataType, so IsDataTypeValid falls back to its own
        /// list of meter types for it.
        /// </summary>
        private static void PopulateBaseSensorProfiles()
        {
            lock (sensorProfileLock)
            {
                if (sensorProfilesPopulated)
                    return;

                List<SensorProfile> profiles = new List<SensorProfile>();

                SensorProfile profile = new SensorProfile("ABB", 1);
                profile.Layout = DigitalChannelLayout.DualInput;
                profile.SensorType = DigitalSensorType.TurbineGated;
                profile.DataType = new LoggingFunctionEnum[] { LoggingFunctionEnum.MeterVolume_L, LoggingFunctionEnum.MeterReading };
                profile.PoweredContinuously = false;
                profile.UseVoltageDoubler = false;

                profiles.Add(profile);

                profile = new SensorProfile("Magflow", 9);
                profile.Layout = DigitalChannelLayout.DualInput;
                profile.SensorType = DigitalSensorType.TurbineGated;
                profile.DataType = new LoggingFunctionEnum[] { LoggingFunctionEnum.MeterVolume_L, LoggingFunctionEnum.MeterReading };
                profile.PoweredContinuously = false;
                profile.UseVoltageDoubler = false;

                profiles.Add(profile);

                profile = new SensorProfile("PrimeProbe2", 12);
                profile.Layout = DigitalChannelLayout.DualInput;
                profile.SensorType = DigitalSensorType.TurbineGated;
                profile.DataType = new LoggingFunctionEnum[] { LoggingFunctionEnum.MeterVolume_L, LoggingFunctionEnum.MeterReading };
                profile.PoweredContinuously = false;
                profile.UseVoltageDoubler = false;

                profiles.Add(profile);

                profile = new SensorProfile("PrimeMag", 11);
                profile.Layout = DigitalChannelLayout.DualInput;
                profile.SensorType = DigitalSensorType.TurbineGated;
                profile.DataType = new LoggingFunctionEnum[] { LoggingFunctionEnum.MeterVolume_L, LoggingFunctionEnum.MeterReading };
                profile.PoweredContinuously = false;
                profile.UseVoltageDoubler = false;

                profiles.Add(profile);

                profile = new SensorProfile("PR7", 10);
                profile.Layout = DigitalChannelLayout.DualInput;
                profile.SensorType = DigitalSensorType.TurbineNonGated;
                profile.DataType = new LoggingFunctionEnum[] { LoggingFunctionEnum.MeterVolume_L, LoggingFunctionEnum.MeterReading };
                profile.PoweredContinuously = false;
                profile.UseVoltageDoubler = false;

                profiles.Add(profile);

                profile = new SensorProfile("BPG 20", 2);
                profile.Layout = DigitalChannelLayout.DualInput;
                profile.SensorType = DigitalSensorType.TurbineNonGated;
                profile.DataType = new LoggingFunctionEnum[] { LoggingFunctionEnum.MeterVolume_L, LoggingFunctionEnum.MeterReading };
                profile.PoweredContinuously = false;
                profile.UseVoltageDoubler = false;

                profiles.Add(profile);

                profile = new SensorProfile("Cyble HF", 4);
                profile.Layout = DigitalChannelLayout.DualInput;
                profile.SensorType = DigitalSensorType.TurbineNonGated;
                profile.DataType = new LoggingFunctionEnum[] { LoggingFunctionEnum.MeterVolume_L, LoggingFunctionEnum.MeterReading };
                profile.PoweredContinuously = false;
                profile.UseVoltageDoubler = false;

                profiles.Add(profile);

                profile = new SensorProfile("Cyble LF", 5);
                profile.Layout = DigitalChannelLayout.Flow;
                profile.SensorType = DigitalSensorType.ClosedContact;
                profile.DataType = new LoggingFunctionEnum[] { LoggingFunctionEnum.MeterVolume_L, LoggingFunctionEnum.MeterReading };
                profile.PoweredContinuously = false;
                profile.UseVoltageDoubler = false;

                profiles.Add(profile);

                profile = new SensorProfile("LRP", 8);
                profile.Layout = DigitalChannelLayout.Flow;
                profile.SensorType = DigitalSensorType.ClosedContact;
                profile.DataType = new LoggingFunctionEnum[] { LoggingFunctionEnum.MeterVolume_L, LoggingFunctionEnum.MeterReading };
                profile.PoweredContinuously = false;
                profile.UseVoltageDoubler = false;

                profiles.Add(profile);

                profile = new SensorProfile("HRP", 7);
                profile.Layout = DigitalChannelLayout.Flow;
                profile.SensorType = DigitalSensorType.ClosedContact;
                profile.DataType = new LoggingFunctionEnum[] { LoggingFunctionEnum.MeterVolume_L, LoggingFunctionEnum.MeterReading };
                profile.PoweredContinuously = false;
                // The only built-in profile that asks for the voltage doubler; ApplySensorProfile
                // still turns the doubler off when the logger has a modem.
                profile.UseVoltageDoubler = true;

                profiles.Add(profile);

                profile = new SensorProfile(Resources.String_DigitalChanConfig_CombinationMeter, 3);
                profile.Layout = DigitalChannelLayout.CombinationNoAlarms;
                profile.SensorType = DigitalSensorType.DualInput;
                profile.DataType = new LoggingFunctionEnum[] { LoggingFunctionEnum.MeterVolume_L, LoggingFunctionEnum.MeterReading };
                profile.PoweredContinuously = false;
                profile.UseVoltageDoubler = false;
                profile.CombineFlows = true;

                profiles.Add(profile);

                profile = new SensorProfile(Resources.String_DigitalChanConfig_GeneralContactClosure, 6);
                profile.Layout = DigitalChannelLayout.Flow;
                profile.SensorType = DigitalSensorType.ClosedContact;
                profile.PoweredContinuously = false;
                profile.UseVoltageDoubler = false;
                profiles.Add(profile);

                profile = new SensorProfile(Resources.String_DigitalChanConfig_ElectricityMeter, 13);
                profile.Layout = DigitalChannelLayout.Flow;
                profile.DataType = new LoggingFunctionEnum[] { LoggingFunctionEnum.MeterKilowattHours_kW, LoggingFunctionEnum.MeterReading_kW };
                profile.SensorType = DigitalSensorType.ClosedContact;
                profile.PoweredContinuously = false;
                profile.UseVoltageDoubler = false;

                profiles.Add(profile);

                profile = new SensorProfile(Resources.String_DigitalChanConfig_GasMeter, 14);
                profile.Layout = DigitalChannelLayout.Flow;
                // A one-entry data-type list locks the data-type picker to that type, since
                // ApplySensorProfile enables the picker only for a null list or one with more than
                // one entry.
                profile.DataType = new LoggingFunctionEnum[] { LoggingFunctionEnum.MeterReading};
                profile.SensorType = DigitalSensorType.ClosedContact;
                profile.PoweredContinuously = false;
                profile.UseVoltageDoubler = false;

                profiles.Add(profile);

                // Sorted with string.CompareTo, which compares by the current culture, so the
                // order of the picker can differ between cultures.
                profiles.Sort((p1, p2) => { return p1.Name.CompareTo(p2.Name); });

                SensorProfileBaseList = profiles.ToArray();

                sensorProfilesPopulated = true;
            }
        }

        private static void PopulateDebounceIntervals()
        {
            // && binds tighter than ||, so three separate cases pass: minute part at least 1 with
            // a total of at most 15 minutes, Unavailable, or a seconds part from 1 to 30. Minutes
            // and Seconds are components, not totals. 90 seconds passes as minute part 1 with 1.5
            // minutes in total, 45 seconds fails every case, and one hour fails because both of
            // its parts are 0.
            AvailableDebounceIntervals = Enum.GetValues(typeof(TimeInterval))
                       .Cast<TimeInterval>()
                       .ToArray()
                       .Select(interval => new { interval, duration = TimeIntervalClass.ToTimeSpan(interval) })
                       .Where(a => a.duration.Minutes >= 1 && a.duration.TotalMinutes <= 15 || a.interval == TimeInterval.Unavailable
                           || a.duration.Seconds >= 1 && a.duration.Seconds <= 30)
                       .OrderBy(a => a.duration)
                       .Select(a => new EnumUIObject(a.interval, EnumLocalisation.ResourceManager, "String_Enum_TimeInterval_")).ToArray();
        }
        #endregion

        #endregion

        /// <summary>
        /// Runs once for the type before first use, so the shared profiles and debounce choices
        /// exist before any instance reads them.
        /// </summary>
        static DigitalChannelViewModel()
        {
            PopulateBaseSensorProfiles();
            PopulateDebounceIntervals();
        }
        #region Properties

        #region Private

        /// <summary>
        /// Typed reference to the edited channel, assigned at the end of the constructor; most
        /// setters write straight into its command and totaliser fields.
        /// </summary>
        private DigitalChannel _Channel;
        /// <summary>
        /// The IsXEnabled flags below decide whether each picker is editable. ApplySensorProfile
        /// clears a flag when the selected profile fixes that setting and sets it when the profile
        /// leaves the setting open.
        /// </summary>
        private bool m_IsCombinePulseCountsEnabled;
        private bool m_IsSensorTypeEnabled = true;
        public bool IsCombinePulseCountsEnabled { get { return m_IsCombinePulseCountsEnabled; } set { m_IsCombinePulseCountsEnabled = value; OnPropertyChanged(() => IsCombinePulseCountsEnabled); } }
        public bool IsSensorTypeEnabled { get { return m_IsSensorTypeEnabled; } set { m_IsSensorTypeEnabled = value; OnPropertyChanged(() => IsSensorTypeEnabled); } }
        private bool m_IsPulseDirectionEnabled = true;
        public bool IsPulseDirectionEnabled { get { return m_IsPulseDirectionEnabled; } set { m_IsPulseDirectionEnabled = value; OnPropertyChanged(() => IsPulseDirectionEnabled); } }
        private bool m_IsDataTypeEnabled = true;
        public bool IsDataTypeEnabled { get { return m_IsDataTypeEnabled; } set { m_IsDataTypeEnabled = value; OnPropertyChanged(() => IsDataTypeEnabled); } }
        private bool m_IsContinuousPowerEnabled = true;
        public bool IsContinuousPowerEnabled { get { return m_IsContinuousPowerEnabled; } set { m_IsContinuousPowerEnabled = value; OnPropertyChanged(() => IsContinuousPowerEnabled); } }
        private bool m_IsVoltageDoublerEnabled;
        public bool IsVoltageDoublerEnabled { get { return m_IsVoltageDoublerEnabled; } set { m_IsVoltageDoublerEnabled = value; OnPropertyChanged(() => IsVoltageDoublerEnabled); } }

        #region Data Logging

        /// <summary>
        /// Filter for the calibration-unit view: a unit stays only if its DataType equals the data
        /// type selected in the units view, so the view has to be refreshed whenever that data type
        /// changes.
        /// </summary>
        private void m_CalibrationUnitsViewSource_Filter(object sender, FilterEventArgs e)
        {
            e.Accepted = (e.Item as CalibrationUnit).DataType == UnitsView.SelectedDataType;
        }

        /// <summary>
        /// Runs whenever the view's current item moves, including the move that the
        /// SelectedCalibrationUnit setter queues. The item is cached before
        /// OnCalibrationUnitChanged runs, so the calibration logic reads the new unit.
        /// </summary>
        private void CalibrationUnits_CurrentChanged(object sender, EventArgs e)
        {
            m_calibrationunit = (CalibrationUnit)m_CalibrationUnitsViewSource.View.CurrentItem;
           OnCalibrationUnitChanged();

            OnPropertyChanged("SelectedCalibrationUnit");
        }

        /// <summary>
        /// Cached selection. SelectedCalibrationUnit returns it when set and reads the view's
        /// current item only while it is null.
        /// </summary>
        private CalibrationUnit m_calibrationunit = null;
        public ContextCollection<CalibrationUnit> AvaliableCalibrationUnits;
        /// <summary>
        /// Created in OnInit on the context thread; until then it is null and
        /// SelectedCalibrationUnit returns null.
        /// </summary>
        private CollectionViewSource m_CalibrationUnitsViewSource;
        public ICollectionView CalibrationUnits
        {
            get
            {
                return m_CalibrationUnitsViewSource.View;
            }
        }
        private bool m_AllowCalibrationUnitSelection = false;
        public bool AllowCalibrationUnitSelection
        {
            get
            {
                return m_AllowCalibrationUnitSelection;
            }
            set
            {
                m_AllowCalibrationUnitSelection = value;
                OnPropertyChanged("AllowCalibrationUnitSelection");
            }
        }
        public CalibrationUnit SelectedCalibrationUnit
        {
            get
            {
                // Before OnInit has built the view there is nothing to select.
                if (m_CalibrationUnitsViewSource == null) return null;

                CalibrationUnit selectedCalibrationUnit = m_calibrationunit;

                // The view's current item is read through Context.Invoke, and the local is used
                // right after that call returns.
                if (selectedCalibrationUnit == null)
                    Context.Invoke(() => selectedCalibrationUnit = (CalibrationUnit)m_CalibrationUnitsViewSource.View.CurrentItem);

                return selectedCalibrationUnit;
            }
            set
            {
                // Null is ignored, so the selection can only move to another unit.
                if (value == null) return;

                if (m_CalibrationUnitsViewSource != null)
                {
                    // The view move is only queued, while the cache is set at once, so the getter
                    // returns the new unit before the view catches up; when the view moves,
                    // CurrentChanged runs OnCalibrationUnitChanged. Without a view the setter does
                    // nothing, and the value is not cached either.
                    Context.BeginInvoke(() => m_CalibrationUnitsViewSource.View.MoveCurrentTo(value));

                    m_calibrationunit = value;

                    OnPropertyChanged("SelectedCalibrationUnit");
                }
            }
        }

        private TimeInterval m_SelectedDebounceTime;
        public TimeInterval SelectedDebounceTime
        {
            get { return m_SelectedDebounceTime; }
            set
            {
                m_SelectedDebounceTime = value;
                // Mirrored into the command's EventLogMinimumPeriod. OnPopulate reads that field
                // back, or sets Unavailable when the logger lacks waste-water support.
                _Channel.DigitalCommand.EventLogMinimumPeriod.Value = value;
                OnPropertyChanged("SelectedDebounceTime");
            }
        }

        /// <summary>
        /// Gate for volume logging; the setter keeps the user's choice while the gate is closed.
        /// </summary>
        private bool m_VolumeLoggingAllowed;
        public bool VolumeLoggingAllowed
        {
            get { return m_VolumeLoggingAllowed; }
            set
            {
                m_VolumeLoggingAllowed = value;
                // Closing the gate stores the current choice in m_TempEnableVolumeLogging and
                // forces logging off, and opening it restores the stored choice. Example: enabled
                // is true; closing gives enabled false with true stored; opening gives enabled
                // true again.
                if (value == true)
                    VolumeLoggingEnabled = m_TempEnableVolumeLogging;
                else
                {
                    m_TempEnableVolumeLogging = VolumeLoggingEnabled;
                    VolumeLoggingEnabled = false;
                }
                OnPropertyChanged("VolumeLoggingAllowed");
            }
        }

        private bool m_VolumeLoggingEnabled;
        public bool VolumeLoggingEnabled
        {
            get { return m_VolumeLoggingEnabled; }
            set
            {
                m_VolumeLoggingEnabled = value;
                // Written through to the command's AllowVolumeLogging on every set, including the
                // forced false from VolumeLoggingAllowed.
                Channel.DigitalCommand.RateLoggingEnum.AllowVolumeLogging = value;
                OnPropertyChanged("VolumeLoggingEnabled");
            }
        }

        #endregion

        #region Subchannels

        private bool _VoltageDoubler;

        public bool VoltageDoubler
        {
            get { return _VoltageDoubler; }
            set 
            { 
                _VoltageDoubler = value;
                // While populating, the value comes from the field, so it is not written back.
                if (!IsPopulating)
                    _Channel.DigitalCommand.VoltageDoubler.Value = value;
                OnPropertyChanged("VoltageDoubler");
            }
        }

        /// <summary>
        /// Set only by CheckSecondaryLoggingDisplay; the private setter keeps outside callers from
        /// changing it.
        /// </summary>
        private bool _DisplaySecondaryLogging = true;

        public bool DisplaySecondaryLogging
        {
            get { return _DisplaySecondaryLogging; }
            private set
            {
                _DisplaySecondaryLogging = value;
                OnPropertyChanged("DisplaySecondaryLogging");
            }
        }

        private bool _DisplayFlowLogging = true;

        public bool DisplayFlowLogging
        {
            get { return _DisplayFlowLogging; }
            set
            {
                _DisplayFlowLogging = value;
                OnPropertyChanged("DisplayFlowLogging");
            }
        }

        public new DigitalChannelViewModel SecondaryLoggingChannel
        {
            get
            {
                // Hides the base property with a typed view; it returns null when the base holds a
                // view model of another type.
                return base.SecondaryLoggingChannel as DigitalChannelViewModel;
            }
            private set
            {
                base.SecondaryLoggingChannel = value;
            }
        }

        #endregion

        #region Sensor Profiles

        /// <summary>
        /// Custom entry for this instance. PopulateSensorProfiles puts it first in
        /// AvailableSensorProfiles and selects it, and OnPopulate falls back to the first entry
        /// when no profile's index matches the stored index.
        /// </summary>
        private SensorProfile _CustomProfileItem = new SensorProfile(Resources.String_DigitalChanConfig_CustomSensorProfile, 0);
        private SensorProfile _SelectedSensorProfile;
        public SensorProfile SelectedSensorProfile
        {
            get { return _SelectedSensorProfile; }
            set
            {
                // The field is stored before ApplySensorProfile, so that method and
                // IsDataTypeValid both read the new profile.
                _SelectedSensorProfile = value;
                ApplySensorProfile();

                OnPropertyChanged("SelectedSensorProfile");
            }
        }

        #endregion

        #region Event Logging A

        public bool DisplayEventLoggingB
        {
            get { return _DisplayEventLoggingB; }
            set { _DisplayEventLoggingB = value; OnPropertyChanged("DisplayEventLoggingB"); }
        }

        public bool DisplayEventLoggingA
        {
            get { return _DisplayEventLoggingA; }
            set { _DisplayEventLoggingA = value; OnPropertyChanged("DisplayEventLoggingA"); }
        }

        private bool _DisplayEventLoggingA;
        private bool _DisplayEventLoggingB;
        /// <summary>
        /// Holds the volume-logging choice while VolumeLoggingAllowed is false.
        /// </summary>
        private bool m_TempEnableVolumeLogging;
        #endregion

        #region Event Logging B

        public DigitalEventLoggingViewModel EventLoggingBModel
        {
            get
            {
                return m_EventLoggingBModel;
            }
            set
            {
                m_EventLoggingBModel = value;
                OnPropertyChanged("EventLoggingBModel");
            }
        }

        private DigitalEventLoggingViewModel m_EventLoggingBModel;

        public DigitalEventLoggingViewModel EventLoggingAModel
        {
            get
            {
                return m_EventLoggingAModel;
            }
            set
            {
                m_EventLoggingAModel = value;
                OnPropertyChanged("EventLoggingAModel");
            }
        }

        private DigitalEventLoggingViewModel m_EventLoggingAModel;

        #endregion

        #region Totaliser

        public new DigitalChannel Channel
        {
            get
            {
                // Typed view of the base channel; it returns null if the base channel is not a
                // DigitalChannel, whereas _Channel holds the constructor argument.
                return base.Channel as DigitalChannel;
            }
        }

        public decimal TotaliserReadingB
        {
            get
            {
                return _TotaliserReadingB;
            }
            set
            {
                // The decimal reading is split into a whole count and a fraction, stored in
                // separate totaliser fields; OnPopulate adds them back together.
                _TotaliserReadingB = value;

                long integral;
                float fractional;
                SplitMeterReading(value, out integral, out fractional);
                _Channel.Totaliser.CurrentValueB.Value = integral;
                _Channel.Totaliser.FractionalB.Value = fractional;
                OnPropertyChanged("TotaliserReadingB");
            }
        }

        public decimal TotaliserReadingA
        {
            get
            {
                return _TotaliserReadingA;
            }
            set
            {
                _TotaliserReadingA = value;
                long integral;
                float fractional;
                // Same split as TotaliserReadingB, into the A totaliser fields.
                SplitMeterReading(value, out integral, out fractional);
                _Channel.Totaliser.CurrentValueA.Value = integral;
                _Channel.Totaliser.FractionalA.Value = fractional;
                OnPropertyChanged("TotaliserReadingA");
            }
        }

        private decimal _TotaliserReadingA = 0.0M;
        private decimal _TotaliserReadingB = 0.0M;
        private TotaliserUnit _SelectedTotaliserAUnit;

        public TotaliserUnit SelectedTotaliserAUnit
        {
            get { return _SelectedTotaliserAUnit; }
            set 
            { 
                _SelectedTotaliserAUnit = value;
                // The unit goes to the totaliser and TCALA is recomputed only for a non-null unit
                // outside initialising and populating; otherwise only the selection changes.
                if (!IsInitialising && !IsPopulating)
                    if (value != null)
                    {
                        _Channel.Totaliser.VolumeUnitsA.Value = value;
                        CalculateTCALA();
                    }
                OnPropertyChanged("SelectedTotaliserAUnit");
            }
        }

        private TotaliserUnit _SelectedTotaliserBUnit;

        public TotaliserUnit SelectedTotaliserBUnit
        {
            get { return _SelectedTotaliserBUnit; }
            set 
            { 
                _SelectedTotaliserBUnit = value;
                // Same rule as SelectedTotaliserAUnit, applied to the B totaliser and TCALB.
                if (!IsInitialising && !IsPopulating)
                    if (value != null)
                    {
                        _Channel.Totaliser.VolumeUnitsB.Value = value;
                        CalculateTCALB();
                    }
                OnPropertyChanged("SelectedTotaliserBUnit");
            }
        }

        /// <summary>
        /// _FCALA backs FCALA and _FCALB backs FCALB; both start at 1.0.
        /// </summary>
        private decimal _FCALA = 1.0M;
        public decimal FCALB
        {
            get
            {
                return _FCALB;
            }
            set
            {
                // The order matters. ConvertFCALS first writes the command factors, the totaliser
                // factor is then derived, and ApplyCorrectSampleIntervals re-checks the above-100
                // rule that reads both factors.
                _FCALB = value;
                ConvertFCALS();
                CalculateTCALB();
                ApplyCorrectSampleIntervals();
                OnPropertyChanged("FCALB");
            }
        }

        private decimal _FCALB = 1.0M;
        public decimal FCALA
        {
            get
            {
                return _FCALA;
            }
            set
            {
                // Same chain as FCALB. In the DualInput layout, OnSensorModeChanged copies this
                // value into FCALB.
                _FCALA = value;
                ConvertFCALS();
                CalculateTCALA();
                ApplyCorrectSampleIntervals();
                OnPropertyChanged("FCALA");
            }
        }

        private bool _DisplayTwoMeterReadings;
        public bool DisplayTwoMeterReadings
        {
            get { return _DisplayTwoMeterReadings; }
            set { _DisplayTwoMeterReadings = value; OnPropertyChanged("DisplayTwoMeterReadings"); }
        }

        private bool _DisplayTwoCalFactors;

        public bool DisplayTwoCalFactors
        {
            get { return _DisplayTwoCalFactors; }
            // Set only by ChangeOptionVisibility; while it is false, ConvertFCALS writes FCALA's
            // converted value into the FCALB field as well.
            private set { _DisplayTwoCalFactors = value; OnPropertyChanged("DisplayTwoCalFactors"); }
        }

        private bool _AllowPulseDirectionSelection = true;

        public bool AllowPulseDirectionSelection
        {
            get { return _AllowPulseDirectionSelection; }
            set
            {
                _AllowPulseDirectionSelection = value;
                OnPropertyChanged("AllowPulseDirectionSelection");
            }
        }

        private bool _PreferCombinePulseCounts;
        public bool PreferCombinePulseCounts
        {
            get { return _PreferCombinePulseCounts; }
            set 
            { 
                // Stored before AlterCombinePulseCounts, which reads it for the combination layout
                // and then redraws the visible options. The TCALs are recomputed afterwards.
                _PreferCombinePulseCounts = value;
                AlterCombinePulseCounts();
                CalculateAllTCALs();
                OnPropertyChanged("PreferCombinePulseCounts");
            }
        }

        public bool ContinuousPower
        {
            get
            {
                // No backing field: reads and writes go straight to the command's ContinuousPower
                // field.
                return _Channel.DigitalCommand.ContinuousPower.Value.Value;
            }
            set
            {
                _Channel.DigitalCommand.ContinuousPower.Value = value;
                OnPropertyChanged("ContinuousPower");
            }
        }

        #region Collections

        private ContextCollection<TotaliserUnit> _AvailableTotaliserUnits;

        public ContextCollection<TotaliserUnit> AvailableTotaliserUnits
        {
            get { return _AvailableTotaliserUnits; }
            set
            {
                // FilterTotaliserUnits replaces the whole collection when the data type changes,
                // so bindings depend on this notification.
                _AvailableTotaliserUnits = value;
                OnPropertyChanged("AvailableTotaliserUnits");
            }
        }

        private ContextCollection<DigitalChannelLayout> _AvailableSensorModes;

        public ContextCollection<DigitalChannelLayout> AvailableSensorModes
        {
            get { return _AvailableSensorModes; }
            set
            {
                _AvailableSensorModes = value;
                OnPropertyChanged("AvailableSensorModes");
            }
        }

        private ContextCollection<DigitalSensorType> _AvailablePulseDirections;

        public ContextCollection<DigitalSensorType> AvailablePulseDirections
        {
            get { return _AvailablePulseDirections; }
            set
            {
                _AvailablePulseDirections = value;
                OnPropertyChanged("AvailablePulseDirections");
            }
        }

        private ContextCollection<DigitalEventType> _AvailableEventTypes;

        public ContextCollection<DigitalEventType> AvailableEventTypes
        {
            get { return _AvailableEventTypes; }
            set
            {
                _AvailableEventTypes = value;
                OnPropertyChanged("AvailableEventTypes");
            }
        }

        #endregion

        #region Backing properties

        public DigitalChannelLayout SelectedSensorMode
        {
            get { return _SelectedSensorMode; }
            set
            {
                // Stored before OnSensorModeChanged, which reads it to filter directions and
                // choose the visible options.
                _SelectedSensorMode = value;
                OnSensorModeChanged();
                OnPropertyChanged("SelectedSensorMode");
            }
        }

        /// <summary>
        /// Starts as NotInstalled. OnInit removes NotInstalled from AvailableSensorModes, but
        /// SelectAppropriateSensorMode can still set it when the stored settings match no layout.
        /// </summary>
        DigitalChannelLayout _SelectedSensorMode = DigitalChannelLayout.NotInstalled;
        private DigitalSensorType _SelectedPulseDirection;

        public DigitalSensorType SelectedPulseDirection
        {
            get { return _SelectedPulseDirection; }
            set
            {
                // Stored before OnPulseDirectionChanged, which writes it to the command's sensor
                // type.
                _SelectedPulseDirection = value;
                OnPulseDirectionChanged();
                OnPropertyChanged(() => SelectedPulseDirection);
            }
        }

        private ContextCollection<SensorProfile> _AvailableSensorProfiles;

        public ContextCollection<SensorProfile> AvailableSensorProfiles
        {
            // Read-only; its contents change only through PopulateSensorProfiles.
            get { return _AvailableSensorProfiles; }
        }

        #endregion

        #endregion

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// The event-logging view models are created first, and their extended settings are hooked
        /// so that any change re-derives the sample intervals. The picker collections start empty
        /// until OnInit fills them. _Channel is assigned last, so nothing earlier in the
        /// constructor may use it.
        /// </summary>
        public DigitalChannelViewModel(IContext context, DeltaLogger logger, DigitalChannel channel)
            : base(context, logger, channel)
        {
            EventLoggingAModel = new DigitalEventLoggingViewModel(Context, logger, channel, SubChannel.A, new ExtendedEventLoggingViewModel(logger, channel, channel.ExtendedEventConfigurationA));
            EventLoggingBModel = new DigitalEventLoggingViewModel(Context, logger, channel, SubChannel.B, new ExtendedEventLoggingViewModel(logger, channel, channel.ExtendedEventConfigurationB));
            EventLoggingAModel.ExtendedEventLoggingVM.LoggingIntervalChanged += new EventHandler(ExtendedEventLoggingVM_LoggingIntervalChanged);
            EventLoggingAModel.ExtendedEventLoggingVM.EnabledChanged += new EventHandler(ExtendedEventLoggingVM_EnabledChanged);
            EventLoggingBModel.ExtendedEventLoggingVM.LoggingIntervalChanged += new EventHandler(ExtendedEventLoggingVM_LoggingIntervalChanged);
            EventLoggingBModel.ExtendedEventLoggingVM.EnabledChanged += new EventHandler(ExtendedEventLoggingVM_EnabledChanged);


            _AvailableEventTypes = new ContextCollection<DigitalEventType>(context);
            _AvailablePulseDirections = new ContextCollection<DigitalSensorType>(context);
            _AvailableSensorModes = new ContextCollection<DigitalChannelLayout>(context);
            _AvailableSensorProfiles = new ContextCollection<SensorProfile>(context);
            _AvailableTotaliserUnits = new ContextCollection<TotaliserUnit>(context);
            this._Channel = channel;
        }

        #endregion

        #region PopulatePickers

        /// <summary>
        /// Fills every picker and builds the calibration-unit view; OnPopulate and the calibration
        /// setters read these, so this has to run first.
        /// </summary>
        protected override void OnInit()
        {
            _AvailableSensorModes.AddRange((DigitalChannelLayout[])Enum.GetValues(typeof(DigitalChannelLayout)));
            // NotInstalled is not offered to the user.
            _AvailableSensorModes.Remove(DigitalChannelLayout.NotInstalled);
            _AvailablePulseDirections.AddRange((DigitalSensorType[])Enum.GetValues(typeof(DigitalSensorType)));
            _AvailableEventTypes.AddRange((DigitalEventType[])Enum.GetValues(typeof(DigitalEventType)));
            _AvailableTotaliserUnits.AddRange(TotaliserUnits.GetUnits());
            // Selects the custom profile, which leaves every option open.
            PopulateSensorProfiles();
            AvaliableCalibrationUnits = new ContextCollection<CalibrationUnit>(Context);
            AvaliableCalibrationUnits.AddRange(CalibrationUnit.AvaliableUnits);

            // The view is created and wired on the context thread. After the refresh applies the
            // filter, the first remaining unit becomes current, which raises CurrentChanged.
            Context.Invoke(() =>
            {
                m_CalibrationUnitsViewSource = new CollectionViewSource()
                {
                    Source = AvaliableCalibrationUnits
                };
                m_CalibrationUnitsViewSource.View.CurrentChanged += CalibrationUnits_CurrentChanged;
                m_CalibrationUnitsViewSource.Filter += m_CalibrationUnitsViewSource_Filter;
                RefreshCalibrationUnits();
                m_CalibrationUnitsViewSource.View.MoveCurrentToFirst();
            });

            // Defaults are volume in litres, the first litre calibration unit, and the first
            // totaliser unit that supports that data type. A and B share that unit until
            // OnPopulate loads the stored units.
            UnitsView.SelectedDataType = LoggingFunctionEnum.MeterVolume_L;
            UnitsView.SelectedUnits = DataUnitsEnum.Litres;

            SelectedCalibrationUnit = AvaliableCalibrationUnits.FirstOrDefault(p => p.DataUnit == DataUnitsEnum.Litres);

            SelectedTotaliserAUnit = _AvailableTotaliserUnits.FirstOrDefault(p => p.DataTypes.Contains(UnitsView.SelectedDataType));
            SelectedTotaliserBUnit = SelectedTotaliserAUnit;
        }
        #endregion

        #region Additional Private Methods

        /// <summary>
        /// The sample interval comes from the data interval, or from an enabled extended
        /// event-logging interval that is shorter. B is checked after A, so B wins when both
        /// qualify: data 15 minutes, A 1 minute, B 5 minutes gives the intervals for 5 minutes.
        /// </summary>
        private void ApplyCorrectSampleIntervals()
        {
            var intervals = GetIntervals(SelectedDataInterval);

            if (EventLoggingAModel.ExtendedEventLoggingVM.IsEnabled &&
                TimeIntervalClass.ToTimeSpan(EventLoggingAModel.ExtendedEventLoggingVM.LoggingInterval) < TimeIntervalClass.ToTimeSpan(SelectedDataInterval))
                intervals = GetIntervals(EventLoggingAModel.ExtendedEventLoggingVM.LoggingInterval);

            if (EventLoggingBModel.ExtendedEventLoggingVM.IsEnabled &&
               TimeIntervalClass.ToTimeSpan(EventLoggingBModel.ExtendedEventLoggingVM.LoggingInterval) < TimeIntervalClass.ToTimeSpan(SelectedDataInterval))
                intervals = GetIntervals(EventLoggingBModel.ExtendedEventLoggingVM.LoggingInterval);

            TimeInterval alarmInterval;
            // Chained assignment: the main alarm, the sub-alarm and the configuration all get the
            // same sample interval.
            Channel.SubAlarm.AlarmFunction.SampleInterval.Value = alarmInterval = Channel.Alarm.AlarmFunction.SampleInterval.Value = intervals.SampleInterval;
            Channel.Configuration.SampleInterval.Value = alarmInterval;

            // Only extended event logging A is mirrored to the sub-alarm.
            _Channel.SubAlarm.ExtendedEventLoggingEnabled = EventLoggingAModel.ExtendedEventLoggingVM.IsEnabled;

            // Event-rate calibration units sample and take min/max at the data interval itself,
            // overriding the value just set.
            if (SelectedCalibrationUnit.RateOfLogging == RateLoggingEnum.EventLogging)
            {
                _Channel.Configuration.SampleInterval.Value = SelectedDataInterval;
                _Channel.Configuration.MinMaxSampleInterval.Value = SelectedDataInterval;
            }

            // A factor above 100 also forces every sample interval back to the data interval.
            // Example: FCALA 250 with a 15-minute data interval sets all three to 15 minutes, even
            // when an extended interval was shorter.
            if (FCALA > 100.0M || FCALB > 100.0M)
            {
                Channel.Configuration.SampleInterval.Value = Channel.SubAlarm.AlarmFunction.SampleInterval.Value = Channel.Alarm.AlarmFunction.SampleInterval.Value = SelectedDataInterval;
            }

        }

        /// <summary>
        /// Sets the combine flag by layout: DualInput always combines, the combination layout
        /// follows PreferCombinePulseCounts, and every other layout does not combine. Visibility is
        /// redrawn because the combination layout's options depend on the preference.
        /// </summary>
        private void AlterCombinePulseCounts()
        {
            switch (SelectedSensorMode)
            {
                case DigitalChannelLayout.DualInput:
                    _Channel.DigitalCommand.CombinePulseCounts.Value = true;
                    break;
                case DigitalChannelLayout.CombinationNoAlarms:
                    _Channel.DigitalCommand.CombinePulseCounts.Value = PreferCombinePulseCounts;
                    break;

                default:
                    _Channel.DigitalCommand.CombinePulseCounts.Value = false;

                    break;
            }
            ChangeOptionVisibility();
        }

        /// <summary>
        /// Shows or hides option groups for each layout and turns the data interval on or off. The
        /// event-logging A and A+B layouts leave the two-factor and two-reading flags as they were.
        /// Without a modem, both alarms are hidden after the switch, whatever the layout.
        /// </summary>
        private void ChangeOptionVisibility()
        {
            switch (SelectedSensorMode)
            {
                case DigitalChannelLayout.ForceCount:
                case DigitalChannelLayout.Flow:
                    DisplayAlarmA = true;
                    DisplayAlarmB = false;
                    DisplayEventLoggingA = false;
                    DisplayEventLoggingB = false;
                    DisplayFlowLogging = true;
                    DisplayTwoCalFactors = false;
                    DisplayTwoMeterReadings = false;
                    SwitchDataInterval(true);
                    ClearExtendedEventLoggingEnabledFlag();
                    break;
                case DigitalChannelLayout.CombinationNoAlarms:
                    DisplayAlarmA = true;
                    // The separate B alarm and the second reading appear only when counts are not
                    // combined.
                    DisplayAlarmB = !PreferCombinePulseCounts;
                    DisplayEventLoggingA = false;
                    DisplayEventLoggingB = false;
                    DisplayFlowLogging = true;
                    DisplayTwoCalFactors = true;
                    DisplayTwoMeterReadings = !PreferCombinePulseCounts;
                    SwitchDataInterval(true);
                    ClearExtendedEventLoggingEnabledFlag();
                    break;
                case DigitalChannelLayout.EventLoggingAOnly:
                    DisplayAlarmA = false;
                    DisplayAlarmB = false;
                    DisplayEventLoggingA = true;
                    DisplayEventLoggingB = false;
                    DisplayFlowLogging = false;
                    SwitchDataInterval(false);
                    // Only extended logging B is switched off; A keeps its stored state.
                    _Channel.ExtendedEventConfigurationB.Enabled.Value = false;
                    break;
                case DigitalChannelLayout.EventLoggingABOnly:
                    DisplayAlarmA = false;
                    DisplayAlarmB = false;
                    DisplayEventLoggingA = true;
                    DisplayEventLoggingB = true;
                    DisplayFlowLogging = false;
                    SwitchDataInterval(false);
                    // Passing false keeps the stored flags and copies them into the extended view
                    // models instead of clearing them.
                    ClearExtendedEventLoggingEnabledFlag(false);
                    break;
                case DigitalChannelLayout.EventLoggingBOnly:
                    DisplayAlarmA = true;
                    DisplayAlarmB = false;
                    DisplayEventLoggingA = false;
                    DisplayEventLoggingB = true;
                    DisplayFlowLogging = true;
                    DisplayTwoCalFactors = false;
                    DisplayTwoMeterReadings = false;
                    SwitchDataInterval(true);
                    ClearExtendedEventLoggingEnabledFlag();
                    break;
                case DigitalChannelLayout.NotInstalled:
                default:
                    DisplayAlarmA = false;
                    DisplayAlarmB = false;
                    DisplayEventLoggingA = false;
                    DisplayEventLoggingB = false;
                    DisplayFlowLogging = false;
                    // Only extended logging A is switched off here, and the data interval is left
                    // as it is.
                    _Channel.ExtendedEventConfigurationA.Enabled.Value = false;
                    break;
            }

            if (!Logger.Config.LoggerInformation.HasModem.Value.Value)
            {
                DisplayAlarmA = false;
                DisplayAlarmB = false;
            }
        }

        /// <summary>
        /// By default both stored extended event-logging flags are cleared. With false, the flags
        /// are kept and pushed into both extended view models, so their state matches what is
        /// stored.
        /// </summary>
        private void ClearExtendedEventLoggingEnabledFlag(bool clear = true)
        {
            if (clear)
            {
                _Channel.ExtendedEventConfigurationA.Enabled.Value = false;
                _Channel.ExtendedEventConfigurationB.Enabled.Value = false;
            }
            else
            {
                EventLoggingAModel.ExtendedEventLoggingVM.IsEnabled = _Channel.ExtendedEventConfigurationA.Enabled.Value.Value;
                EventLoggingBModel.ExtendedEventLoggingVM.IsEnabled = _Channel.ExtendedEventConfigurationB.Enabled.Value.Value;
            }
        }

        /// <summary>
        /// Triggered when the user has selected a new compatibility option for this channel.
        /// </summary>
        /// <remarks>
        /// Changes option visibility, and selects appropriate directions if neccessary.
        /// </remarks>
        private void OnSensorModeChanged()
        {
            // Directions are filtered first, which may change the selected direction. Visibility,
            // event statuses and the secondary display then follow for the new layout.
            FilterPulseDirectionOptions();
            ChangeOptionVisibility();

            SetEventSensorType();

            CheckSecondaryLoggingDisplay();

            // DualInput uses one factor for both inputs, so FCALB takes FCALA through its setter
            // and B's conversions are re-derived.
            if (SelectedSensorMode == DigitalChannelLayout.DualInput)
                FCALB = FCALA;

            // Alarm descriptions are rewritten only for user changes, not while loading.
            if (!IsInitialising && !IsPopulating)
            {
                Channel.SetAlarmDescriptions(SubChannel.A);
                Channel.SetAlarmDescriptions(SubChannel.B);
            }
        }

        /// <summary>
        /// true turns the data interval back on, but only when the log interval field is
        /// Unavailable. It then picks the first available interval if none is selected, or else
        /// re-sends the current one through OnDataIntervalChanged. false marks both the log and the
        /// sample interval Unavailable.
        /// </summary>
        private void SwitchDataInterval(bool status)
        {
            if (status)
            {
                if (Channel.DigitalCommand.LogInterval.Value == TimeInterval.Unavailable)
                {
                    if (SelectedDataInterval == TimeInterval.Unavailable && AvailableTimeIntervals.Count > 0)
                        SelectedDataInterval = AvailableTimeIntervals[0];
                    else OnDataIntervalChanged(TimeInterval.Unavailable, SelectedDataInterval);
                }
            }
            else
            {
                Channel.DigitalCommand.LogInterval.Value = TimeInterval.Unavailable;
                Channel.DigitalCommand.SampleInterval.Value = TimeInterval.Unavailable;
            }
        }

        private void CheckSecondaryLoggingDisplay()
        {
            // Secondary logging is shown only when the channel has a shadow channel, the logger
            // has a modem and the layout is neither event logging A nor A+B.
            bool processedDisplayList = Channel.HasShadowChannel;
            switch (SelectedSensorMode)
            {
                case DigitalChannelLayout.EventLoggingAOnly:
                case DigitalChannelLayout.EventLoggingABOnly:
                    processedDisplayList = false;
                    break;
                default:
                    if (processedDisplayList)
                        processedDisplayList = Logger.Config.LoggerInformation.HasModem.Value.Value;
                    break;
            }
            DisplaySecondaryLogging = processedDisplayList;
        }

        private void SetEventSensorType()
        {
            // Enables event logging on A, B or both to match the layout; every other layout
            // disables both.
            bool statusA = false;
            bool statusB = false;
            switch (SelectedSensorMode)
            {
                case DigitalChannelLayout.EventLoggingAOnly:
                    statusA = true;
                    break;
                case DigitalChannelLayout.EventLoggingABOnly:
                    statusA = true;
                    statusB = true;
                    break;
                case DigitalChannelLayout.EventLoggingBOnly:
                    statusB = true;
                    break;
                default: break;
            }

            EventLoggingAModel.SetEventLoggingStatus(statusA);
            EventLoggingBModel.SetEventLoggingStatus(statusB);
        }

        /// <summary>
        /// While _SelectingMatchingProfile is set, ApplySensorProfile returns at once;
        /// _ApplyingSensorProfile is true only while ApplySensorProfile runs.
        /// </summary>
        bool _SelectingMatchingProfile = false;
        bool _ApplyingSensorProfile = false;

        /// <summary>
        /// Triggered when the SelectedSensorProfile property changed.
        /// </summary>
        /// <remarks>
        /// Sets options to match profile selected, or makes options selectable, for custom selection.
        /// </remarks>
        private void ApplySensorProfile()
        {
            // Nothing is applied during initialisation or while the matching guard is set.
            if (_SelectingMatchingProfile || IsInitialising)
                return;

            _ApplyingSensorProfile = true;

            // Data types are refreshed after the new profile is stored, so IsDataTypeValid answers
            // for that profile.
            UnitsView.RefreshDataTypes();

            if (_SelectedSensorProfile != null)
            {
                int sensorIndex = SelectedSensorProfile.SensorIndex;

                // Convert.ToByte throws outside 0 to 255, so an index out of that range falls back
                // to 0; for example, 300 becomes 0.
                if (sensorIndex < 0 || sensorIndex > 255)
                    sensorIndex = 0;

                _Channel.DigitalCommand.SensorIndex.Value = Convert.ToByte(sensorIndex);

                // The sensor type is written here only for a nonzero index that the byte field
                // holds unchanged, and only if the type differs.
                if (SelectedSensorProfile.SensorIndex != 0 &&
                    _Channel.DigitalCommand.SensorIndex.Value == SelectedSensorProfile.SensorIndex)
                    if (_Channel.DigitalCommand.SensorType.DigitalSensorType != SelectedSensorProfile.SensorType)
                        _Channel.DigitalCommand.SensorType.DigitalSensorType = (DigitalSensorType)SelectedSensorProfile.SensorType;

                bool status;

                // Each setting below follows one pattern: a value in the profile locks the control
                // and applies the value, and no value unlocks it. The doubler is applied only
                // without a modem, so with a modem it is off even for a profile that asks for it.
                IsVoltageDoublerEnabled = status = !_SelectedSensorProfile.UseVoltageDoubler.HasValue;
                if (!status)
                    VoltageDoubler = !Logger.Config.LoggerInformation.HasModem.Value.Value && _SelectedSensorProfile.UseVoltageDoubler.Value;

                // Direction is applied before layout. The layout change then filters directions,
                // keeping this one if allowed or else taking the first allowed one. DualInput
                // allows no direction, so its view is empty and the direction stays as set.
                IsPulseDirectionEnabled = status = !_SelectedSensorProfile.SensorType.HasValue;
                if (!status)
                    SelectedPulseDirection = _SelectedSensorProfile.SensorType.Value;

                IsSensorTypeEnabled = status = !_SelectedSensorProfile.Layout.HasValue;
                if (!status)
                    SelectedSensorMode = _SelectedSensorProfile.Layout.Value;

                // When the profile leaves combining open, AlterCombinePulseCounts still runs so
                // the combine field matches the layout just chosen.
                IsCombinePulseCountsEnabled = status = !_SelectedSensorProfile.CombineFlows.HasValue;
                if (!status)
                    PreferCombinePulseCounts = _SelectedSensorProfile.CombineFlows.Value;
                else AlterCombinePulseCounts();

                // The data type stays selectable for a null list or one with several entries; a
                // one-entry list forces that type.
                IsDataTypeEnabled = _SelectedSensorProfile.DataType == null ||
                                    _SelectedSensorProfile.DataType.Count() > 1;
                if(!IsDataTypeEnabled)
                    UnitsView.SelectedDataType = _SelectedSensorProfile.DataType.First();

                IsContinuousPowerEnabled = status = !_SelectedSensorProfile.PoweredContinuously.HasValue; 
                if(!status)
                    ContinuousPower = _SelectedSensorProfile.PoweredContinuously.Value;
            }

            _ApplyingSensorProfile = false;
        }

        /// <summary>
        /// Triggered when the user changes the pulse direction.
        /// </summary>
        /// <remarks>
        /// Sets pulse direction on the field.
        /// </remarks>
        private void OnPulseDirectionChanged()
        {
            // While loading, the direction comes from the field, so nothing is written back or
            // recalculated.
            if (IsInitialising || IsPopulating) return;

            _Channel.DigitalCommand.SensorType.DigitalSensorType = SelectedPulseDirection;
            AlterCombinePulseCounts();
            CalculateAllTCALs();
        }

        private void OnCalibrationUnitChanged()
        {
            // A new calibration unit flows on in this order: its logging rate goes to the command,
            // the factors are re-converted, the unit is stored for its subchannel, and then TCALs
            // and sample intervals follow.
            if (IsInitialising ||IsPopulating) return;

            // Set FCALA and FCALB scale factors
            if (null == SelectedCalibrationUnit) return;

            Channel.DigitalCommand.RateLoggingEnum.RateOfLogging = SelectedCalibrationUnit.RateOfLogging;
            ConvertFCALS();

            // Subchannel A stores into Digital1FCALUnits and B into Digital2FCALUnits; OnPopulate
            // reads the same slot back.
            switch (Channel.Index.SubChannel)
            {
                case SubChannel.A:
                    Logger.Config.AdditionalInformation.Digital1FCALUnits.Value = SelectedCalibrationUnit.DataUnit;
                    break;
                case SubChannel.B:
                    Logger.Config.AdditionalInformation.Digital2FCALUnits.Value = SelectedCalibrationUnit.DataUnit;
                    break;
            }

            CalculateAllTCALs();
            ApplyCorrectSampleIntervals();
        }

        /// <summary>
        /// Returns a list of applicable sensor orientations
        /// </summary>
        /// <remarks>
        /// Converts between DigitalChannelLayout and DigitalSensorType
        /// </remarks>
        /// <param name="mode">The DigitalChannelLayout to check against.</param>
        /// <returns>The list of applicable DigitalSensorType.</returns>
        private List<DigitalSensorType> GetSensorDirections(DigitalChannelLayout mode)
        {
            // DualInput, NotInstalled and any other unlisted layout get an empty list, which
            // leaves the filtered direction picker empty.
            List<DigitalSensorType> result = new List<DigitalSensorType>();
            switch (mode)
            {
                case DigitalChannelLayout.Flow:
                    result.Add(DigitalSensorType.ClosedContact);
                    break;
                case DigitalChannelLayout.ForceCount:
                    result.Add(DigitalSensorType.TurbineGated);
                    result.Add(DigitalSensorType.TurbineNonGated);
                    result.Add(DigitalSensorType.SoundingWheelPositive);
                    result.Add(DigitalSensorType.SoundingWheelNegative);
                    break;
                case DigitalChannelLayout.CombinationNoAlarms:
                    result.Add(DigitalSensorType.DualInput);
                    break;
                case DigitalChannelLayout.EventLoggingAOnly:
                    result.Add(DigitalSensorType.Backflow);
                    break;
                case DigitalChannelLayout.EventLoggingABOnly:
                    result.Add(DigitalSensorType.Backflow);
                    break;
                case DigitalChannelLayout.EventLoggingBOnly:
                    result.Add(DigitalSensorType.ClosedContact);
                    break;
                default:
                    break;
            }
            return result;
        }

        private void FilterPulseDirectionOptions()
        {
            // Filters the collection's shared default view, so every binding to that collection
            // sees the same subset. The current direction is replaced by the first allowed one
            // only if it is not allowed and something is; an empty view keeps it.
            var view = (CollectionView)CollectionViewSource.GetDefaultView(_AvailablePulseDirections);
            view.Filter = (p => GetSensorDirections(SelectedSensorMode).Contains((DigitalSensorType)p));
            if (!view.Contains(SelectedPulseDirection) && !view.IsEmpty)
                SelectedPulseDirection = (DigitalSensorType)view.GetItemAt(0);
        }

        private void SplitMeterReading(decimal input, out long integral, out float fraction)
        {
            // Math.Floor keeps the fraction non-negative: 1234.75 gives 1234 and 0.75, and -2.25
            // gives -3 and 0.75.
            integral = Convert.ToInt64(Math.Floor(input));
            fraction = Convert.ToSingle(input - integral);
        }

        /// <summary>
        /// Infers the layout from the stored sensor type and event flags. ClosedContact with no
        /// events gives Flow, with BOnHigh gives EventLoggingBOnly, and otherwise NotInstalled.
        /// Backflow with an A flag gives A+B if a B flag is also set, else A only; any other event
        /// gives A only; no events gives ForceCount. Unlisted types stay NotInstalled.
        /// </summary>
        private void SelectAppropriateSensorMode(DigitalSensorType sensorType, DigitalEventType eventType)
        {
            DigitalChannelLayout newType = DigitalChannelLayout.NotInstalled;
            switch (sensorType)
            {
                case DigitalSensorType.ClosedContact:
                    if (eventType == DigitalEventType.NoEvents)
                        newType = DigitalChannelLayout.Flow;
                    else if ((eventType & DigitalEventType.BOnHigh) == DigitalEventType.BOnHigh)
                        newType = DigitalChannelLayout.EventLoggingBOnly;
                    break;
                case DigitalSensorType.Backflow:
                    if (((eventType & DigitalEventType.AOnHigh)) == DigitalEventType.AOnHigh ||
                        ((eventType & DigitalEventType.AOnLow) == DigitalEventType.AOnLow))
                    {
                        if ((eventType & DigitalEventType.BOnHigh) == DigitalEventType.BOnHigh ||
                            (eventType & DigitalEventType.BOnLow) == DigitalEventType.BOnLow)
                            newType = DigitalChannelLayout.EventLoggingABOnly;
                        else
                            newType = DigitalChannelLayout.EventLoggingAOnly;

                    }
                    else if (eventType != DigitalEventType.NoEvents)
                        newType = DigitalChannelLayout.EventLoggingAOnly;
                    else newType = DigitalChannelLayout.ForceCount;
                    break;
                case DigitalSensorType.DualInput:
                    newType = DigitalChannelLayout.CombinationNoAlarms;
                    break;
                case DigitalSensorType.TurbineGated:
                case DigitalSensorType.TurbineNonGated:
                case DigitalSensorType.SoundingWheelNegative:
                case DigitalSensorType.SoundingWheelPositive:
                    newType = DigitalChannelLayout.ForceCount;
                    break;
            }
            SelectedSensorMode = newType;
        }

        /// <summary>
        /// Populates available sensor profiles.
        /// </summary>
        private void PopulateSensorProfiles()
        {
            // The custom entry goes first, then the shared profiles in their sorted order, and the
            // custom entry is selected.
            _AvailableSensorProfiles.Clear();
            _AvailableSensorProfiles.Add(_CustomProfileItem);
            _AvailableSensorProfiles.AddRange(SensorProfileBaseList);

            SelectedSensorProfile = _CustomProfileItem;
        }

        /// <summary>
        /// Writes the command factors. Each display factor goes through the calibration unit's
        /// Convert and then from base units to display units, and volume in litres always uses
        /// litres as its base. Any exception, including a missing calibration unit, resets both
        /// fields to 1.0.
        /// </summary>
        private void ConvertFCALS()
        {
            if (IsPopulating) return;

            try
            {
                decimal fcalAVal = SelectedCalibrationUnit.Convert(FCALA);
                decimal fcalBVal = SelectedCalibrationUnit.Convert(FCALB);
                var viewUnits = UnitsView.SelectedUnits;
                var baseUnits = SelectedCalibrationUnit.DataUnit;
                if (UnitsView.SelectedDataType == LoggingFunctionEnum.MeterVolume_L)
                    baseUnits = DataUnitsEnum.Litres;

                fcalAVal = DataUnitsType.ConvertUnits(fcalAVal, baseUnits, viewUnits);
                fcalBVal = DataUnitsType.ConvertUnits(fcalBVal, baseUnits, viewUnits);

                _Channel.DigitalCommand.FCALA.Value = Convert.ToSingle(fcalAVal);
                // With one factor shown, B's field takes A's converted value.
                _Channel.DigitalCommand.FCALB.Value = Convert.ToSingle(_DisplayTwoCalFactors ? fcalBVal : fcalAVal);
            }
            catch
            {
                // Reset to 1.0F
                _Channel.DigitalCommand.FCALA.Value = 1.0F;
                _Channel.DigitalCommand.FCALB.Value = 1.0F;
            }
        }

        /// <summary>
        /// Reverses ConvertFCALS: it reads both command fields, converts from display units back to
        /// base units and applies the calibration unit's Inverse. Both fields are read before FCALA
        /// is assigned, because FCALA's setter can rewrite the FCALB field. On any exception the
        /// factors stay as they were.
        /// </summary>
        private void ConvertBackFCALS()
        {
            try
            {
                var viewUnits = UnitsView.SelectedUnits;
                var baseUnits = SelectedCalibrationUnit.DataUnit;
                if (UnitsView.SelectedDataType == LoggingFunctionEnum.MeterVolume_L)
                    baseUnits = DataUnitsEnum.Litres;
                var fcalAUnitVal = DataUnitsType.ConvertUnits((double)(_Channel.DigitalCommand.FCALA.Value), viewUnits, baseUnits);
                var fcalBUnitVal = DataUnitsType.ConvertUnits((double)(_Channel.DigitalCommand.FCALB.Value), viewUnits, baseUnits);

                FCALA = SelectedCalibrationUnit.Inverse(Convert.ToDecimal(fcalAUnitVal));
                FCALB = SelectedCalibrationUnit.Inverse(Convert.ToDecimal(fcalBUnitVal));
            }
            catch 
            {
            }
        }


        private decimal CalculateTCAL(decimal fcal, DataUnitsEnum baseUnits, DataUnitsEnum volumeUnits)
        {
            // A totaliser factor is the calibration factor converted from the calibration unit's
            // base units into the totaliser's units.
            return DataUnitsType.ConvertUnits(fcal, baseUnits, volumeUnits);
        }

        private void CalculateAllTCALs()
        {
            CalculateTCALA();
            CalculateTCALB();
        }
        private void CalculateTCALA()
        {
            // Needs a selected totaliser unit; any exception sets TCALA to 1.0.
            try
            {
                if (SelectedTotaliserAUnit != null)
                    _Channel.Totaliser.TCALA.Value = Convert.ToSingle(CalculateTCAL(FCALA, SelectedCalibrationUnit.DataUnit,
                                                                                SelectedTotaliserAUnit.Unit.DataUnitsEnum));
            }
            catch
            { _Channel.Totaliser.TCALA.Value = 1.0F; }
        }

        private void CalculateTCALB()
        {
            // Same as CalculateTCALA, for B.
            try
            {
                if (SelectedTotaliserBUnit != null)
                    _Channel.Totaliser.TCALB.Value = Convert.ToSingle(CalculateTCAL(FCALB, SelectedCalibrationUnit.DataUnit,
                                                                                SelectedTotaliserBUnit.Unit.DataUnitsEnum));
            }
            catch
            { _Channel.Totaliser.TCALB.Value = 1.0F; }
        }

        /// <summary>
        /// Set when ChangeInvalidValues replaced the sensor type; OnPopulate clears it before
        /// calling that method.
        /// </summary>
        bool _HasMadeUnProgrammedChanged = false;
        private bool ChangeInvalidValues()
        {
            // Only the Unprogrammed type with no events is replaced, by ClosedContact, and the
            // result says whether that happened. Because OnPopulate runs this before reading the
            // direction, SelectAppropriateSensorMode then infers Flow.
            bool status = false;

            // Sensor type MUST be set to something other than Un-programmed to prevent FSK freeze - fixed in firmware V1.55
            if (_Channel.DigitalCommand.SensorType.DigitalSensorType == DigitalSensorType.Unprogrammed &&
                _Channel.DigitalCommand.SensorType.DigitalEvents == DigitalEventType.NoEvents)
            {
                _Channel.DigitalCommand.SensorType.DigitalSensorType = DigitalSensorType.ClosedContact;
                _HasMadeUnProgrammedChanged = status = true;
            }

            return status;
        }

        /// <summary>
        /// Re-runs the data-type filter on the context thread. If the current unit was filtered
        /// out, the first remaining one becomes current, which raises CurrentChanged and so
        /// OnCalibrationUnitChanged.
        /// </summary>
        private void RefreshCalibrationUnits()
        {
            if (m_CalibrationUnitsViewSource != null)
            {
                Context.Invoke(() =>
                {
                    m_CalibrationUnitsViewSource.View.Refresh();
                    if (m_CalibrationUnitsViewSource.View.CurrentItem == null)
                        m_CalibrationUnitsViewSource.View.MoveCurrentToFirst();
                });
            }
        }

        /// <summary>
        /// Ensures that a valid volume units option is selected.
        /// </summary>
        private void FilterTotaliserUnits(LoggingFunctionType type)
        {
            // Rebuilds the totaliser unit list for the data type, or lists all units when none is
            // given. Each old selection is kept if still listed, else the first unit is taken;
            // First throws when no unit matches.
            var oldA = SelectedTotaliserAUnit;
            var oldB = SelectedTotaliserBUnit;
            var items = new ContextCollection<TotaliserUnit>(Context);
            if (type != null)
                items.AddRange(TotaliserUnits.GetUnits()
                               .Where(p => p.DataTypes
                                            .Contains((LoggingFunctionEnum)type)));
            else items.AddRange(TotaliserUnits.GetUnits());
            AvailableTotaliserUnits = items;
            SelectedTotaliserAUnit = _AvailableTotaliserUnits.Contains(oldA) ? oldA : _AvailableTotaliserUnits.First();
            SelectedTotaliserBUnit = _AvailableTotaliserUnits.Contains(oldB) ? oldB : _AvailableTotaliserUnits.First();
        }

        private TotaliserUnit EnsureValidVolumeUnit(TotaliserUnit sample)
        {
            // Returns the unit unchanged unless it is missing from the list and its unit is not
            // compatible with meter readings; then the first listed compatible unit replaces it,
            // if one exists. Null passes through.
            if (sample != null && !_AvailableTotaliserUnits.Contains(sample))
            {
                var compat = DataUnitsType.UnitsFromDataType(LoggingFunctionEnum.MeterReading);
                if (!compat.Contains(sample.Unit))
                {
                    var best = _AvailableTotaliserUnits.FirstOrDefault(p =>
                                                                         compat.Contains(p.Unit));
                    if (best != null)
                        return best;
                }
            }

            return sample;
        }
        #endregion
        #region New Methods

        public static RecommendedDataIntervals GetIntervals(DeltaLogger logger, TimeInterval loggingInterval)
        {
            // Starts from the base recommendation and overrides the sample and min/max intervals:
            // under one minute they equal the logging interval, otherwise they become Manual. For
            // example, 30 seconds stays 30 seconds, and 15 minutes gives Manual.
            var result = ChannelViewModel.GetIntervals(logger, loggingInterval);

            var timespan = TimeIntervalClass.ToTimeSpan(loggingInterval);
            if (timespan.TotalMinutes < 1)
                result.MinMaxInterval = result.SampleInterval = loggingInterval;
            else
                result.MinMaxInterval = result.SampleInterval = TimeInterval.Manual;

            return result;
        }

        #endregion
        #region Protected overrides

        public override RecommendedDataIntervals GetIntervals(TimeInterval loggingInterval)
        {
            // Instance form used by ApplyCorrectSampleIntervals, bound to this logger.
            return GetIntervals(Logger, loggingInterval);
        }
        #endregion

        #region Overriden Methods

        protected override void OnPopulate()
        {
            // Loads the stored settings, and the order is part of the logic. Invalid values are
            // replaced before the direction is read, and the data type is set before units and
            // calibration. The calibration unit is chosen before ConvertBackFCALS, and totaliser
            // units are applied again after calibration handling.
            EventLoggingAModel.Populate();
            EventLoggingBModel.Populate();
            
            _HasMadeUnProgrammedChanged = false;
            ChangeInvalidValues();

            // Populate all the things
            IsEnabled = _Channel.Configuration.Enabled.Value.Value;

            SelectedPulseDirection = _Channel.DigitalCommand.SensorType.DigitalSensorType;
            // Volume is replaced by MeterVolume_L, the volume type this view model accepts.
            if (_Channel.Configuration.ChannelDescriptionEnum.Value != LoggingFunctionEnum.Volume) // Digital & Pulse set to volume unit - should never be the case.
                UnitsView.SelectedDataType = _Channel.Configuration.ChannelDescriptionEnum.Value;
            else UnitsView.SelectedDataType = LoggingFunctionEnum.MeterVolume_L;
            ContinuousPower = _Channel.DigitalCommand.ContinuousPower.Value.Value;

            // The stored whole count and fraction are added into one reading, so 1234 and 0.75
            // give 1234.75; the setter splits it and writes both fields again.
            TotaliserReadingA = Convert.ToDecimal(_Channel.Totaliser.CurrentValueA.Value) + Convert.ToDecimal(_Channel.Totaliser.FractionalA.Value);
            TotaliserReadingB = Convert.ToDecimal(_Channel.Totaliser.CurrentValueB.Value) + Convert.ToDecimal(_Channel.Totaliser.FractionalB.Value);

            // Stored units pass through EnsureValidVolumeUnit, so a unit outside the list for the
            // data type is swapped for a compatible one.
            if (_Channel.Totaliser.VolumeUnitsA.Value != null)
                SelectedTotaliserAUnit = EnsureValidVolumeUnit(_Channel.Totaliser.VolumeUnitsA.Value);
            if (_Channel.Totaliser.VolumeUnitsB.Value != null)
                SelectedTotaliserBUnit = EnsureValidVolumeUnit(_Channel.Totaliser.VolumeUnitsB.Value);

            // Without waste-water support, the rate is forced to continuous, volume logging is
            // turned off and there is no debounce.
            if (Logger.SupportsWasteWater)
            {
                VolumeLoggingEnabled = _Channel.DigitalCommand.RateLoggingEnum.AllowVolumeLogging;
                SelectedDebounceTime = Channel.DigitalCommand.EventLogMinimumPeriod.Value;

                // The calibration unit is matched by the command's stored data type when such a
                // unit exists.
                var calibrationUnit = AvaliableCalibrationUnits.FirstOrDefault(p => p.DataType == _Channel.DigitalCommand.ChannelDescriptionEnum.Value);
                if (calibrationUnit != null)
                    SelectedCalibrationUnit = calibrationUnit;

            }
            else
            {
                _Channel.DigitalCommand.RateLoggingEnum.RateOfLogging = RateLoggingEnum.ContinuousLogging;
                _Channel.DigitalCommand.RateLoggingEnum.AllowVolumeLogging = false;
                SelectedDebounceTime = TimeInterval.Unavailable;
            }

            // The layout is inferred from stored values, which also filters directions and redraws
            // the options.
            SelectAppropriateSensorMode(SelectedPulseDirection,
                _Channel.DigitalCommand.SensorType.DigitalEvents);

            // Read after the layout, so AlterCombinePulseCounts applies the stored preference to
            // that layout.
            PreferCombinePulseCounts = _Channel.DigitalCommand.CombinePulseCounts.Value.Value;

            // find matchin profile
            var selectedProfile = _AvailableSensorProfiles.ToList().FirstOrDefault(s => Convert.ToByte(s.SensorIndex) == _Channel.DigitalCommand.SensorIndex.Value);

            // Profiles are matched by stored sensor index; with no match, the first entry, the
            // custom one, is chosen.
            SelectedSensorProfile = selectedProfile ?? _AvailableSensorProfiles.First();

            // Populate calibration units
            Logger.Config.AdditionalInformation.Digital1FCALUnits.RejectChanges();
            // Pending edits to both stored FCAL unit fields are discarded, so the lookup below
            // reads the saved values.
            Logger.Config.AdditionalInformation.Digital2FCALUnits.RejectChanges();

            CalibrationUnit selected = null;
            // The saved unit for this subchannel is looked up only among the units that pass the
            // current filter.
            switch (Channel.Index.SubChannel)
            {
                case SubChannel.A:
                    {
                        selected = CalibrationUnits.OfType<CalibrationUnit>().FirstOrDefault(p => p.DataUnit == Logger.Config.AdditionalInformation.Digital1FCALUnits.Value);
                    }
                    break;
                case SubChannel.B:
                    {
                        selected = CalibrationUnits.OfType<CalibrationUnit>().FirstOrDefault(p => p.DataUnit == Logger.Config.AdditionalInformation.Digital2FCALUnits.Value);
                    }
                    break;
            }

            if (selected == null)
            {
                // With no match, the view moves to its first unit on the context thread and
                // bindings are told to read the selection again.
                Context.Invoke(() => CalibrationUnits.MoveCurrentToFirst());
                OnPropertyChanged("SelectedCalibrationUnit");
            }
            else
            {
                SelectedCalibrationUnit = selected;
            }
            // Runs after the unit is chosen, because the reverse conversion uses
            // SelectedCalibrationUnit.
            ConvertBackFCALS();


            // Totaliser units are applied again after calibration handling.
            if (_Channel.Totaliser.VolumeUnitsA.Value != null)
                SelectedTotaliserAUnit = EnsureValidVolumeUnit(_Channel.Totaliser.VolumeUnitsA.Value);
            if (_Channel.Totaliser.VolumeUnitsB.Value != null)
                SelectedTotaliserBUnit = EnsureValidVolumeUnit(_Channel.Totaliser.VolumeUnitsB.Value);


            if (_Channel.ShadowChannel != null)
            {
                // A shadow channel gets its own digital view model, initialised before it is
                // populated.
                SecondaryLoggingChannel = ChannelViewModelFactory.GetViewModel(Context, Logger, _Channel.ShadowChannel) as DigitalChannelViewModel;
                SecondaryLoggingChannel.Init();
                SecondaryLoggingChannel.Populate();
            }

            // Re-evaluated once the shadow channel has been handled.
            CheckSecondaryLoggingDisplay();
        }

        /// <summary>
        /// No action: changes to configuration fields trigger nothing in this view model.
        /// </summary>
        protected override void OnChannelConfigFieldChanged(FieldBase field)
        {
        }

        protected override void OnSelectedUnitChanged()
        {
            // The event models follow the display units, and the command factors are re-converted
            // because they are stored in display units.
            base.OnSelectedUnitChanged();
            if (EventLoggingAModel != null)
            {
                EventLoggingAModel.Units = UnitsView.SelectedUnits;
            }
            if (EventLoggingBModel != null)
            {
                EventLoggingBModel.Units = UnitsView.SelectedUnits;
            }
            ConvertFCALS();
        }

        protected override void OnSelectedDataTypeChanged()
        {
            // Calibration-unit selection is allowed only when the type has more than one unit. The
            // view is re-filtered, volume logging is allowed only for litre volume not logged at
            // event rate, and totaliser units are narrowed. Alarm descriptions and the logging
            // rate are written only for user changes.
            base.OnSelectedDataTypeChanged();

            var compat = CalibrationUnit.AvaliableUnits.Where(p => p.DataType == UnitsView.SelectedDataType);
            AllowCalibrationUnitSelection = compat.Count() > 1;

            RefreshCalibrationUnits();
            VolumeLoggingAllowed = (UnitsView.SelectedDataType == LoggingFunctionEnum.MeterVolume_L &&
                                    SelectedCalibrationUnit.RateOfLogging != RateLoggingEnum.EventLogging);
            FilterTotaliserUnits(UnitsView.SelectedDataType);

            if (!IsInitialising && !IsPopulating)
            {
                Channel.SetAlarmDescriptions(SubChannel.A);
                Channel.SetAlarmDescriptions(SubChannel.B);
                _Channel.DigitalCommand.RateLoggingEnum.RateOfLogging = SelectedCalibrationUnit.RateOfLogging;
            }
        }

        protected override void OnDataIntervalChanged(TimeInterval oldInterval, TimeInterval newInterval)
        {
            // Base handling runs first; then the sample intervals follow the new data interval.
            base.OnDataIntervalChanged(oldInterval, newInterval);
            ApplyCorrectSampleIntervals();
        }

        protected override bool IsDataTypeValid(LoggingFunctionEnum dataType)
        {
            // A profile with a data-type list limits the types to that list; otherwise the four
            // meter types are accepted.
            if (_SelectedSensorProfile != null && _SelectedSensorProfile.DataType != null)
                return _SelectedSensorProfile.DataType.Contains(dataType);

            switch (dataType)
            {
                case LoggingFunctionEnum.MeterVolume_L:
                case LoggingFunctionEnum.MeterReading:
                case LoggingFunctionEnum.MeterKilowattHours_kW:
                case LoggingFunctionEnum.MeterReading_kW:    // Backwards compatibility with V1.07.xx firmware
                    return true;
                default:
                    return false;
            }                
        }

        protected override bool IsUnitValid(DataUnitsEnum unit)
        {
            // Every unit is accepted except NotSet.
            return unit != DataUnitsEnum.NotSet;
        }

        public override bool IsValid()
        {
            // Event-logging errors count only for sections on display, so a hidden section cannot
            // make the channel invalid.
            if (DisplayEventLoggingA && EventLoggingAModel.Errors.Count > 0)
                return false;

            if (DisplayEventLoggingB && EventLoggingBModel.Errors.Count > 0)
                return false;

            return base.IsValid();
        }

        public override IEnumerable<ValidationErrorViewModel> GetValidationErrors()
        {
            // Same rule as IsValid: event-logging errors are added after the base errors, and only
            // for sections on display.
            List<ValidationErrorViewModel> result = new List<ValidationErrorViewModel>(base.GetValidationErrors());

            if (DisplayEventLoggingA)
                result.AddRange(TrayModuleViewModelBase.GetValidationErrors(EventLoggingAModel));

            if (DisplayEventLoggingB)
                result.AddRange(TrayModuleViewModelBase.GetValidationErrors(EventLoggingBModel));

            return result;
        }
        #endregion
        #endregion

        private void ExtendedEventLoggingVM_EnabledChanged(object sender, EventArgs e)
        {
            // Turning extended event logging on or off can change which interval is shortest, so
            // the sample intervals are recomputed.
            ApplyCorrectSampleIntervals();
        }

        private void ExtendedEventLoggingVM_LoggingIntervalChanged(object sender, EventArgs e)
        {
            // A new extended interval may now be shorter than the data interval, so the sample
            // intervals are recomputed.
            ApplyCorrectSampleIntervals();
        }
    }
}
