/*
 * Edits the flow channel of a Doppler sensor. Scalar settings are mirrored into a
 * DopplerFlowCommand, and a table of FlowDepth rows becomes the text entries, depth range and
 * entry count of the channel's PipeFileCommand. OnPopulate reads the command and the file back
 * into the view, holding IsPopulating true so the millimetre setters do not write converted values
 * back. After that, editing a complete row or removing one rebuilds the file through
 * PopulateLoggerConfig. The file stores each complete row as its depth and the cumulative area,
 * and OnPopulate reverses the running sum to recover each row's per-depth value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.Logger.DeltaSeries.Fields;
using DalleRex.CommonData;
using Valmebex.MVVM;


namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class DopplerSensorFlowViewModel : DopplerSensorBaseViewModel
    {

        /// <summary>
        /// Turning the pipe-diameter view on turns the table view off and sets PipeAreaSource to 1.
        /// Turning it off sets ShowAreaDepthTable to true, whose setter writes 0. The link is
        /// one-way: setting ShowAreaDepthTable never changes this property.
        /// </summary>
        public bool ShowPipeDiameter
        {
            get { return m_ShowPipeDiameter; }
            set
            {
                m_ShowPipeDiameter = value;
                ShowAreaDepthTable = !value;
                if (value)
                {
                    m_FlowCommand.PipeAreaSource.Value = 1;
                }
                
                OnPropertyChanged(() => ShowPipeDiameter);
            }
        }

        public ObservableCollection<FlowDepth> WidthDepthList
        {
            get { return m_WidthDepthList; }
            set
            {
                m_WidthDepthList = value;
                OnPropertyChanged("WidthDepthList");
            }
        }

        public bool ShowAreaDepthTable
        {
            get { return m_ShowAreaDepthTable; }
            set
            {
                m_ShowAreaDepthTable = value;

                if (value)
                {
                    m_FlowCommand.PipeAreaSource.Value = 0;
                }

                OnPropertyChanged(() => ShowAreaDepthTable);
            }
        }

        /// <summary>
        /// Shown in millimetres but stored in the command in metres, so 200 mm is written as 0.2.
        /// While OnPopulate runs, the command is left untouched, so a value that was just loaded is
        /// not converted and written back.
        /// </summary>
        public float PipeDiameter
        {
            get { return m_PipeDiameter; }
            set
            {
                m_PipeDiameter = value;
                if (!IsPopulating)
                {
                    decimal tmpValue = DataUnitsType.ConvertUnits((decimal)m_PipeDiameter, DataUnitsEnum.Millimeters_mm, DataUnitsEnum.Meters_m);
                    m_FlowCommand.PipeDiameter.Value = (float)tmpValue;
                }

                OnPropertyChanged(() => PipeDiameter);
            }
        }

        /// <summary>
        /// Follows the same millimetre-to-metre rule as PipeDiameter, applied to the command's
        /// SensorOffset.
        /// </summary>
        public float SensorOffset
        {
            get { return m_SensorOffset; }
            set
            {
                m_SensorOffset = value;
                if (!IsPopulating)
                {
                    decimal tmpValue = DataUnitsType.ConvertUnits((decimal)m_SensorOffset, DataUnitsEnum.Millimeters_mm, DataUnitsEnum.Meters_m);
                    m_FlowCommand.SensorOffset.Value = (float)tmpValue;
                }

                OnPropertyChanged(() => SensorOffset);
            }
        }

        public FlowDepth SelectedAreaItem
        {
            get { return m_selectedAreaItem; }
            set
            {
                m_selectedAreaItem = value;
                OnPropertyChanged("SelectedAreaItem");
            }
        }

        public string ColumnHeader 
        {
            get { return m_columnHeader; }
            set
            {
                m_columnHeader = value;
                OnPropertyChanged("ColumnHeader");
            }
        }

        public ICommand DeleteItem { get; set; }


        /// <summary>
        /// The filter handler is attached and Flow is preset before the refresh calls run. The
        /// table is assigned to the backing field, so no change notification is raised during
        /// construction.
        /// </summary>
        public DopplerSensorFlowViewModel(DopplerFlowCommand FlowCommand, RS485Channel channel) 
        {
            m_channel = channel;
            DeleteItem = new DeleteAreaItemCommand(this);
            m_FlowCommand = FlowCommand;
            UnitsView = new UnitsViewModel();
            UnitsView.FilterDataTypes += UnitsView_FilterDataTypes;
            UnitsView.SelectedDataType = LoggingFunctionEnum.Flow;
            UnitsView.RefreshDataTypes();
            UnitsView.RefreshUnits();

            m_WidthDepthList = new ObservableCollection<FlowDepth>();
            m_WidthDepthList.CollectionChanged += m_WidthDepthList_CollectionChanged;
        }

        /// <summary>
        /// Keeps row subscriptions in step with the table: added rows get item_PropertyChanged and
        /// removed rows lose it. Removing a row that had both Depth and Flow rebuilds the file,
        /// because that row had a line in it. Adding a row does not rebuild until one of its
        /// properties changes.
        /// </summary>
        void m_WidthDepthList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {

                foreach (FlowDepth oldItem in e.OldItems)
                {
                    oldItem.PropertyChanged -= item_PropertyChanged;
                    if (oldItem.Depth != null && oldItem.Flow != null)
                    {
                        PopulateLoggerConfig();
                    }
                }
            }

            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
               foreach (FlowDepth item in e.NewItems)
               {
                   item.PropertyChanged += item_PropertyChanged;
               }
            }

        }

        /// <summary>
        /// Any property change on a row with both Depth and Flow rebuilds the whole file. Changes
        /// on an incomplete row are ignored, since such a row contributes no line.
        /// </summary>
        void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FlowDepth widthDepth = (FlowDepth)sender;
            if (widthDepth.Flow != null)
            {
                if (widthDepth.Depth != null)
                {
                    PopulateLoggerConfig();
                }
            }
        }
        
        /// <summary>
        /// Copies the base class's logging flag into the command.
        /// </summary>
        public override void OnChangeLoggingEnabled()
        {
            m_FlowCommand.LoggingEnable.Value = m_IsLoggingEnable;
        }
        /// <summary>
        /// Rebuilds the channel's pipe file from the table. Width holds each row's section height,
        /// which is its depth minus the sum of earlier heights. Area holds that height times the
        /// row's Flow. Each complete row is written as depth and cumulative area. For rows (1, 2)
        /// and (3, 4), Width is [1, 2], Area is [2, 8], and the lines are "1,2" and "3,10". The
        /// method also refreshes each row's index and neighbour depths.
        /// </summary>
        public  void PopulateLoggerConfig()
        {
            string tmpStr = "";
            int Size = WidthDepthList.Count;
            // An empty table clears the file: both depths are zero, there are no entries and the
            // text is empty.
            if (Size == 0)
            {
                m_channel.PipeFileCommand.MinimumDepth = 0;
                m_channel.PipeFileCommand.MaximumDepth = 0;
                m_channel.PipeFileCommand.NumberEntries = 0;
                m_channel.PipeFileCommand.Entries = tmpStr;
                return;
            }
            // SectorList has one row per table row. Rows for incomplete entries stay zero and are
            // never written.
            double[,] SectorList = new double[Size, 2];
            int i = 0;
            List<double> Width = new List<double>();
            List<double> Area = new List<double>();
            // An incomplete row has no width or area, and no line in the file.
            bool firstComplete = WidthDepthList[0].Depth != null && WidthDepthList[0].Flow != null;
            // Row 0's section starts at depth zero, so its width is its full depth and its area is
            // that depth times Flow.
            Width.Insert(0, firstComplete ? WidthDepthList[0].Depth.Value : 0);
            Area.Insert(0, firstComplete ? WidthDepthList[0].Depth.Value * WidthDepthList[0].Flow.Value : 0);
            int q = 0;

            if (firstComplete)
            {
                SectorList[i, 0] = m_WidthDepthList[i].Depth.Value;
                SectorList[i, 1] = m_WidthDepthList[i].Depth.Value * m_WidthDepthList[i].Flow.Value;
                tmpStr += SectorList[i, 0].ToString(CultureInfo.InvariantCulture) + "," + SectorList[i, 1].ToString(CultureInfo.InvariantCulture) + "\r\n";
            }
            if (m_WidthDepthList.Count > 1)
            {
                // Row 0's NextDepth is set here because the neighbour loop below starts at row 1.
                WidthDepthList[i].NextDepth = WidthDepthList[i + 1].Depth;
                for (q = 1; q < m_WidthDepthList.Count; q++)
                {
                    // The sum of the earlier widths equals the depth of the last complete row
                    // before q, or 0 if there is none. An incomplete row adds 0, so it does not
                    // shift later sections.
                    double coveredDepth = Width.Sum();

                    bool complete = m_WidthDepthList[q].Depth != null && m_WidthDepthList[q].Flow != null;
                    double sectionWidth = complete ? m_WidthDepthList[q].Depth.Value - coveredDepth : 0;
                    Width.Add(sectionWidth);
                    // GetValueOrDefault keeps an incomplete row's area at 0 without reading a null
                    // Flow.
                    double sectionArea = sectionWidth * m_WidthDepthList[q].Flow.GetValueOrDefault();
                    Area.Add(sectionArea);
                }

                for (i = 1; i < m_WidthDepthList.Count; i++)
                {
                    FlowDepth element = m_WidthDepthList[i];
                    if ((element.Depth != null) && (element.Flow != null))
                    {
                        SectorList[i, 0] = element.Depth.Value;
                        double tmpSum = 0;
                        // Sums the areas up to and including row i, which gives the area below
                        // this row's depth.
                        for (int j = 0; j < (i+1); j++)
                        {
                            tmpSum+=Area[j];
                        }
                        SectorList[i, 1] = tmpSum;
                        tmpStr += SectorList[i, 0].ToString(CultureInfo.InvariantCulture) + "," + SectorList[i, 1].ToString(CultureInfo.InvariantCulture) + "\r\n";
                    }
                    
                   
                    if (element != null)
                    {
                        // Index, PreviousDepth and NextDepth are refreshed on every rebuild. The
                        // last row keeps whatever NextDepth it already had.
                        element.index = i;
                        
                        element.PreviousDepth = m_WidthDepthList[i - 1].Depth;
                        if (i < m_WidthDepthList.Count-1)
                        {
                            element.NextDepth = m_WidthDepthList[i + 1].Depth;
                        }
                    }

                }
   
            }
            // Min and Max skip null depths among the rows that have a Flow. They return null when
            // no such depth remains, and GetValueOrDefault turns that null into 0.
            m_channel.PipeFileCommand.MinimumDepth = (float)(m_WidthDepthList.Where(p => p.Flow != null).Min(p => p.Depth)).GetValueOrDefault();
            m_channel.PipeFileCommand.MaximumDepth = (float)(m_WidthDepthList.Where(p => p.Flow != null).Max(p => p.Depth)).GetValueOrDefault();
            // Counts the same complete rows that were written as lines.
            m_channel.PipeFileCommand.NumberEntries = m_WidthDepthList.Count(p => p.Depth != null && p.Flow != null);
            m_channel.PipeFileCommand.Entries = tmpStr;
        }
        /// <summary>
        /// Loads the view from the command and the pipe file. Units are forced to litres and CAL to
        /// 1000. The channel description is kept only if the filtered data types contain it and it
        /// is not UserDefined; otherwise the units view's selection is written into the command.
        /// IsPopulating is cleared at the end, and without that later diameter and offset edits
        /// would never reach the command.
        /// </summary>
        public override void OnPopulate()
        {
            IsPopulating = true;

            m_FlowCommand.SMSMessageType.Value = MessageTypeCode.FlowCode;
            IsLoggingEnable = m_FlowCommand.LoggingEnable.Value.Value;
            MessagingEnable = m_FlowCommand.MessagingEnabled.Value.Value;
            
            m_UnitsView.SelectedUnits=DataUnitsEnum.Liters_l;
            m_FlowCommand.UnitsEnum.Value=DataUnitsEnum.Liters_l;
            m_FlowCommand.CAL.Value = 1000;
            if (m_UnitsView.DataTypes.Contains(m_FlowCommand.ChannelDescriptionEnum.Value) &&
                m_FlowCommand.ChannelDescriptionEnum.Value != LoggingFunctionEnum.UserDefined)
            {

                m_UnitsView.SelectedDataType =
                    m_FlowCommand.ChannelDescriptionEnum.Value;
            }
            else
            {
                m_FlowCommand.ChannelDescriptionEnum.Value = m_UnitsView.SelectedDataType;
            }


            // PipeAreaSource 0 selects the area-depth table and any other value selects the pipe
            // diameter. Both setters also write PipeAreaSource back.
            if (m_FlowCommand.PipeAreaSource.Value == 0)
            {
                ShowAreaDepthTable = true;
                ShowPipeDiameter = false;
            }
            else
            {
                ShowPipeDiameter = true;
                ShowAreaDepthTable = false;
            }

            // A zero diameter is shown as 200 mm. Because IsPopulating is set, that default is not
            // written to the command here.
            if (m_FlowCommand.PipeDiameter.Value == 0)
            {
                PipeDiameter = 200;
            }
            else
            {
                decimal tmp = DataUnitsType.ConvertUnits((decimal)m_FlowCommand.PipeDiameter.Value, DataUnitsEnum.Meters_m, DataUnitsEnum.Millimeters_mm);
                PipeDiameter = (float)tmp;
            }

            decimal tmpOffset = DataUnitsType.ConvertUnits((decimal)m_FlowCommand.SensorOffset.Value, DataUnitsEnum.Meters_m, DataUnitsEnum.Millimeters_mm);
            SensorOffset = (float)tmpOffset;

            string FileContents = m_channel.PipeFileCommand.Entries;
            
            if (FileContents != null)
            {
                List<double> areas = new List<double>();
                // Each non-empty line holds a depth and a cumulative area, as PopulateLoggerConfig
                // writes them. CR and LF both act as separators.
                string[] lines = FileContents.Split(new char[] { '\r','\n'}, StringSplitOptions.RemoveEmptyEntries);
                int i = 0;
                foreach (string line in lines)
                {
                    string[] parts = line.Split(new char[]{','});
                    try
                    {
                        double Area;
                        double Width;
                        // A failed parse leaves the value at 0. A line without a comma throws on
                        // parts[1] and is dropped by the catch.
                        double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out Width);
                        double.TryParse(parts[1],NumberStyles.Float,CultureInfo.InvariantCulture, out Area);
                        areas.Add(Area);

                        double previousWidth = 0;
                        double previousArea = 0;
                        // Once the table has a row, the newest row's depth and the previous line's
                        // cumulative area (areas[i], one behind the newest entry) are subtracted,
                        // which reverses the running sum. For lines "1,2" and "3,10", the rows
                        // become (1, 2) and (3, (10-2)/(3-1) = 4).
                        if (WidthDepthList.Count > 0)
                        {
                            previousWidth = WidthDepthList.Last().Depth.Value;
                            previousArea = areas[i];
                            i++;
                        }
                        double estimatedFlow = 0;
                        // Two equal consecutive depths would divide by zero, so such a row gets a
                        // value of 0.
                        if ((Width - previousWidth)!=0)
                        {
                            estimatedFlow = (Area - previousArea) / (Width - previousWidth);
                        }
                        
                        FlowDepth tmpFlowDepth = new FlowDepth(Width, estimatedFlow);
                        // Adding the row subscribes it through CollectionChanged but does not
                        // rebuild the file.
                        WidthDepthList.Add(tmpFlowDepth);
                    }
                    catch { }
                }
            }

            IsPopulating = false;
        }

        /// <summary>
        /// Copies the base class's messaging flag into the command.
        /// </summary>
        public override void OnChangeMessageEnabled()
        {
            m_FlowCommand.MessagingEnabled.Value = m_MessagingEnable;
        }

        protected override bool IsDataTypeValid(LoggingFunctionEnum dataType)
        {
            if (dataType == LoggingFunctionEnum.Flow)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only narrows the filter. An item that is already rejected stays rejected, and an
        /// accepted item stays only if it is Flow.
        /// </summary>
        void UnitsView_FilterDataTypes(object sender, FilterEventArgs<LoggingFunctionEnum> e)
        {
            if (e.Accepted)
            {
                e.Accepted = IsDataTypeValid(e.Item);
            }
        }

        private bool m_ShowPipeDiameter = true;
        private ObservableCollection<FlowDepth> m_WidthDepthList;
        private bool m_ShowAreaDepthTable;
        private float m_PipeDiameter;
        private float m_SensorOffset;
        private string m_columnHeader = "Depth";
        private bool IsPopulating = false;
        private DopplerFlowCommand m_FlowCommand;
        private FlowDepth m_selectedAreaItem;
        RS485Channel m_channel;
    }

    /// <summary>
    /// Deletes the selected table row. The collection's Remove handler then rebuilds the file if
    /// that row was complete.
    /// </summary>
    public class DeleteAreaItemCommand : ICommand
    {
        private readonly DopplerSensorFlowViewModel m_ViewModel;

        public DeleteAreaItemCommand(DopplerSensorFlowViewModel viewModel)
        {
            m_ViewModel = viewModel;
        }

        public bool CanExecute(object parameter)
        {
            if (m_ViewModel.SelectedAreaItem != null)
                return true;
            return false;
        }

        /// <summary>
        /// Tied to CommandManager.RequerySuggested, so CanExecute is re-evaluated whenever WPF's
        /// command manager requeries, not from this class.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            FlowDepth item = m_ViewModel.SelectedAreaItem;
            if (item != null)
            {
                m_ViewModel.WidthDepthList.Remove(item);
            }
        }
    }

    
}
