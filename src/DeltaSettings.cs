using System;
using System.IO;
using System.Xml.Serialization;

namespace Valmebex.Logger.DeltaSeries.UI
{
    /// <summary>
    /// The plug-in's settings: the WINS export and the alarm export. They are kept in a settings file in the
    /// user's application data.
    /// </summary>
    public class DeltaSettings
    {
        #region Constructor

        /// <summary>
        /// Creates the settings with their defaults, kept in "PrimeWorks\DeltaSeries.settings.xml" in the user's
        /// application data.
        /// </summary>
        public DeltaSettings()
        {
            // FileName is marked XmlIgnore, so it is never written to or read from the file and
            // always points at the current user's application data.
            FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrimeWorks", "DeltaSeries.settings.xml");
            // The locations start empty rather than null, so a new page shows empty boxes.
            ExportLocation = string.Empty;
            AlarmExportLocation = string.Empty;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the settings file.
        /// </summary>
        [XmlIgnore]
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets whether the data received is exported for WINS.
        /// </summary>
        public bool IsExportEnabled { get; set; }

        /// <summary>
        /// Gets or sets the folder that the WINS export is written to.
        /// </summary>
        public string ExportLocation { get; set; }

        /// <summary>
        /// Gets or sets whether the export names channels by their custom names.
        /// </summary>
        public bool ExportCustomChannelNames { get; set; }

        /// <summary>
        /// Gets or sets whether each alarm received is written to a file.
        /// </summary>
        public bool ExportAlarms { get; set; }

        /// <summary>
        /// Gets or sets the folder that the alarms are written to.
        /// </summary>
        public string AlarmExportLocation { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the settings from their file; where there is none, they keep their defaults.
        /// </summary>
        public void Load()
        {
            // With no file yet, for example on first use, the defaults stay and nothing is thrown.
            if (!File.Exists(FileName))
            {
                return;
            }
            using (var stream = File.OpenRead(FileName))
            {
                // Deserialize builds a new instance through the parameterless constructor, so
                // elements missing from the file keep their defaults. Malformed XML throws here.
                var loaded = (DeltaSettings)new XmlSerializer(typeof(DeltaSettings)).Deserialize(stream);
                // Only the five saved values are copied, so this instance keeps its own FileName.
                IsExportEnabled = loaded.IsExportEnabled;
                ExportLocation = loaded.ExportLocation;
                ExportCustomChannelNames = loaded.ExportCustomChannelNames;
                ExportAlarms = loaded.ExportAlarms;
                AlarmExportLocation = loaded.AlarmExportLocation;
            }
        }

        /// <summary>
        /// Writes the settings to their file.
        /// </summary>
        public void Save()
        {
            // This creates the PrimeWorks folder when it is missing and does nothing when it
            // exists.
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            // File.Create truncates an existing file, so a failure while serializing leaves it
            // incomplete.
            using (var stream = File.Create(FileName))
            {
                new XmlSerializer(typeof(DeltaSettings)).Serialize(stream, this);
            }
        }

        #endregion
    }
}
