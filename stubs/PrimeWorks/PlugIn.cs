// Stand-in for the PrimeWorks host program (PrimeWorks.PlugIn): the interfaces between the host and its plug-ins,
// their menu and tool bar items, and a host that loads a plug-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using PrimeWorks.DataBaseLibrary;

namespace PrimeWorks.PlugIn
{
    /// <summary>
    /// What the host tells a plug-in about itself.
    /// </summary>
    public class AppInfo
    {
        /// <summary>
        /// Gets or sets the host's database.
        /// </summary>
        public object Database { get; set; }

        /// <summary>
        /// Gets or sets the host's top window, the owner of a plug-in's dialogs.
        /// </summary>
        public Form FormTop { get; set; }

        /// <summary>
        /// Gets or sets the menu that devices add their items to.
        /// </summary>
        public ToolStripMenuItem DevicesHeader { get; set; }
    }

    /// <summary>
    /// A command between the host and a plug-in: its sender, target, name, argument and answer.
    /// </summary>
    public class PlugCmd
    {
        public PlugCmd(IPlugBI sender, string target, string cmd, object argIn)
        {
            Sender = sender;
            Target = target;
            Cmd = cmd;
            ArgIn = argIn;
        }

        public IPlugBI Sender { get; private set; }

        public string Target { get; private set; }

        public string Cmd { get; private set; }

        public object ArgIn { get; set; }

        public object ArgOut { get; set; }
    }

    /// <summary>
    /// A form that a plug-in shows in the host.
    /// </summary>
    public interface IPlugInForm
    {
    }

    /// <summary>
    /// A plug-in's page of the host's properties dialog.
    /// </summary>
    public class PWTabPage
    {
        public PWTabPage(string text, IPlugBI plugin, Control propertyPageControl)
        {
            Text = text;
            Plugin = plugin;
            PropertyPageControl = propertyPageControl;
        }

        public string Text { get; private set; }

        public IPlugBI Plugin { get; private set; }

        public Control PropertyPageControl { get; private set; }
    }

    public class PlugInPropertiesEventArgs : EventArgs
    {
        public PlugInPropertiesEventArgs(PWTabPage page)
        {
            PWTabPageControl = page;
        }

        public PWTabPage PWTabPageControl { get; private set; }
    }

    /// <summary>
    /// Settings that a plug-in keeps through the host; tells when they are to be loaded or saved.
    /// </summary>
    public class PluginProperties
    {
        public delegate void PropertiesDelegate(PluginProperties sender);

        public event PropertiesDelegate RequiresLoading;

        public event PropertiesDelegate RequiresSaving;

        public void Load()
        {
            RequiresLoading?.Invoke(this);
        }

        public void Save()
        {
            RequiresSaving?.Invoke(this);
        }
    }

    public class PWStatusBarPanel
    {
    }

    public class PWToolBar
    {
        public PWToolBar()
        {
            Items = new List<ToolStripItem>();
        }

        public string Name { get; set; }

        public List<ToolStripItem> Items { get; private set; }
    }

    /// <summary>
    /// An item that a plug-in adds to a menu of the host.
    /// </summary>
    public class PWMenuItem
    {
        public PWMenuItem(string text, ToolStripMenuItem parent, IPlugBI plugin, EventHandler click)
        {
            Text = text;
            Parent = parent;
            Plugin = plugin;
            Click = click;
        }

        public string Text { get; private set; }

        public ToolStripMenuItem Parent { get; private set; }

        public IPlugBI Plugin { get; private set; }

        public EventHandler Click { get; private set; }
    }

    /// <summary>
    /// An item that a plug-in adds to the context menu of the host's objects of a type.
    /// </summary>
    public class PWContextMenuItem
    {
        public PWContextMenuItem(string text, ObjectType objectType, IPlugBI plugin)
        {
            Text = text;
            ObjectType = objectType;
            Plugin = plugin;
        }

        public string Text { get; private set; }

        public ObjectType ObjectType { get; private set; }

        public IPlugBI Plugin { get; private set; }
    }

    /// <summary>
    /// The host, as its plug-ins see it.
    /// </summary>
    public interface IHostBI
    {
        Form MainForm { get; }

        AppInfo GetAppInfo();

        IPlugInForm CreatePlugInForm(IPlugBI plugin, int formID, object data);

        bool Execute(PlugCmd cmd);

        bool ExecuteReturn(PlugCmd cmd, out ArrayList results);

        void ErrorMessage(bool show, string message);

        void ErrorMessage(string message);

        void Message(string message);

