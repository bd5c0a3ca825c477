// Stand-in for the PrimeWorks host program (PrimeWorks.DataBaseLibrary): the host's database, in memory: its sites,
// their logger configurations, logging functions and events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrimeWorks.CommonData;

namespace PrimeWorks.CommonData
{
    /// <summary>
    /// A logger's configuration, as the host keeps it for a site.
    /// </summary>
    public abstract class LoggerConfig
    {
        public abstract string SiteName { get; set; }

        public abstract string SerialNumber { get; set; }

        public abstract string SiteID { get; set; }

        public abstract string PhoneNumber { get; set; }

        /// <summary>
        /// Gets the configuration in the text that the host stores.
        /// </summary>
        public abstract string Save();

        /// <summary>
        /// Reads the configuration from text that the host stored.
        /// </summary>
        public abstract bool Load(string text);
    }

    /// <summary>
    /// A gap in a site's data, to fill by asking the logger again.
    /// </summary>
    public class Gaps
    {
        public Gaps(string channel, DateTime start, DateTime end)
        {
            Channel = channel;
            Start = start;
            End = end;
        }

        public string Channel { get; private set; }

        public DateTime Start { get; private set; }

        public DateTime End { get; private set; }

        /// <summary>
        /// Gets the start of each day of the gap, the first at its start.
        /// </summary>
        public IEnumerable<DateTime> SplitToIntervals()
        {
            for (DateTime day = Start; day <= End; day = day.Date.AddDays(1))
            {
                yield return day;
            }
        }
    }

    /// <summary>
    /// The gaps that the user asks to fill for a site; the plug-in tells how many messages it sent.
    /// </summary>
    public class GapsEventArgs : EventArgs
    {
        public PrimeWorks.DataBaseLibrary.PWObject sitePWObject;
        public List<Gaps> gapList = new List<Gaps>();
        public bool allMessagesSent;
        public int messagesSent;
    }
}

namespace PrimeWorks.DataBaseLibrary
{
    public enum ObjectType
    {
        Folder,
        Site,
    }

    /// <summary>
    /// An object of the host's tree: a folder or a site.
    /// </summary>
    public class PWObject
    {
        private readonly List<PWObject> m_Children = new List<PWObject>();

        public PWObject(string name, ObjectType type, PWObject parent)
        {
            Name = name;
            DataObjectType = type;
            Parent = parent;
            SerialNumber = SiteID = PhoneNumber = LoggerFamily = string.Empty;
        }

        public string Name { get; set; }

        public ObjectType DataObjectType { get; private set; }

        public PWObject Parent { get; private set; }

        public IList<PWObject> Children
        {
            get { return m_Children; }
        }

        public string SerialNumber { get; set; }

        public string SiteID { get; set; }

        public string PhoneNumber { get; set; }

