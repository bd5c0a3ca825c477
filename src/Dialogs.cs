using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;
using Valmebex.MVVM;

namespace Valmebex.Logger.DeltaSeries.UI
{
    /// <summary>
    /// A view model that shows dialogs.
    /// </summary>
    public interface IDialogHost
    {
        /// <summary>
        /// Gets the dialogs shown.
        /// </summary>
        IList<DialogViewModel> Dialogs { get; }
    }

    /// <summary>
    /// A button of a dialog: it runs its action, where it has one, and closes the dialog with its result.
    /// </summary>
    public class DialogCommand : ICommand
    {
        #region Fields

        /// <summary>
        /// Optional; null means the button only closes its dialog.
        /// </summary>
        private readonly Action m_Action;
        /// <summary>
        /// Optional; null means the button can always be pressed.
        /// </summary>
        private readonly Predicate<object> m_CanExecute;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a button that closes its dialog with a result.
        /// </summary>
        public DialogCommand(string text, object result)
            : this(text, result, null, null)
        {
        }

        /// <summary>
        /// Creates a button that runs an action and closes its dialog with a result.
        /// </summary>
        public DialogCommand(string text, object result, Action action)
            : this(text, result, action, null)
        {
        }

        /// <summary>
        /// Creates a button that runs an action and closes its dialog with a result, where it can be pressed.
        /// </summary>
        public DialogCommand(string text, object result, Action action, Predicate<object> canExecute)
        {
            Text = text;
            Result = result;
            m_Action = action;
            m_CanExecute = canExecute;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Raised when whether the button can be pressed may have changed.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // WPF re-queries CanExecute on input through RequerySuggested. That event holds its
            // handlers weakly, so a subscriber must keep its own handler alive.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Gets the button's text.
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// Gets the result that the dialog closes with.
        /// </summary>
        public object Result { get; private set; }

        /// <summary>
        /// Gets the dialog that the button closes.
        /// </summary>
        public DialogViewModel Dialog { get; internal set; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets whether the button can be pressed.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return m_CanExecute == null || m_CanExecute(parameter);
        }

        /// <summary>
        /// Runs the button's action and closes its dialog with its result.
        /// </summary>
        public void Execute(object parameter)
        {
            // The action runs before the dialog closes, so whoever is in Wait gets the result only
            // after the action has finished. If the action throws, the dialog stays open.
            if (m_Action != null)
            {
                m_Action();
            }
            // Dialog is set only when the button is given to a DialogViewModel. A button not given
            // to one just runs its action.
            if (Dialog != null)
            {
                Dialog.Close(this);
            }
        }

        #endregion
    }

    /// <summary>
    /// Makes the usual buttons of dialogs.
    /// </summary>
    public static class DialogButtonFactory
    {
        /// <summary>
        /// Gets an OK button.
        /// </summary>
        public static DialogCommand GetOk()
        {
            // Each call makes a new button, because a button points at one dialog only. A button
            // shared between dialogs would end up closing the last one made with it.
            return new DialogCommand(Resources.String_Dialog_OK, DialogResult.Ok);
        }

        /// <summary>
        /// Gets a Cancel button.
        /// </summary>
        public static DialogCommand GetCancel()
        {
            return new DialogCommand(Resources.String_Dialog_Cancel, DialogResult.Cancel);
        }

        /// <summary>
        /// Gets a Yes button.
        /// </summary>
        public static DialogCommand GetYes()
        {
            return new DialogCommand(Resources.String_Dialog_Yes, DialogResult.Yes);
        }

        /// <summary>
        /// Gets a No button.
        /// </summary>
        public static DialogCommand GetNo()
        {
            return new DialogCommand(Resources.String_Dialog_No, DialogResult.No);
        }

        /// <summary>
        /// Gets a Yes and a No button.
        /// </summary>
        public static DialogCommand[] GetYesNo()
        {
            return new[] { GetYes(), GetNo() };
        }
    }

    /// <summary>
    /// A dialog: a header, content and buttons; whoever shows it can wait for the button that closes it. Once closed,
    /// it asks its host to take it away.
    /// </summary>
    public class DialogViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Once set, this event stays set, so every Wait after closing returns at once. It is also
        /// the lock that makes closing happen once.
        /// </summary>
        private readonly ManualResetEvent m_Closed = new ManualResetEvent(false);
        private object m_Content;
        private object m_Header;
        private object m_Result;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a dialog with its buttons; one made without buttons gets an OK button.
        /// </summary>
        public DialogViewModel(object content, object header, params DialogCommand[] commands)
        {
            m_Content = content;
            m_Header = header;
            // An empty button list gets a new OK button. An explicit null array throws here.
            Commands = commands.Length > 0 ? commands : new[] { DialogButtonFactory.GetOk() };
            foreach (DialogCommand command in Commands)
            {
                // This ties each button to this dialog, which is what lets Execute close it.
                command.Dialog = this;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets what the dialog shows.
        /// </summary>
        public object Content
        {
            get { return m_Content; }
            set { m_Content = value; OnPropertyChanged("Content"); }
        }

        /// <summary>
        /// Gets or sets the dialog's title.
        /// </summary>
        public object Header
        {
            get { return m_Header; }
            set { m_Header = value; OnPropertyChanged("Header"); }
        }

        /// <summary>
        /// Gets the dialog's buttons.
        /// </summary>
        public DialogCommand[] Commands { get; private set; }

        /// <summary>
        /// Gets the result of the button that closed the dialog; null until then, or when it was closed without one.
        /// </summary>
        public object Result
        {
            get { return m_Result; }
            private set { m_Result = value; OnPropertyChanged("Result"); }
        }

        /// <summary>
        /// Gets whether the dialog has closed.
        /// </summary>
        public bool IsClosed { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Waits until the dialog closes, and gets its result.
        /// </summary>
        public object Wait()
        {
            // This blocks the calling thread. If the close can only come from that same thread,
            // such as a button press on the UI thread, it never returns.
            m_Closed.WaitOne();
            return Result;
        }

        /// <summary>
        /// Closes the dialog without a result.
        /// </summary>
        public void Close()
        {
            Close(null);
        }

        /// <summary>
        /// Closes the dialog with a button's result.
        /// </summary>
        public void Close(DialogCommand command)
        {
            // Only the first Close sets Result and raises the close. Later calls, with or without
            // a button, change nothing.
            lock (m_Closed)
            {
                if (IsClosed)
                {
                    return;
                }
                // Result is set before the event is set, so Wait always returns the closing
                // button's result.
                Result = command == null ? null : command.Result;
                IsClosed = true;
            }
            // Setting the event and asking for removal are done outside the lock, so handlers of
            // the close run without holding it.
            m_Closed.Set();
            RequestClose();
        }

        #endregion
    }
}