        void InternetMessage(string message);
    }

    /// <summary>
    /// A plug-in of the host.
    /// </summary>
    public interface IPlugBI
    {
        string PlugID { get; }

        string Name { get; }

        string Version { get; }

        /// <summary>
        /// Gets or sets the host that loaded the plug-in.
        /// </summary>
        IHostBI Host { get; set; }

        PWTabPage[] PropertyPages { get; }

        PWStatusBarPanel[] StatusBarPanels { get; }

        PWToolBar[] ToolBars { get; }

        PWMenuItem[] MenuItems { get; }

        void Init();

        void Term();

        bool Support(string action);

        bool Exec(PlugCmd cmd);

        void ApplyProperties(object sender, PlugInPropertiesEventArgs e);

        IPlugInForm CreateForm(int formID, object data);

        PWContextMenuItem[] ContextMenuItems(string loggerFamily, PWObject obj);
    }

    /// <summary>
    /// Messages that a plug-in gives the host's SMS service to send.
    /// </summary>
    public class SendMessageEventArgs : EventArgs
    {
        public class MessageDetail
        {
            public string Message { get; set; }

            public string PhoneNumber { get; set; }
        }

        public SendMessageEventArgs(List<MessageDetail> messages, string sender)
        {
            Messages = messages;
            Sender = sender;
        }

        public List<MessageDetail> Messages { get; private set; }

        public string Sender { get; private set; }

        public bool Success { get; set; }
    }

    /// <summary>
    /// A plug-in that the host's SMS (AT command) service hands messages to.
    /// </summary>
    public interface IATSMSClient
    {
        event EventHandler<SendMessageEventArgs> SendMessage;

        bool ConnectedToServer { get; }

        bool CanProcessSMSMessage(string message);

        bool IsSendMessage(string message);

        bool IsBinary(byte[] message);

        bool ProcessSMSMessage(string id, string phoneNumber, byte[] bytesMessage, DateTime dt);

        string GetSMSType();
    }

    public interface IRemoteDatabaseClient
    {
        string LoggerFamily { get; }

        bool Program(XmlDocument doc, bool programLocal);

        bool Readback(XmlDocument doc, bool programLocal);
    }

    public interface IRemoteDatabaseServer
    {
        void Register(IRemoteDatabaseClient client);
    }

    /// <summary>
    /// The host: a main window, a database in memory, and the plug-in that it has loaded; it records the messages
    /// that the plug-in gives it, and shows the forms that it creates.
    /// </summary>
    public class PrimeWorksHost : IHostBI
    {
        private readonly AppInfo m_AppInfo;
        private readonly List<string> m_Messages = new List<string>();

        public PrimeWorksHost(Form mainForm)
        {
            MainForm = mainForm;
            m_AppInfo = new AppInfo
            {
                Database = new DataBase(),
                FormTop = mainForm,
                DevicesHeader = new ToolStripMenuItem("Devices"),
            };
        }

        public Form MainForm { get; private set; }

        /// <summary>
        /// Gets the messages and errors that the plug-in gave, in order.
        /// </summary>
        public IList<string> Messages
        {
            get { lock (m_Messages) { return m_Messages.ToArray(); } }
        }

        public AppInfo GetAppInfo()
        {
            return m_AppInfo;
        }

        /// <summary>
        /// Has the plug-in create its form, and shows it where it is a window.
        /// </summary>
        public IPlugInForm CreatePlugInForm(IPlugBI plugin, int formID, object data)
        {
            IPlugInForm form = plugin.CreateForm(formID, data);
            var window = form as Form;
            if (window != null && !window.Visible)
            {
                window.Show(MainForm);
            }
            return form;
        }

        /// <summary>
        /// Runs a command of another plug-in; this host has none, so none runs.
        /// </summary>
        public bool Execute(PlugCmd cmd)
        {
            Record("Command not run: " + cmd.Target + " " + cmd.Cmd);
            return false;
        }

        public bool ExecuteReturn(PlugCmd cmd, out ArrayList results)
        {
            results = new ArrayList();
            return Execute(cmd);
        }

        public void ErrorMessage(bool show, string message)
        {
            Record("Error: " + message);
        }

        public void ErrorMessage(string message)
        {
            ErrorMessage(true, message);
        }

        public void Message(string message)
        {
            Record(message);
        }

        public void InternetMessage(string message)
        {
            Record("SMS: " + message);
        }

        private void Record(string message)
        {
            lock (m_Messages)
            {
                m_Messages.Add(message);
            }
            Console.WriteLine(message);
        }
    }
}