        public string LoggerFamily { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class SiteIDMaskChangedEventArgs : EventArgs
    {
        public SiteIDMaskChangedEventArgs(string mask)
        {
            Mask = mask;
        }

        public string Mask { get; private set; }
    }

    /// <summary>
    /// Looks up the objects of the database.
    /// </summary>
    public class DataBaseManager
    {
        private readonly DataBase m_DataBase;

        internal DataBaseManager(DataBase dataBase)
        {
            m_DataBase = dataBase;
        }

        public PWObject LookUpSerialNumberSite(string serialNumber)
        {
            return m_DataBase.Sites.FirstOrDefault(s => s.SerialNumber == serialNumber && serialNumber.Length > 0);
        }

        public ArrayList LookUpPhoneNumberSites(string phoneNumber)
        {
            return new ArrayList(m_DataBase.Sites.Where(s => s.PhoneNumber == phoneNumber && phoneNumber.Length > 0).ToArray());
        }

        public PWObject FindObject(string name, ObjectType type, PWObject root, bool recursive)
        {
            foreach (PWObject child in root.Children)
            {
                if (child.DataObjectType == type && string.Equals(child.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return child;
                }
                PWObject found = recursive ? FindObject(name, type, child, true) : null;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Gives the data fetchers of the host their database.
    /// </summary>
    public static class DataFetch
    {
        public static DataBase Database { get; private set; }

        public static void SetDatabase(DataBase dataBase)
        {
            Database = dataBase;
        }
    }

    /// <summary>
    /// The host's database, in memory: a tree of folders and sites, the logger configuration of each site (as the
    /// text it saves to), and the logging functions and events saved for each site.
    /// </summary>
    public class DataBase
    {
        private static readonly char[] s_IllegalCharacters = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };
        private readonly object m_Lock = new object();
        private readonly Dictionary<PWObject, KeyValuePair<Type, string>> m_Configs = new Dictionary<PWObject, KeyValuePair<Type, string>>();
        private readonly List<LoggingFunction> m_LoggingFunctions = new List<LoggingFunction>();
        private readonly List<EventData> m_EventData = new List<EventData>();
        private bool m_IsSiteIDMaskEnabled;
        private string m_SiteIDMask = string.Empty;

        public DataBase()
        {
            RootPWObject = new PWObject("Root", ObjectType.Folder, null);
            Manager = new DataBaseManager(this);
        }

        public event EventHandler OnSiteIDEnabledChanged;

        public event EventHandler<SiteIDMaskChangedEventArgs> OnSiteIDMaskChanged;

        public PWObject RootPWObject { get; private set; }

        public DataBaseManager Manager { get; private set; }

        public bool IsSiteIDMaskEnabled
        {
            get { return m_IsSiteIDMaskEnabled; }
            set { m_IsSiteIDMaskEnabled = value; OnSiteIDEnabledChanged?.Invoke(this, EventArgs.Empty); }
        }

        public string SiteIDMask
        {
            get { return m_SiteIDMask; }
            set { m_SiteIDMask = value; OnSiteIDMaskChanged?.Invoke(this, new SiteIDMaskChangedEventArgs(value)); }
        }

        /// <summary>
        /// Gets every site.
        /// </summary>
        public IEnumerable<PWObject> Sites
        {
            get { lock (m_Lock) { return All(RootPWObject).Where(o => o.DataObjectType == ObjectType.Site).ToArray(); } }
        }

        /// <summary>
        /// Gets whether a name can name an object; trims it first.
        /// </summary>
        public static bool IsLegalPWObjectName(ref string name)
        {
            name = (name ?? string.Empty).Trim();
            return name.Length > 0 && name.IndexOfAny(s_IllegalCharacters) < 0;
        }

        public PWObject AddPWObject(string name, ObjectType type, PWObject parent)
        {
            lock (m_Lock)
            {
                var obj = new PWObject(name, type, parent);
                parent.Children.Add(obj);
                return obj;
            }
        }

        /// <summary>
        /// Renames an object, and the site of its logging functions and events.
        /// </summary>
        public void RenamePWObject(PWObject obj, string name)
        {
            lock (m_Lock)
            {
                foreach (LoggingFunction function in m_LoggingFunctions.Where(f => f.SiteName == obj.Name))
                {
                    function.SiteName = name;
                }
                foreach (EventData data in m_EventData.Where(e => e.SiteName == obj.Name))
                {
                    data.SiteName = name;
                }
                obj.Name = name;
            }
        }

        /// <summary>
        /// Visits each object until <paramref name="visit"/> gives one back, and gives that back.
        /// </summary>
        public object RecurseObjects(Func<PWObject, object, bool, object> visit)
        {
            foreach (PWObject obj in All(RootPWObject).ToArray())
            {
                object found = visit(obj, null, false);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Saves a configuration as its site's, making the site where there is none; a site of no logger family
        /// takes the configuration's: the last part of its type's namespace ("DeltaSeries").
        /// </summary>
        public void SetConfigData(LoggerConfig config)
        {
            lock (m_Lock)
            {
                PWObject site = Manager.FindObject(config.SiteName, ObjectType.Site, RootPWObject, true)
                    ?? AddPWObject(config.SiteName, ObjectType.Site, RootPWObject);
                site.SerialNumber = config.SerialNumber ?? string.Empty;
                site.SiteID = config.SiteID ?? string.Empty;
                site.PhoneNumber = config.PhoneNumber ?? string.Empty;
                if (site.LoggerFamily.Length == 0)
                {
                    site.LoggerFamily = config.GetType().Namespace.Split('.').Last();
                }
                m_Configs[site] = new KeyValuePair<Type, string>(config.GetType(), config.Save());
            }
        }

        /// <summary>
        /// Gets a site's configuration as a new object of the given type, or null.
        /// </summary>
        public object GetConfigData(PWObject site, Type type)
        {
            KeyValuePair<Type, string> stored;
            lock (m_Lock)
            {
                if (site == null || !m_Configs.TryGetValue(site, out stored))
                {
                    return null;
                }
            }
            var config = (LoggerConfig)Activator.CreateInstance(type);
            return config.Load(stored.Value) ? config : null;
        }

        /// <summary>
        /// Gets a site's configuration as the type it was saved as, or null.
        /// </summary>
        public LoggerConfig GetConfigData(PWObject site, bool load)
        {
            KeyValuePair<Type, string> stored;
            lock (m_Lock)
            {
                if (site == null || !m_Configs.TryGetValue(site, out stored))
                {
                    return null;
                }
            }
            return (LoggerConfig)GetConfigData(site, stored.Key);
        }

        /// <summary>
        /// Saves a logging function's readings; those of a function already saved under its name and site are
        /// added to it, unless it is that very function.
        /// </summary>
        public void AddLoggingFunction(LoggingFunction function, bool isFTPDownload)
        {
            lock (m_Lock)
            {
                LoggingFunction existing = m_LoggingFunctions.FirstOrDefault(f => f.SiteName == function.SiteName && f.Name == function.Name
                    && f.ReadingsType.Type == function.ReadingsType.Type);
                if (existing == null)
                {
                    m_LoggingFunctions.Add(function);
                }
                else if (existing != function)
                {
                    foreach (LoggedDataBlock block in function.Blocks)
                    {
                        existing.Blocks.Add(block);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the logging functions saved for a site.
        /// </summary>
        public IEnumerable<LoggingFunction> GetLoggingFunctions(string siteName)
        {
            lock (m_Lock)
            {
                return m_LoggingFunctions.Where(f => f.SiteName == siteName).ToArray();
            }
        }

        public void AddEventData(EventData data)
        {
            lock (m_Lock)
            {
                if (!m_EventData.Contains(data))
                {
                    m_EventData.Add(data);
                }
            }
        }

        /// <summary>
        /// Gets the events saved for a site, or null.
        /// </summary>
        public EventData GetEventData(PWObject site)
        {
            lock (m_Lock)
            {
                return m_EventData.FirstOrDefault(e => e.SiteName == site.Name);
            }
        }

        private static IEnumerable<PWObject> All(PWObject root)
        {
            foreach (PWObject child in root.Children)
            {
                yield return child;
                foreach (PWObject grandChild in All(child))
                {
                    yield return grandChild;
                }
            }
        }
    }
}
