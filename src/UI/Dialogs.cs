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
        private readonly Action m_Action;
        private readonly Predicate<object> m_CanExecute;

        public DialogCommand(string text, object result)
            : this(text, result, null, null)
        {
        }

        public DialogCommand(string text, object result, Action action)
            : this(text, result, action, null)
        {
        }

        public DialogCommand(string text, object result, Action action, Predicate<object> canExecute)
        {
            Text = text;
            Result = result;
            m_Action = action;
            m_CanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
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

        public bool CanExecute(object parameter)
        {
            return m_CanExecute == null || m_CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            if (m_Action != null)
            {
                m_Action();
            }
            if (Dialog != null)
            {
                Dialog.Close(this);
            }
        }
    }

    /// <summary>
    /// Makes the usual buttons of dialogs.
    /// </summary>
    public static class DialogButtonFactory
    {
        public static DialogCommand GetOk()
        {
            return new DialogCommand(Resources.String_Dialog_OK, DialogResult.Ok);
        }

        public static DialogCommand GetCancel()
        {
            return new DialogCommand(Resources.String_Dialog_Cancel, DialogResult.Cancel);
        }

        public static DialogCommand GetYes()
        {
            return new DialogCommand(Resources.String_Dialog_Yes, DialogResult.Yes);
        }

        public static DialogCommand GetNo()
        {
            return new DialogCommand(Resources.String_Dialog_No, DialogResult.No);
        }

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
        private readonly ManualResetEvent m_Closed = new ManualResetEvent(false);
        private object m_Content;
        private object m_Header;
        private object m_Result;

        public DialogViewModel(object content, object header, params DialogCommand[] commands)
        {
            m_Content = content;
            m_Header = header;
            Commands = commands;
            foreach (DialogCommand command in commands)
            {
                command.Dialog = this;
            }
        }

        /// <summary>
        /// Raised when the dialog closes.
        /// </summary>
        public event EventHandler Closed;

        public object Content
        {
            get { return m_Content; }
            set { m_Content = value; OnPropertyChanged("Content"); }
        }

        public object Header
        {
            get { return m_Header; }
            set { m_Header = value; OnPropertyChanged("Header"); }
        }

        public DialogCommand[] Commands { get; private set; }

        /// <summary>
        /// Gets the result of the button that closed the dialog; null until then, or when it was closed without one.
        /// </summary>
        public object Result
        {
            get { return m_Result; }
            private set { m_Result = value; OnPropertyChanged("Result"); }
        }

        public bool IsClosed { get; private set; }

        /// <summary>
        /// Waits until the dialog closes, and gets its result.
        /// </summary>
        public object Wait()
        {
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
            lock (m_Closed)
            {
                if (IsClosed)
                {
                    return;
                }
                Result = command == null ? null : command.Result;
                IsClosed = true;
            }
            m_Closed.Set();
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
            RequestClose();
        }
    }
}
