/*
 * Keeps an editable table of depth/flow rows and mirrors it into the analogue channel's ADD file
 * command as newline-separated "depth,flow" text, along with the minimum depth, maximum depth and
 * row count. Rows in the observable collection get their PropertyChanged hooked, so an edit that
 * leaves a row complete, or the removal of a complete row, rebuilds that configuration through
 * PopulateLoggerConfig. The same rebuild also stores each row's position and its neighbours'
 * depths, which FlowDepth's validation uses. OnPopulate works the other way, parsing the channel's
 * stored text into rows and picking the units. DeleteFlowMeasurementItemCommand removes the
 * selected row, which feeds back through the same collection handler.
 */
using System;
using System.Collections.Generic;

using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

using System.Windows.Input;
using Valmebex.Logger.DeltaSeries.Enumerations;
using Valmebex.MVVM;
using DalleRex.CommonData;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class DepthToFlowConversionViewModel : ViewModelBase
    {
        private ObservableCollection<FlowDepth> m_FlowTableList;
        public ObservableCollection<FlowDepth> FlowTableList
        {
            get { return m_FlowTableList; }
            set
            {
                m_FlowTableList = value;
                OnPropertyChanged("FlowTableList");
            }
        }

        private IEnumerable<DataUnitsEnum> m_Units;
        public IEnumerable<DataUnitsEnum> FlowUnits
        {
            get { return m_Units; }
            set
            {
                m_Units = value;
                OnPropertyChanged("FlowUnits");
            }
        }
        private FlowDepth m_selectedFlowItem;
        public FlowDepth SelectedFlowItem
        {
            get { return m_selectedFlowItem; }
            set
            {
                m_selectedFlowItem = value;
                OnPropertyChanged("SelectedFlowItem");
            }
        }

        private string m_columnHeader = "Depth";

        public string ColumnHeader
        {
            get { return m_columnHeader; }
            set
            {
                m_columnHeader = value;
                OnPropertyChanged("ColumnHeader");
            }
        }
           /// <summary>
           /// The initial value does not pass through the setter, so the channel's units are only
           /// written once SelectedUnits is assigned, as OnPopulate does.
           /// </summary>
           private DataUnitsEnum m_selectedUnits = DataUnitsEnum.CENTIMETRE;

        public DataUnitsEnum SelectedUnits
        {
            get { return m_selectedUnits; }
            set
            {
                m_selectedUnits = value;
                // Every assignment writes straight to the channel's ADD command, so
                // m_analogChannel must already be set; the constructor sets it, so any later
                // assignment is fine.
                m_analogChannel.ADDCommand.UnitsEnum.Value = m_selectedUnits;
                OnPropertyChanged("SelectedUnits");
            }
        }
        public ICommand DeleteItem { get; set; }

        private RelayCommand m_SaveFlowDataCommand;
        public RelayCommand SaveFlowDataCommand
        {
            get { return m_SaveFlowDataCommand; }
            set
            {   m_SaveFlowDataCommand = value;
                OnPropertyChanged("SaveFlowDataCommand");
            }
        }

        private RelayCommand m_ReadFlowDataCommand;
        public RelayCommand ReadFlowDataCommand
        {
            get { return m_ReadFlowDataCommand; }
            set
            {
                m_ReadFlowDataCommand = value;
                OnPropertyChanged("ReadFlowDataCommand");
            }
        }
        DeltaLogger m_Logger;
        /// <summary>
        /// Logger control
        /// </summary>
        public DeltaLogger Logger
        {
            get
            {
                return m_Logger;
            }
            set
            {
                m_Logger = value;
                OnPropertyChanged(() => Logger);
            }
        }

        AnalogueChannel m_analogChannel;

        public DepthToFlowConversionViewModel(DeltaLogger logger, AnalogueChannel channel)
        {
            DeleteItem = new DeleteFlowMeasurementItemCommand(this);
            LoggingFunctionType typeFunc = new LoggingFunctionType(LoggingFunctionEnum.VelocityandDepth);

            // The query is deferred LINQ: the convertible units for velocity-and-depth are
            // filtered, sorted by description and projected to enum values each time the list is
            // enumerated.
            m_Units = DataUnitsType.GetConvertableUnits(LoggingFunctionEnum.VelocityandDepth,
       typeFunc.GetDefaultUnits()).OrderBy(unit => unit.Description).Select(unit => unit.DataUnitsEnum);
            m_FlowTableList = new ObservableCollection<FlowDepth>();
            // New rows are hooked here rather than in FlowTableList's setter, so replacing the
            // whole collection through the setter leaves the new collection unhooked.
            m_FlowTableList.CollectionChanged += m_FlowTableList_CollectionChanged;  // listen out for item being removed so we can unhook the PropertyChanged event

            m_Logger = logger;
            m_analogChannel = channel;


        }

        /// <summary>
        /// Only Add and Remove are handled; Replace, Move and Reset actions pass through without
        /// hooking, unhooking or a rebuild.
        /// </summary>
        void m_FlowTableList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (FlowDepth item in e.OldItems)
                {
                    //unhook properties changed event on item
                    item.PropertyChanged -= item_PropertyChanged;
                    // A row missing either value never contributed an entry, so the rebuild only
                    // runs when the removed row was complete.
                    if (item.Depth != null && item.Flow != null)
                        PopulateLoggerConfig();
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
        /// Only Depth and Flow raise PropertyChanged on a row, so the neighbour-depth updates made
        /// during a rebuild do not re-enter this handler.
        /// </summary>
        void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
            FlowDepth item = sender as FlowDepth;
            //don't do until both depth and flow defined
            if (item.Flow != null && item.Depth != null)
                PopulateLoggerConfig();
        }
        /// <summary>
        /// Stores, for each row from the second onward that has a depth, its position and the depth
        /// of the row before it.
        /// </summary>
        private void SetPreviousValues()
        {
            for (int i = 1; i < m_FlowTableList.Count; i++)
            {
                if (m_FlowTableList[i].Depth != null)

                {
                    m_FlowTableList[i].index = i;
                    m_FlowTableList[i].PreviousDepth = m_FlowTableList[i - 1].Depth;
             
                }
            }
            
        }
        /// <summary>
        /// Rebuilds the channel's ADD file settings from the table. For rows (10,2), (20,5),
        /// (30,null) the entries become "10,2\r\n20,5\r\n", the count 2, the minimum depth 10 and
        /// the maximum depth 20; the incomplete third row is left out of all of them.
        /// </summary>
        public void PopulateLoggerConfig()
        {
            string entries = "";
           
            int numberOfRows = FlowTableList.Count;
            // With no rows, the channel is cleared to zero depths, zero entries and empty text.
            if (numberOfRows == 0)
            {
                m_analogChannel.ADDFileCommand.MinimumDepth = 0;
                m_analogChannel.ADDFileCommand.MaximumDepth = 0;
                m_analogChannel.ADDFileCommand.NumberEntries = 0;
                m_analogChannel.ADDFileCommand.Entries = entries;
                return;
            }
            // Rows missing a value leave their slots at zero; the array only supplies the numbers
            // that are formatted into the text.
            double[,] values = new double [numberOfRows, 2]; // initialise the correct size dynamic array
            int index = 0;
            if (m_FlowTableList[index].Depth != null && m_FlowTableList[index].Flow != null)
            {
                values[index, 0] = (double)m_FlowTableList[index].Depth;
                values[index, 1] = (double)m_FlowTableList[index].Flow;
                // Invariant culture keeps the decimal point a '.', so the ',' separator stays
                // unambiguous whatever the user's locale.
                entries += values[index, 0].ToString(CultureInfo.InvariantCulture) + "," + values[index, 1].ToString(CultureInfo.InvariantCulture) + "\r\n";
            }
            if (m_FlowTableList.Count > 1)
            {
                // The loop below starts at row 1, so the first row's next depth is set here; the
                // first row's own index and previous depth are not set by this method.
                this.FlowTableList[index].NextDepth = this.FlowTableList[index + 1].Depth;
                for (index = 1; index < m_FlowTableList.Count; index++)
                {
                   
                    FlowDepth item = m_FlowTableList[index];
                    if (item.Depth != null && item.Flow != null)
                    {
                       
                        values[index, 0] = (double)item.Depth;
                        values[index, 1] = (double)item.Flow;
                       
                        entries += values[index, 0].ToString(CultureInfo.InvariantCulture) + "," + values[index, 1].ToString(CultureInfo.InvariantCulture) + "\r\n";
                    }
                    if (item != null)
                    {
                        item.index = index;
                        item.PreviousDepth = m_FlowTableList[index - 1].Depth;
                        // The last row has no successor, so its NextDepth is left as it was.
                        if (index < m_FlowTableList.Count - 1)
                            item.NextDepth = m_FlowTableList[index + 1].Depth;
                    }
                }
            }
            // Min and Max over nullable depths skip nulls and return null when no row has a flow,
            // in which case GetValueOrDefault gives 0.
            m_analogChannel.ADDFileCommand.MinimumDepth = (float)FlowTableList.Where(p => p.Flow != null).Min(p => p.Depth).GetValueOrDefault();
            m_analogChannel.ADDFileCommand.MaximumDepth = (float)FlowTableList.Where(p => p.Flow != null).Max(p => p.Depth).GetValueOrDefault();
            m_analogChannel.ADDFileCommand.NumberEntries = m_FlowTableList.Count(p => p.Depth != null && p.Flow != null);
            m_analogChannel.ADDFileCommand.Entries = entries;
            
        }

        //populate from channel 
        public void OnPopulate()
        {
            // load existing flows
            string entries = m_analogChannel.ADDFileCommand.Entries;
            // A null entry string leaves the table as it is; only the units and channel
            // descriptors below are then set.
            if (entries != null)
            {
                foreach (var item in
           entries.Split(new char[] { '\r', '\n' },
                             StringSplitOptions.RemoveEmptyEntries))
                {
                    // Each line is expected as "depth,flow"; a line with no comma throws on
                    // depthAndFlow[1], and the catch below skips it.
                    string[] depthAndFlow = item.Split(new char[] { ',' });
                    try
                    {
                        {
                            double depth;
                            // A failed parse is not checked and leaves the value at 0, so "abc,3"
                            // becomes depth 0 and flow 3, which the depth validation then flags.
                            Double.TryParse(depthAndFlow[0], System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out depth);
                            double flow;
                            Double.TryParse(depthAndFlow[1], System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out flow);
                            // Adding the row hooks its PropertyChanged through the collection
                            // handler, but no rebuild runs, so neighbour depths and indexes stay
                            // unset until the first edit or removal.
                            FlowTableList.Add(new FlowDepth(depth, flow));
                        }
                    }
                    catch 
                    {
                    }

                }
            }

            // load existing units - check units legal
            if (m_analogChannel.ADDCommand.UnitsEnum.Value == DataUnitsEnum.None)
            {
                // Assigning through the property also writes the default back to the channel.
                SelectedUnits = DataUnitsEnum.CENTIMETRE; // default
            }
            else
            {
                SelectedUnits = m_analogChannel.ADDCommand.UnitsEnum.Value;
            }

            // Whatever was loaded, the channel is marked as a velocity-and-depth channel with a
            // depth-to-flow derived type.
            m_analogChannel.ADDCommand.ChannnelDescription.Value = LoggingFunctionEnum.VelocityandDepth;
            m_analogChannel.ADDCommand.DerivedDataType.Value = DepthToFlow.VelocityandDepth;
        }
    }


    /// <summary>
    /// Removes the view model's selected row from the table when executed.
    /// </summary>
    public class DeleteFlowMeasurementItemCommand : ICommand
    {
        private readonly DepthToFlowConversionViewModel m_ViewModel;

        public DeleteFlowMeasurementItemCommand(DepthToFlowConversionViewModel viewModel)
        {
            m_ViewModel = viewModel;
        }

        public bool CanExecute(object parameter)
        {
              return m_ViewModel.SelectedFlowItem  != null;
        }

        public event EventHandler CanExecuteChanged
        {
            // Enablement is recomputed whenever WPF's CommandManager requeries, not when
            // SelectedFlowItem changes.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            FlowDepth item = m_ViewModel.SelectedFlowItem;

            // Removing the row raises the collection's Remove action, which unhooks it and
            // rebuilds the channel settings if it was complete.
            if (item != null)
                m_ViewModel.FlowTableList.Remove(item);
        }

    }


    /// <summary>
    /// One depth/flow row of the table, with validation that keeps depths positive, ascending and
    /// within the entry limit.
    /// </summary>
    public class FlowDepth : ViewModelBase, IDataErrorInfo
    {
        private double? m_previousDepth;
        private double? m_nextDepth;
        /// <summary>
        /// PopulateLoggerConfig assigns this only to rows from the second onward, so the first row
        /// keeps -1.
        /// </summary>
        public int index = -1; // default until set by adding to list
        /// <summary>
        /// These setters raise no PropertyChanged, so a rebuild can set them without triggering
        /// another rebuild.
        /// </summary>
        public double? PreviousDepth { get { return m_previousDepth; } set { m_previousDepth = value; } }
        public double? NextDepth { get { return m_nextDepth; } set { m_nextDepth = value; } }
         
        private double? m_Depth;
        public double? Depth { get { return m_Depth; } set { m_Depth = value; OnPropertyChanged("Depth"); } }

        private double? m_flow;
        public double? Flow { get { return m_flow; } set { m_flow = value; OnPropertyChanged("Flow"); } }

        /// <summary>
        /// Both values start null for a blank row, so it fails validation with "Enter a depth" and
        /// "Enter a flow" until both are typed in.
        /// </summary>
        public FlowDepth()
        {
            m_flow = null;
            m_Depth = null;

        }
        /// <summary>
        /// Fields are set directly, so constructing a row raises no change notification.
        /// </summary>
        public FlowDepth(double? depth, double? flow)
        {
            m_flow = flow;
            m_Depth = depth;
        }

        #region IDataErrorInfo Members

        public string Error
        {
            // The empty string means there is no row-level error; errors are only reported per
            // property through the indexer.
            get { return ""; }
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins. With a previous depth of 10 and
        /// a next depth of 30, a depth of 10 gives "must be greater than previous", 30 gives "must
        /// be less than next", and 20 passes.
        /// </summary>
        public string this[string name]
        {
            get
            {
                string result = null;

                if (name == "Depth")
                {
                     if (Depth == null)
                        return "Enter a depth";
                     if (Depth <= 0.0)
                         return "Depth must be greater than zero";
                     if (PreviousDepth != null)
                     {
                         // The limit is only checked for rows that have a previous depth, which
                         // the first row never gets from PopulateLoggerConfig.
                         if (index >= 72) // max is 72, the 73rd entry has index 72
                             return "Maximum number of entries reached, this is set at 72, please remove this entry.";
                         if (Depth <= PreviousDepth)
                             return "Depth must be greater than previous depth.";
                     }
                     if (NextDepth != null)
                     {
                         if (Depth >= NextDepth)
                             return "Depth must be less than next depth.";
                     }
                }
                if (name == "Flow")
                {
                    if (Flow == null)
                        return "Enter a flow";
                }

                return result;
            }
        }

        #endregion
    }
}
