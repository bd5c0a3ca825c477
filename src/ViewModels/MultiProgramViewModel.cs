/*
 * Holds the loggers for a multi-program operation together with the chosen source logger, the
 * program-all command and option flags. The constructor creates the logger collection with the
 * given context and subscribes to its CollectionChanged event. The handler recomputes
 * HasCompatibleLoggers from the items each time the collection changes. The other properties are
 * plain bindable values set by the owner.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Specialized;
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;
using Valmebex.Logger.DeltaSeries.Commands;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class MultiProgramViewModel : ViewModelBase
    {
        bool m_AutoProgram;
        public bool AutoProgram
        {
            get { return m_AutoProgram; }
            set
            {
                m_AutoProgram = value;
                OnPropertyChanged("AutoProgram");
            }
        }

        ContextCollection<MultiProgramLoggerViewModel> m_Loggers;
        public ContextCollection<MultiProgramLoggerViewModel> Loggers
        {
            get { return m_Loggers; }
            private set
            {
                // The collection is created once in the constructor, and the CollectionChanged
                // subscription is tied to that instance.
                m_Loggers = value;
				OnPropertyChanged("Loggers");
            }
        }

        MultiProgramLoggerViewModel m_Source;

        public MultiProgramLoggerViewModel Source
        {
            get { return m_Source; }
            set
            {
                m_Source = value;
                OnPropertyChanged("Source");
            }
        }

        RelayCommand m_ProgramAllCommand;
        /// <summary>
        /// Gets or sets the ProgramAllCommand
        /// </summary>
        public RelayCommand ProgramAllCommand
        {
            get { return m_ProgramAllCommand; }
            set
            {
                m_ProgramAllCommand = value;
                OnPropertyChanged("ProgramAllCommand");
            }
        }

        bool m_Enabled;
        public bool Enabled
        {
            get { return m_Enabled; }
            set
            {
                m_Enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        bool m_HasCompatibleLoggers;
        /// <summary>
        /// Indicates whether there are compatible multi-program Loggers.
        /// </summary>
        public bool HasCompatibleLoggers
        {
            get { return m_HasCompatibleLoggers; }
            set
            {
                m_HasCompatibleLoggers = value;
                OnPropertyChanged("HasCompatibleLoggers");
            }
        }

        #region AutoZero

        bool m_AutoZero;
        public bool AutoZero
        {
            get { return m_AutoZero; }
            set 
            { 
                m_AutoZero = value;
                OnPropertyChanged(() => AutoZero);
            }
        }

        #endregion

        public MultiProgramViewModel(IContext context)
        {
            Loggers = new ContextCollection<MultiProgramLoggerViewModel>(context);
            Loggers.CollectionChanged += m_Loggers_CollectionChanged;
        }

        /// <summary>
        /// Keeps the HasCompatibleLoggers property up to date.
        /// </summary>
        private void m_Loggers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // True when any logger reports IsCompatible. For example, two incompatible loggers and
            // one compatible logger give true, and an empty collection gives false. It is
            // recomputed only on collection changes, so an IsCompatible change on an item already
            // in the list shows up only after the next add, remove or replace.
            HasCompatibleLoggers = Loggers.FirstOrDefault(p => p.IsCompatible) != null;
        }

        ~MultiProgramViewModel()
        {
        }
    }
}
