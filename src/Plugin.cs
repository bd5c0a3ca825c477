/*
 * Connects the host application to the Delta Series logger manager. Host commands arrive in Exec,
 * FTP files and SMS messages arrive from other plugins, and PrimeWeb site lists arrive as host
 * commands; each is turned into logger configurations, logging functions and event data that are
 * written to the host database. Most receive paths look up or create a site PWObject and a cached
 * DeltaLogger, save the logger's config, and then store the decoded readings, alarms or events.
 * Init must run first, because it creates the manager and the form and subscribes the manager
 * events that later save configs and data and send remote commands over FTP or SMS. FTP files are
 * handled on thread-pool threads under a lock, while UI work is marshalled onto the host main form
 * with Invoke or BeginInvoke.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using PrimeWorks.CommonData;
using DalleRex.CommonData;
using PrimeWorks.PlugIn;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Net;
using System.Windows.Media;
using PrimeWorks.DataBaseLibrary;
using System.Xml;
using System.Windows.Media.Imaging;
using System.IO;
using Valmebex.Logger.XiLog.Shared;
using Valmebex.Logger.DeltaSeries.UI.View;
using Valmebex.Logger.DeltaSeries.UI.Alarms;
using Valmebex.Logger.DeltaSeries.Additions;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.Logger.DeltaSeries.Fields;
using Valmebex.UILibrary.Wpf;
using Valmebex.MVVM;
using Valmebex.Utilities;

namespace Valmebex.Logger.DeltaSeries.UI
{
    /// <summary>
    /// Implements three contracts: the host plugin interface (commands, menus, forms), the AT SMS
    /// service client (incoming and outgoing SMS), and the remote database client (programming a
    /// logger from an XML document).
    /// </summary>
    public class Plugin : IPlugBI, IATSMSClient, IRemoteDatabaseClient
    {
        #region Constants

        /// <summary>
        /// Display name of the plugin; it is also returned as the SMS type and used as the source
        /// name on outgoing SMS batches.
        /// </summary>
        private const string PLUGIN_NAME = "Delta Series";
        /// <summary>
        /// Identifier used as the plugin id, as the LoggerFamily stamped on new sites, and as the
        /// family checked before accepting drag-drop, fill-gaps and context-menu requests.
        /// </summary>
        private const string PLUGIN_ID = "DeltaSeries";
        /// <summary>
        /// Static, so every instance shares it; it is only set when the host sends the
        /// "remotedatabase" command, and the plugin registers itself with it then.
        /// </summary>
        private static IRemoteDatabaseServer m_RemoteDatabase;
        /// <summary>
        /// Compared with FTPMessage.LoggerType to pick out this family's FTP files, and passed to
        /// the FTP manager as the logger type name for outgoing messages.
        /// </summary>
        private const string FTP_NAME = "Delta";

        #endregion

        #region Private Variables

        /// <summary>
        /// Created in Init; members that use it must not be called before Init.
        /// </summary>
        private DeltaManager m_Manager;
        /// <summary>
        /// Passed to the DeltaManager in Init, and the manager's Properties events are subscribed
        /// from it.
        /// </summary>
        private DeltaProperties m_Properties = new DeltaProperties();
        /// <summary>
        /// Loaded in Init; it controls the WINS export, custom channel names and alarm file export.
        /// </summary>
        private DeltaSettings m_Settings = new DeltaSettings();
        /// <summary>
        /// Created in Init or lazily in CreateForm; the code checks it for null before using it in
        /// several places.
        /// </summary>
        private DeltaUIForm m_Form;
        /// <summary>
        /// ProcessSMSMessage handles incoming SMS only while this is false.
        /// </summary>
        private bool m_Shutdown = false;
        /// <summary>
        /// Shared across all signal strength results, so each new result is appended to the same
        /// list box instead of opening a new window.
        /// </summary>
        private Valmebex.Utilities.ListMsgBox m_SignalStrengthMessageBox;
        /// <summary>
        /// Set just before an FTP log file is decoded, so that ShowErrorMessage can name the file
        /// when DeltaFile raises a header error.
        /// </summary>
        private string m_currentFileName;
        /// <summary>
        /// Serialises GotNewFtpFile, which runs on thread-pool threads queued by the "newftpfile"
        /// command.
        /// </summary>
        private readonly object m_FtpFileLock = new object();
        private PWContextMenuItem[] m_ContextMenuItems;
        /// <summary>
        /// Host reference, set through the Host property by the host before Init runs.
        /// </summary>
        private IHostBI m_Host;

        #endregion

        #region Constructors

        /// <summary>
        /// Hooks the file error event and builds the signal strength list box. It runs before Host
        /// is set, so nothing here may touch the host.
        /// </summary>
        public Plugin()
        {
            // AddErrorMessage is a static event on DeltaFile, so this subscription stays active
            // for the life of the process and every instance adds its own handler.
            DeltaFile.AddErrorMessage += new DeltaFile.HeaderErrorEventHandler(ShowErrorMessage);
            
            // The list box is created once here and reused for every signal strength result.
            m_SignalStrengthMessageBox = new Valmebex.Utilities.ListMsgBox(true, Resources.String_CurrentValues_SignalStrength);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Edits an existing configuration.
        /// </summary>
        /// <param name="config">The configuration to edit.</param>
        private void EditConfig(DeltaConfig config)
        {
            // Runs on a thread-pool thread because dialogViewModel.Wait below blocks until the
            // user answers; the caller returns straight away.
            ThreadPool.QueueUserWorkItem((p) =>
            {
                // Applies command version information before the config is compared with any
                // cached logger.
                config.ApplyChannelCommandVersionInfo();

                // check logger connected
                DeltaLogger logger = null;
                // The cache is searched by serial number. When no logger is found a new one is
                // built from the config, and that logger is treated as not connected, so the user
                // is not asked anything.
                logger = m_Manager.FindCachedLogger(config.SerialNumber);
                // Stays false for newly created loggers, which means the question dialog below is
                // only shown for a cached, connected logger.
                bool isLoggerConnected = false;
                if (logger == null)
                {
                    // create a new logger
                    logger = m_Manager.CreateNewLogger(config);
                }
                else
                {
                    //if logger is connected we should show a message asking if you want to use the connected logger or refresh from database
                    isLoggerConnected = logger.IsConnected;
                }
                // For a connected logger the user chooses whether to keep the values read from the
                // device or to reload the values stored in the database.
                if (isLoggerConnected)
                {
                    // Yes and No buttons; the site name fills the message template.
                    var dialogViewModel = new DialogViewModel(string.Format(Resources.String_EditSite_LoggerConnected, config.SiteName), Resources.String_EditSite_LoggerConnectedHeader, DialogButtonFactory.GetYesNo());
                    // Shown through the control panel controller; the wait on the next line blocks
                    // this worker thread, not the UI.
                    m_Form.ControlPanel.Controller.ShowDialog(dialogViewModel);
                    dialogViewModel.Wait();

                    // Only "No" overwrites the connected logger with the stored config. "Yes" or
                    // any other result keeps the connected logger's current state.
                    if (DialogResult.No.Equals(dialogViewModel.Result))
                    {
                        // refresh the logger on disk doesn't match the connected logger?
                        logger.PopulateFromExistingConfig(config);
                    }
                }

                // The found or newly created logger is then selected in the control panel, which
                // brings it up for editing.
                if (logger != null)
                {
                    m_Form.ControlPanel.Controller.SelectLogger(logger);
                }
            });
        }
        /// <summary>
        /// Copies the database's site ID mask settings to the control panel controller. It is
        /// called from Init, CreateForm, ApplyProperties-like paths and both database change
        /// events, and does nothing until the form exists.
        /// </summary>
        private void ApplySiteIDMask()
        {
            DataBase db = Host.GetAppInfo().Database as DataBase;
            if (m_Form != null)
            {
                // When the mask is disabled the controller gets an empty mask instead of the
                // stored one, so a stale mask is never applied.
                if (db.IsSiteIDMaskEnabled)
                {
                    m_Form.ControlPanel.Controller.SiteIDMask = db.SiteIDMask;
                }
                else
                {
                    m_Form.ControlPanel.Controller.SiteIDMask = string.Empty;
                }

                // The enabled flag is copied last, after the mask value it refers to has been set.
                m_Form.ControlPanel.Controller.IsSiteIDMaskEnabled = db.IsSiteIDMaskEnabled;
            }
        }
        /// <summary>
        /// Saves the logger configuration to the database.
        /// </summary>
        /// <param name="config">The configuration to save.</param>
        private void SaveLoggerConfig(DeltaConfig config)
        {
            // Mirrors the serial number entered in the LoggerInformation command into the config's
            // top-level SerialNumber, which is what the database and the logger cache are keyed
            // by. A null value becomes an empty string.
            if (config.LoggerInformation.SerialNumber.Value != null)
            {
                config.SerialNumber = config.LoggerInformation.SerialNumber.Value;
            }
            else
            {
                config.SerialNumber = string.Empty;
            }



            // Does the same for the site ID held in the FTP file details command.
            if (config.FTPFileDetails.SiteID.Value != null)
            {
                config.SiteID = config.FTPFileDetails.SiteID.Value;
            }
            else
            {
                config.SiteID = string.Empty;
            }

            // A null phone number is replaced with an empty string before saving, in the same way
            // as the serial number and site ID above.
            if (config.PhoneNumber == null)
            {
                config.PhoneNumber = "";
            }

            (Host.GetAppInfo().Database as DataBase).SetConfigData(config);
        }

        /// <summary>
        /// Creates if needed and saves the minimal or maximum readings logging function.
        /// </summary>
        /// <param name="channel">The channel being saved.</param>
        /// <param name="averageLog">The average log function.</param>
        /// <param name="a_Value">The minimal or maximum value.</param>
        /// <param name="a_ReadingType">
        /// The readings type of the minimal or maximum to save.
        /// </param>
        /// <returns>The created minimal or maximum logging function.</returns>
        private LoggingFunction SaveMinOrMax(
            ChannelIndex channel,
            LoggingFunction averageLog,
            float a_Value,
            ReadingsTypeEnum a_ReadingType,
            bool isFTPDownload = false)
        {
            //make sure that this is min or max
            if (a_ReadingType != ReadingsTypeEnum.Maximum && a_ReadingType != ReadingsTypeEnum.Minimum)
            {
                // Any readings type other than Minimum or Maximum produces no function, and
                // callers receive null.
                return null;
            }

            // Builds a one-value function that inherits site name, units and type from the average
            // log it summarises.
            LoggingFunction minMaxFunction = new LoggingFunction();
            minMaxFunction.SiteName = averageLog.SiteName;

            // One day, matching the single daily value the block carries.
            minMaxFunction.DataInterval = new TimeSpan(1, 0, 0, 0, 0);
            minMaxFunction.DataUnits = averageLog.DataUnits;
            minMaxFunction.Type = averageLog.Type;
            // The readings type marks the new function as the minimum or maximum variant of the
            // same logging type.
            minMaxFunction.ReadingsType = new ReadingsType(a_ReadingType);
            // Name is "<type description> <channel>", the same pattern as the average log, so
            // functions of one channel share a name and differ by readings type.
            minMaxFunction.Name = string.Format(
                "{0} {1}",
                minMaxFunction.Type.Description,
                channel.ToString());
            // Midnight at the start of the day after the average log's first sample: a DataStart
            // of 14:30 on day D gives 00:00 on day D+1.
            DateTime timeStamp = new DateTime(
                averageLog.DataStart.Year,
                averageLog.DataStart.Month,
                averageLog.DataStart.Day,
                0,
                0,
                0).AddDays(1);
            // The value is stored with the function's own units enum.
            minMaxFunction.AddLoggedDataBlock(
                timeStamp,
                new double[] { a_Value },
                minMaxFunction.DataUnits.DataUnitsEnum);

            (Host.GetAppInfo().Database as DataBase).AddLoggingFunction(
                minMaxFunction,
                isFTPDownload);

            // The function has already been added to the database above; it is returned so the
            // caller can include it in the export data.
            return minMaxFunction;
        }

        /// <summary>
        /// Creates if needed and saves the totaliser logging function.
        /// </summary>
        /// <param name="logger">The logger currently being processed.</param>
        /// <param name="channelIndex">The index of the channel currently being processed.</param>
        /// <param name="log">
        /// The average logging function that the totaliser will be referenced from.
        /// </param>
        /// <param name="a_lngTotaliser">The totaliser value.</param>
        private void SaveTotaliser(
            DeltaLogger logger,
            ChannelIndex channelIndex,
            LoggingFunction log,
            long a_lngTotaliser)
        {
            // Convenience overload that assumes litres for the totaliser units and does not mark
            // the save as an FTP download.
            SaveTotaliser(logger, channelIndex, log, a_lngTotaliser, DataUnitsEnum.Ltr);
        }

        /// <summary>
        /// Creates if needed and saves the totaliser logging function.
        /// </summary>
        /// <param name="logger">The logger currently being processed.</param>
        /// <param name="channel">The index of the channel currently being processed.</param>
        /// <param name="averageLog">
        /// The average logging function that the totaliser will be referenced from.
        /// </param>
        /// <param name="a_lngTotaliser">The totaliser value.</param>
        private LoggingFunction SaveTotaliser(
            DeltaLogger logger,
            ChannelIndex channel,
            LoggingFunction averageLog,
            double a_lngTotaliser,
            DataUnitsEnum totaliserUnits,
            bool IsDoingFTPDownload = false)
        {
            // Only flow rate and velocity average logs get a totaliser; for any other type nothing
            // is created and null is returned.
            if (averageLog.Type == LoggingFunctionEnum.FlowRate || averageLog.Type == LoggingFunctionEnum.Velocity)
            {
                // Built like the min and max functions: one value per day under the average log's
                // site name.
                LoggingFunction totLog = new LoggingFunction();
                totLog.SiteName = averageLog.SiteName;
                totLog.DataUnits = totaliserUnits;
                totLog.DataInterval = new TimeSpan(1, 0, 0, 0, 0);
                // Midnight of the day after the average log's first sample, the same rule
                // SaveMinOrMax uses.
                DateTime timeStamp = new DateTime(
                    averageLog.DataStart.Year,
                    averageLog.DataStart.Month,
                    averageLog.DataStart.Day,
                    0,
                    0,
                    0).AddDays(1);
                totLog.AddLoggedDataBlock(
                    timeStamp,
                    new double[] { a_lngTotaliser },
                    totLog.DataUnits.DataUnitsEnum);

                // The totaliser is stored as a flow rate function even when the source channel
                // measures velocity.
                totLog.Type = LoggingFunctionEnum.FlowRate;
                // Name uses the flow rate description plus the channel, so it groups with the
                // channel's flow rate functions.
                totLog.Name = string.Format(
                    "{0} {1}",
                    totLog.Type.Description,
                    channel.ToString());
                totLog.ReadingsType = new ReadingsType(ReadingsTypeEnum.Totaliser);
                totLog.DataUnits = totaliserUnits;
                totLog.Type = LoggingFunctionEnum.FlowRate;

                // Only analogue channels are written to the database here; for other channel types
                // the function is only returned to the caller.
                if (channel.ChannelType == ChannelType.Analogue)
                {
                    (Host.GetAppInfo().Database as DataBase).AddLoggingFunction(totLog, IsDoingFTPDownload);
                }

                // Returned for both channel types so the caller can export it or store it itself.
                return totLog;
            }

            return null;
        }

        /// <summary>
        /// Exports the site data to WINS+ if enabled via the plugin options tab.
        /// </summary>
        /// <param name="siteData">The site data to export.</param>
        private void ExportWINS(XiLogExportSiteData siteData)
        {
            // Does nothing unless WINS export is switched on in the plugin options.
            if (m_Settings.IsExportEnabled)
            {
                // A false return from the exporter is reported to the user with the site name and
                // the export location; no exception is raised.
                if (!XiLogHostExport.ExportWINS(
                    "XiLog+",
                    siteData,
                    m_Settings.ExportLocation))
                {
                    Host.ErrorMessage(
                        true,
                        string.Format(
                        Resources.String_Error_WINSExportFailed,
                        siteData.Name,
                        m_Settings.ExportLocation));
                }
            }
        }

        /// <summary>
        /// Gets the custom channel name
        /// </summary>
        /// <param name="chanConfig">The channel configuration</param>
        /// <param name="index">The channel index</param>
        /// <returns></returns>
        private string GetCustomChannelName(Channel chanConfig, ChannelIndex index)
        {
            if (chanConfig != null && chanConfig != null)
            {
                // Returns the custom name stored on the channel configuration.
                return chanConfig.CustomName;
            }

            // An empty string is returned when no channel configuration was found.
            return string.Empty;
        }

        /// <summary>
        /// Saves a logger's logged data to the database.
        /// </summary>
        /// <param name="logger">The logger to save the data for.</param>
        /// <param name="dataFile">The data file to save.</param>
        private void SaveLoggedData(
            DeltaLogger logger,
            ReadLogDataFile dataFile,
            ControlOutputDataFile controlOutputFile,
            bool isDoingFTPDownload = false)
        {
            // Starts as the logger's site name, but the conflict dialog below can swap it for the
            // name of an existing site.
            var siteName = logger.Config.SiteName; 
            // Filled by the conflict check with the first matching site, or left null when there
            // is no conflict.
            PWObject pwObject = null;
            // Checks the database for a site with the same name, serial or phone number. The
            // default LoggerType decides whether the phone number is checked at all.
            var databaseConflict = CheckForDatabaseConflicts(
                new NewLoggerArguments(
                    logger.Config.SiteName,
                    logger.Config.SerialNumber,
                    logger.Config.PhoneNumber,
                    new LoggerType()),
                out pwObject);

            // The user is only asked when the match is on serial number and a form exists. A
            // site-name match is reported first by the conflict check, so a site that already has
            // this name goes straight through without a prompt.
            if (pwObject != null && databaseConflict.Status == DeltaSaveResponse.SerialNumberMatch && m_Form != null)
            {
                // Name of the existing site that already owns this serial number.
                var conflictingSiteName = databaseConflict.ConflictingSiteName;
                // A plain object used only as an identity token, so the dialog result can be told
                // apart from the two site-name strings.
                var renameCommand = new object();
                var conflictingSiteCommand = new DialogCommand(
                        string.Format(Resources.String_SaveDataSiteConflict_RenameSite, conflictingSiteName, logger.Config.SiteName),
                        renameCommand);

                // Three choices: rename the existing site to the logger's name, save under the
                // existing site's name, or save under the logger's own name.
                var result = new DialogViewModel(
                    Resources.String_UpdateExistingSerialNumber,
                    Resources.String_SerialNumberExists,
                    new[]
                    {
                        conflictingSiteCommand,
                        new DialogCommand(
                        string.Format(Resources.String_SaveDataSiteConflict_SiteLabel, conflictingSiteName),
                        conflictingSiteName),
                        new DialogCommand(
                        string.Format(Resources.String_SaveDataSiteConflict_SiteLabel, logger.Config.SiteName),
                        logger.Config.SiteName)
                    });

                // Shown through the control panel; the following Wait blocks until the user picks
                // an option.
                m_Form.ControlPanel.Controller.ShowDialog(result);

                // Returns the value attached to the chosen command: the token object or one of the
                // two site names.
                var dialogResult = result.Wait();

                // A string result is the chosen site name, and all functions and events below are
                // saved under it.
                if (dialogResult is string)
                {
                    // update site name against conflicting site
                    siteName = (string)dialogResult;
                }
                else if (renameCommand.Equals(dialogResult))
                {
                    // rename conflicting site
                    (m_Host.GetAppInfo().Database as DataBase)
                        .RenamePWObject(pwObject, logger.Config.SiteName);
                }
                else
                {
                    // otherwise cancelled
                }
            }

            // The config is saved whatever the dialog outcome, before any data is written.
            SaveLoggerConfig(logger.Config);

            // Collects the channels written below for a single WINS export once the whole file has
            // been processed.
            var export = new XiLogExportSiteData();
            export.Name = siteName;
            export.Notes = logger.Config.Notes;

            // Control output events are stored first, under the same resolved site name.
            if (controlOutputFile != null)
            {
                SaveControlOutputData(controlOutputFile.Data, controlOutputFile.Index, siteName);
            }

            // A null data file leaves only the config and the control output events saved.
            if (dataFile != null)
            {
                // Each data block becomes one main function plus, when the block has a footer,
                // optional minimum, maximum and totaliser functions.
                foreach (DeltaDataBlock block in dataFile.Datablocks)
                {
                    LoggingFunction total = null;
                    LoggingFunction minLog = null;
                    LoggingFunction maxLog = null;
                    // Main function for the block; its units and interval come from the block
                    // header.
                    LoggingFunction totLog = new LoggingFunction();
                    totLog.SiteName = siteName;
                    totLog.DataUnits = new DataUnitsType((DataUnitsEnum)block.Header.UnitsEnumerator.Value);

                    // The header interval code is turned into a TimeSpan; it also drives the
                    // export end time further down.
                    totLog.DataInterval = TimeIntervalClass.ToTimeSpan(block.Header.Interval);
                    LoggedDataBlock dataValues = new LoggedDataBlock(totLog);
                    // Block values are converted to doubles and start at the block's own start
                    // time.
                    totLog.AddLoggedDataBlock(
                        block.StartTime,
                        block.ConvertToDoubles(),
                        (DataUnitsEnum)block.Header.UnitsEnumerator.Value);
                    // The function type comes from the channel description stored in the block
                    // header.
                    totLog.Type = new LoggingFunctionType(block.Header.ChannelDescriptionEnum.Value);

                    LoggingFunctionEnum currentLogType = block.Header.ChannelDescriptionEnum.Value;
                    // Velocity and water level blocks are stored as averages; every other type has
                    // no readings type.
                    switch (currentLogType)
                    {
                        case LoggingFunctionEnum.Velocity:
                        case LoggingFunctionEnum.WaterLevel:
                            //differs from instantaneous  in that it has footers
                            totLog.ReadingsType = new ReadingsType(ReadingsTypeEnum.Average);
                            break;
                        default:
                            totLog.ReadingsType = new ReadingsType(ReadingsTypeEnum.None);
                            break;
                    }

                    // Name pattern "<type description> <channel>" matches the names used by the
                    // min, max and totaliser functions.
                    totLog.Name = string.Format(
                        "{0} {1}",
                        totLog.Type.Description,
                        block.Channel.ToString());

                    //has footer add max, min and totaliser 
                    if (block.HasFooter)
                    {
                        // The footer's minimum and maximum are saved as one-value daily functions
                        // that take their metadata from the main function.
                        minLog = SaveMinOrMax(block.Channel,
                            totLog,
                            block.Footer.MinValue,
                            ReadingsTypeEnum.Minimum,
                            isDoingFTPDownload);
                        maxLog = SaveMinOrMax(block.Channel,
                            totLog,
                            block.Footer.MaxValue,
                            ReadingsTypeEnum.Maximum,
                            isDoingFTPDownload);

                        //totaliser 
                        double Totaliser = block.Footer.Totaliser;
                        // A totaliser of exactly zero is not saved. Any other value is passed on
                        // with the footer's own units.
                        if (Totaliser != 0)
                            total = SaveTotaliser(
                                logger,
                                block.Channel,
                                totLog,
                                Totaliser,
                                block.Footer.TotalUnits,
                                isDoingFTPDownload);
                    }

                    // When the header gives no units, the main function falls back to the default
                    // units for its type.
                    if (totLog.DataUnits.DataUnitsEnum == DataUnitsEnum.None)
                    {
                        totLog.DataUnits = new DataUnitsType(totLog.Type.GetDefaultUnits());
                    }
                    // The four functions are written in this order. Null entries are skipped, and
                    // a database error on one is shown to the user without stopping the others.
                    foreach (LoggingFunction log in new LoggingFunction[] { totLog, maxLog, minLog, total })
                    {
                        if (log != null)
                        {
                            try
                            {
                                (Host.GetAppInfo().Database as DataBase).AddLoggingFunction(
                                    log, isDoingFTPDownload);
                            }
                            catch (Exception ex)
                            {
                                // Shows only the exception message; processing carries on with the
                                // next function.
                                Host.ErrorMessage(ex.Message);
                            }
                        }
                    }

                    // add the export data
                    var channelData = GetChannelExportData(
                        logger.Config,
                        block.Channel,
                        block.StartTime,
                        block.StartTime.AddTicks(TimeIntervalClass.ToTimeSpan(block.Header.Interval).Ticks * block.Values.Count));

                    // The export end time passed above is start plus interval times value count; a
                    // 15-minute interval with 96 values ends 24 hours after the start.
                    channelData.Average = totLog;
                    channelData.Minimum = minLog;
                    channelData.Maximum = maxLog;
                    channelData.Total = total;
                    // Export type is the header's channel description, not the readings type set
                    // on the function.
                    channelData.Type = block.Header.ChannelDescriptionEnum.Value;

                    // Blocks with no values are saved but left out of the export.
                    if (block.Values.Count > 0)
                    {
                        export.Channels.Add(channelData);
                    }
                }
                // One export call per file, covering every channel that had values.
                ExportWINS(export);

                // Each event block becomes change-of-state entries that are merged into the site's
                // existing event data when there is any.
                foreach (DeltaEventBlock block in dataFile.Eventblocks)
                {
                    // Entries collected for this block only.
                    ArrayList events = new ArrayList();
                    foreach (EventStamp eventStamp in block.EventStamps)
                    {
                        // The stamp's state goes through a byte before it becomes a
                        // ChangeOfStateEventState.
                        byte state = (byte)eventStamp.EventState;
                        // Each event time is the block start plus the stamp's offset.
                        ChangeOfStateEventEntry evt = new ChangeOfStateEventEntry(
                            block.StartTime.Add(eventStamp.Time),
                            (ChangeOfStateEventState)state,
                            "",
                            false);

                        evt.DataBlockType = block.Header.EventType.Value;
                        evt.Channel = block.Channel.ToString();
                        events.Add(evt);
                    }

                    // Existing event data is only looked up when the conflict check matched a
                    // site; otherwise a new EventData is always created.
                    EventData eventData = null;
                    if (pwObject != null)
                    {
                        // load up a data if it exists - check for extra data
                        eventData = (Host.GetAppInfo().Database as DataBase).GetEventData(pwObject);
                    }

                    // No stored event data, so a new one is built from this block's events under
                    // the resolved site name.
                    if (eventData == null)
                    {
                        // otherwise create it
                        eventData = new EventData(
                            events,
                            block.Header.EventType.Value,
                            block.Channel.ToString());

                        eventData.SiteName = siteName;
                    }
                    else
                    {
                        // already exists?
                        EventDataBlock existingBlock = eventData.GetEventDataBlock(
                            block.Header.EventType.Value,
                            block.Channel.ToString());

                        // An existing block with the same event type and channel receives only the
                        // events it does not already have, so replaying a file does not duplicate
                        // entries.
                        if (existingBlock != null)
                        {
                            // add the new events only
                            foreach (EventEntry evt in events)
                            {
                                if (!existingBlock.DoesEntryAlreadyExists(evt))
                                {
                                    existingBlock.AddEvent(evt);
                                }
                            }
                        }
                    }

                    // The block is looked up again so the header's extra values can be attached as
                    // named parameters.
                    var eventDataBlock = eventData.GetEventDataBlock(block.Header.EventType.Value, block.Channel.ToString());
                    if (eventDataBlock != null)
                    {
                        // Manual tipping keeps the height per tip, a pump keeps its active-high
                        // flag, and a bubble level keeps both flow rate and active-high; other
                        // types get no parameters.
                        switch (block.Header.EventType.Value)
                        {
                            case EventDataBlockTypes.ManualTipping:
                                eventDataBlock.AddParameter("HeightPerTip", block.Header.EventValue.ToString());
                                break;
                            case EventDataBlockTypes.Pump:
                                eventDataBlock.AddParameter("ActiveHigh", block.Header.ActiveHigh.Value.ToString());
                                break;
                            case EventDataBlockTypes.BubbleLevel:
                                eventDataBlock.AddParameter("FlowRate", block.Header.EventValue.ToString());
                                eventDataBlock.AddParameter("ActiveHigh", block.Header.ActiveHigh.Value.ToString());
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // When the event data has no block for this type and channel, a new block
                        // is added with the channel stored as an extra parameter.
                        var dataBlock = new EventDataBlock(events, block.Header.EventType.Value);
                        dataBlock.ExtraParameters.Add("Channel", block.Channel.ToString());
                        eventData.SetEventDataBlock(dataBlock);
                    }

                    (Host.GetAppInfo().Database as DataBase).AddEventData(eventData);
                }
            }
        }

        /// <summary>
        /// Saves a logger's logged data to the database.
        /// </summary>
        /// <param name="logger">The logger to save the data for.</param>
        /// <param name="smsMessage">The SMS message to save.</param>
        private void SaveLoggedData(DeltaLogger logger, DeltaSMS._10BitMessage smsMessage)
        {
            // Saves one decoded binary SMS message as a logging function, with minimum, maximum
            // and optional totaliser functions, and then exports it to WINS.
            DataBase db = Host.GetAppInfo().Database as DataBase;

            // Main function for the message; units, interval, type and values all come from the
            // decoded message.
            LoggingFunction totLog = new LoggingFunction();
            totLog.SiteName = logger.Config.SiteName;
            totLog.DataUnits = new DataUnitsType(smsMessage.ChannelUnits);
            totLog.DataInterval = TimeIntervalClass.ToTimeSpan(smsMessage.Interval);
            LoggedDataBlock dataValues = new LoggedDataBlock(totLog);
            totLog.AddLoggedDataBlock(
                smsMessage.TimeStamp,
                smsMessage.DataValues,
                smsMessage.ChannelUnits);
            // Type comes from the message's channel type; the readings type is left as None.
            totLog.Type = new LoggingFunctionType(smsMessage.ChannelType);
            totLog.ReadingsType = new ReadingsType(ReadingsTypeEnum.None);

            // Name is "<type description> <channel number>", matching the file path.
            totLog.Name = string.Format(
                "{0} {1}",
                totLog.Type.Description,
                smsMessage.ChannelNumber.ToString());

            // The config is saved before any function is written.
            SaveLoggerConfig(logger.Config);

            LoggingFunction log;

            // Minimum and maximum are taken from the main function's RangeMin and RangeMax after
            // its data block has been added, converted to float.
            log = SaveMinOrMax(
                smsMessage.ChannelNumber,
                totLog,
                Convert.ToSingle(totLog.RangeMin),
                ReadingsTypeEnum.Minimum);

            // Written again here with the FTP flag set to false.
            if (log != null)
                db.AddLoggingFunction(log, false);

            log = SaveMinOrMax(
                smsMessage.ChannelNumber,
                totLog,
                Convert.ToSingle(totLog.RangeMax),
                ReadingsTypeEnum.Maximum);

            if (log != null)
                db.AddLoggingFunction(log, false);

            // The main function is written after the min and max functions.
            db.AddLoggingFunction(totLog, false);

            // Stays null unless a code 243 message carries a totaliser, and ends up in the export
            // data either way.
            LoggingFunction totLogAll = null;

            //check for a 243 message if it has totaliser data then save the totaliser function.
            if (smsMessage.MessageCode == 243)
            {
                // Only messages that report a totaliser get one, using the units given in the
                // message.
                if (smsMessage.HasTotaliser)
                    totLogAll = SaveTotaliser(
                        logger,
                        smsMessage.ChannelNumber,
                        totLog,
                        smsMessage.TotaliserValue,
                        smsMessage.TotaliserUnits,
                        false);
            }

            // export
            DateTime endDate = new DateTime(smsMessage.TimeStamp.AddTicks(totLog.DataInterval.Ticks * smsMessage.DataValues.Length).Ticks);

            // Export covers the single channel in this message.
            XiLogExportSiteData export = new XiLogExportSiteData();
            export.Name = totLog.SiteName;
            export.Notes = logger.Config.Notes;

            // The end time is the timestamp plus interval times the number of values, the same
            // rule used for file blocks.
            XiLogExportChannelData channelData = GetChannelExportData(
                logger.Config, 
                smsMessage.ChannelNumber, 
                smsMessage.TimeStamp, 
                endDate);

            // Minimum and maximum are not attached to the export on this path; only the average
            // and the total are.
            channelData.Average = totLog;
            channelData.Total = totLogAll;
            channelData.Type = (LoggingFunctionEnum)totLog.Type;
            export.Channels.Add(channelData);

            // do the export
            ExportWINS(export);
        }

        /// <summary>
        /// Builds the WINS export record for one channel and time range, adding calibration for
        /// digital channels.
        /// </summary>
        private XiLogExportChannelData GetChannelExportData(
            DeltaConfig config,
            ChannelIndex exportIndex, 
            DateTime start, 
            DateTime end)
        {
            // Null when the config has no channel for this index; the custom name then becomes
            // empty and no calibration is added.
            Channel chanConfig = config.FindChannel(exportIndex);

            XiLogExportChannelData returnData = new XiLogExportChannelData(start, end);
            // Every export record asks for detailed time output.
            returnData.DetailedTime = true;
            returnData.Channel = exportIndex.ToString();
            // Calibration output is off by default and only switched on for digital channels
            // below.
            returnData.OutputCalibration = false;

            // Custom channel names are exported only when that option is ticked.
            if (m_Settings.ExportCustomChannelNames)
            {
                returnData.CustomDataTypeString = GetCustomChannelName(chanConfig, exportIndex);
            }
            // Digital channels export a calibration factor: sub-channel All or A uses FCALA,
            // sub-channel B uses FCALB.
            if(chanConfig is DigitalChannel)
            {
                DigitalChannel digitalChannelConfig = chanConfig as DigitalChannel;
                if (exportIndex.SubChannel == SubChannel.All || exportIndex.SubChannel == SubChannel.A)
                {
                    returnData.Calibration = Convert.ToDouble(digitalChannelConfig.DigitalCommand.FCALA.Value);
                    
                }
                else if(exportIndex.SubChannel == SubChannel.B)
                {
                    returnData.Calibration = Convert.ToDouble(digitalChannelConfig.DigitalCommand.FCALB.Value);
                }
                // Set for every digital channel, even for a sub-channel that matched neither
                // branch and so left Calibration unset.
                returnData.OutputCalibration = true;
            }
            return returnData;
        }

        /// <summary>
        /// Logs the results of the signal strength test to the database.
        /// </summary>
        /// <param name="logger">The remote logger</param>
        /// <param name="results">The test results</param>
        private void SaveSignalStrength(DeltaLogger logger, SignalStrengthResults results)
        {
            // Stores a signal strength test result as a single system event on the logger's site.
            EventData envelope = new EventData();
            ArrayList events = new ArrayList();
            // Timestamp is the result's start date plus the time of day from its start time; the
            // description is the text of the results.
            SystemEventEntry entry = new SystemEventEntry(
                results.StartDate.Value.Add(results.StartTime.Value.TimeOfDay),
                SystemEventState.RemoteTriggerPerformed,
                results.ToString());

            // Every stored test entry carries this fixed alarm message.
            entry.AlarmMsg = "Test Message";
            events.Add(entry);
            // The envelope is replaced by a system events block with an empty channel.
            envelope = new EventData(events, EventDataBlockTypes.SystemEvents, "");
            envelope.SiteName = logger.Config.SiteName;
            (Host.GetAppInfo().Database as DataBase).AddEventData(envelope);
        }

        /// <summary>
        /// Called when a logger is detected on load or on connect/disconnect.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The arguments of the event.</param>
        private void OnLoggerDetected(object sender, ConnectionChangedEventArgs e)
        {
            // Remembers that a logger was seen, so MainForm_Shown opens the panel if the main form
            // is not showing yet.
            m_ShowControlPanelOnLoad = true;
            // Once the main form is visible the panel is opened straight away.
            if (m_MainFormShown)
            {
                ShowControlPanel();
            }
        }

        /// <summary>
        /// Processes a list of sites from PrimeWeb. Finds/creates a new site per logger index and
        /// stores the data items from PrimeWeb into the database.
        /// </summary>
        /// <param name="Sites">A list of </param>
        private void ProcessSitesFromPrimeWeb(List<XilogSiteModel> Sites)
        {
            // Each PrimeWeb site is matched to a database site, a cached logger is found or built
            // for it, and every logging function that has data is stored.
            foreach (XilogSiteModel site in Sites)
            {
                DataBase db = m_Host.GetAppInfo().Database as DataBase;
                // Cached loggers are keyed by serial number.
                DeltaLogger remoteLogger = m_Manager.FindCachedLogger(site.Serial.ToString());

                //remote logger is not already cached create a new site and add it 
                PWObject pwObj = db.Manager.LookUpSerialNumberSite(site.Serial.ToString());

                if (pwObj == null)
                {
                    //no sites exist with this logger name
                    pwObj = db.Manager.FindObject(site.Sitename.ToString(), ObjectType.Site, db.RootPWObject, false);
                }

                if (pwObj == null)
                {
                    pwObj = db.Manager.FindObject(site.Serial.ToString(), ObjectType.Site, db.RootPWObject, false);
                }

                string strSiteName = site.Sitename;

                // IsLegalPWObjectName takes the name by reference. When it rejects the name, the
                // serial number is used instead.
                if (!DataBase.IsLegalPWObjectName(ref strSiteName))
                {
                    strSiteName = site.Serial.ToString();
                }

                // A new site is only added when none of the three lookups found one, and it is
                // stamped with this plugin's logger family.
                if (pwObj == null)
                {
                    //site doesnt exist add a new one here
                    //strSiteName may be "" so we need to check if its "" and if it is use the logger index instead.

                    if (strSiteName != "")
                    {
                        pwObj = db.AddPWObject(strSiteName, ObjectType.Site, db.RootPWObject);
                        pwObj.Name = strSiteName;
                    }
                    else
                    {
                        pwObj = db.AddPWObject(site.Serial.ToString(), ObjectType.Site, db.RootPWObject);
                        pwObj.Name = site.Serial.ToString();
                    }

                    pwObj.SerialNumber = site.Serial.ToString();
                    pwObj.SiteID = "";
                    pwObj.LoggerFamily = PLUGIN_ID;

                }

                // For an uncached logger the stored config is used when the site has one;
                // otherwise a minimal config with name and serial is built.
                if (remoteLogger == null)
                {
                    remoteLogger = new DeltaLogger();
                    DeltaConfig config = (DeltaConfig)db.GetConfigData(pwObj, typeof(DeltaConfig));

                    if (config == null)
                    {
                        config = new DeltaConfig();
                        config.SiteName = strSiteName;
                        config.SerialNumber = site.Serial.ToString();
                        config.LoggerInformation.SerialNumber.Value = site.Serial.ToString();
                    }

                    remoteLogger.PopulateFromExistingConfig(config);
                }

                // The config is saved and the logger cached on every run, including for loggers
                // that were already cached.
                SaveLoggerConfig(remoteLogger.Config);
                m_Manager.AddLoggerToCache(remoteLogger);
                // Posts a "<site>: received" message to the host.
                Host.Message(string.Format("{0}: {1}", pwObj.Name, Resources.String_Received));
                //each site will have multiple logging functions. For each logging repeat the process.
                foreach (LoggingFunctionModel model in site.LoggingFunctions)
                {
                    // Functions without data points are skipped, and the interval is read from the
                    // first point.
                    if (model.Data.Count > 0)
                    {
                        LoggingFunction function = new LoggingFunction();
                        function.SiteName = strSiteName;
                        function.DataUnits = new DataUnitsType((DataUnitsEnum)model.Unit);
                        // The first point's Interval is taken as a tick count.
                        function.DataInterval = new TimeSpan(model.Data[0].Interval);
                        function.Type = new LoggingFunctionType((LoggingFunctionEnum)model.DataType);
                        function.ReadingsType = new ReadingsType((ReadingsTypeEnum)model.ReadingsType);
                        var dataModel = model.Data;
                        // Under the en-US culture the timestamps are rewritten month-first before
                        // being parsed with the current culture.
                        if (Thread.CurrentThread.CurrentCulture.Name == "en-US")
                        {
                            dataModel = ConvertAllDatesToUS(model.Data);
                        }
                        // Points are grouped by calendar day, and each day becomes one data block
                        // that starts at the timestamp of the group's first point.
                        var dataGroupobjects = dataModel.GroupBy(x => Convert.ToDateTime(x.Timestamp, CultureInfo.CurrentCulture).Date);
                        foreach (var objectgroup in dataGroupobjects)
                        {
                            double[] val = objectgroup.Select(p => p.Value).ToArray();
                            function.AddLoggedDataBlock(Convert.ToDateTime(objectgroup.First().Timestamp, CultureInfo.CurrentCulture), val, function.DataUnits.DataUnitsEnum);
                        }

                        // Name is "<type description> <channel>", the same pattern used for logger
                        // data.
                        function.Name = string.Format(
                            "{0} {1}",
                            function.Type.Description,
                            model.Channel);

                        (m_Host.GetAppInfo().Database as DataBase).AddLoggingFunction(function, false);
                    }
                }
            }
        }
        /// <summary>
        /// Swaps the first two '/'-separated parts of each timestamp and copies Interval and Value
        /// unchanged into new DataModel objects.
        /// </summary>
        private List<DataModel> ConvertAllDatesToUS(List<DataModel> data)
        {
            List<DataModel> returnDate = new List<DataModel>();

            foreach (DataModel item in data)
            {
                // A timestamp needs at least three '/'-separated parts; fewer parts throw an index
                // exception.
                string[] dateParts = item.Timestamp.Split('/');
                // Parsing the second part as an int drops its leading zero: "05/07/rest" becomes
                // "7/05/rest". A non-numeric part throws.
                int value = int.Parse(dateParts[1]);
                string date = value.ToString() + "/" + dateParts[0] + "/" + dateParts[2];
                DataModel dm = new DataModel();
                dm.Interval = item.Interval;
                dm.Value = item.Value;
                dm.Timestamp = date;
                returnDate.Add(dm);
            }
            return returnDate;
        }
        /// <summary>
        /// Called when a new logger FTP file is received.
        /// </summary>
        /// <param name="details">The FTP file details received.</param>
        private void GotNewFtpFile(FTPMessage details)
        {
            // Any exception is caught and reported with the file's source name, so one bad file
            // does not stop later files.
            try
            {
                // Files are queued to the thread pool by Exec, so this lock makes them run one at
                // a time against the cache and the database.
                lock (m_FtpFileLock)
                {
                    // Files for other logger types are ignored.
                    if (details.LoggerType == FTP_NAME)
                    {
                        // The detail lines are joined into one comma-separated command with a
                        // fixed FRD entry in front, then parsed to get SiteName and SiteID.
                        FTPFileDetails detailsCommand = new FTPFileDetails("#", "d");
                        string strDetails = "dFRD=config\\details.txt,";
                        details.Details.ForEach((detail) => strDetails += detail + ",");
                        detailsCommand.Parse(strDetails);

                        // True only when the message carried detail lines; without them the site
                        // name and site ID in the parsed command are not used to name or rename
                        // the site.
                        bool foundDetailsFTP = details.Details.Count > 0;

                        DataBase db = m_Host.GetAppInfo().Database as DataBase;
                        // Cached loggers are keyed by serial number.
                        DeltaLogger ftpLogger = m_Manager.FindCachedLogger(details.SerialNumber);

                        //remote logger is not already cached create a new site and add it 
                        PWObject pwObj = db.Manager.LookUpSerialNumberSite(details.SerialNumber);

                        if (pwObj == null && foundDetailsFTP)
                        {
                            pwObj = db.Manager.FindObject(detailsCommand.SiteName.Value, ObjectType.Site, db.RootPWObject, false);
                        }

                        if (pwObj == null)
                        {
                            pwObj = db.Manager.FindObject(details.SerialNumber, ObjectType.Site, db.RootPWObject, false);
                        }

                        // Site name from the details, or the serial number when the details give
                        // none.
                        string strSiteName =
                            String.IsNullOrEmpty(detailsCommand.SiteName.Value) ?
                            details.SerialNumber :
                            detailsCommand.SiteName.Value;

                        // A new site is named from the details when there are any, otherwise after
                        // the serial number, and is stamped with this family.
                        if (pwObj == null)
                        {
                            //site doesnt exist add a new one here
                            if (foundDetailsFTP)
                            {
                                pwObj = db.AddPWObject(strSiteName, ObjectType.Site, db.RootPWObject);
                            }
                            else
                            {
                                pwObj = db.AddPWObject(details.SerialNumber, ObjectType.Site, db.RootPWObject);
                            }

                            pwObj.SerialNumber = details.SerialNumber;
                            pwObj.SiteID = foundDetailsFTP ? detailsCommand.SiteID.Value : "";
                            pwObj.Name = foundDetailsFTP ? strSiteName : details.SerialNumber;
                            pwObj.LoggerFamily = PLUGIN_ID;
                        }
                        else
                        {
                            //site exists so lets check if things need to be updated
                            string existingName = pwObj.Name;

                            // Worked out before the fields are overwritten, so it shows whether
                            // the stored serial number or site ID differs from the incoming ones.
                            bool SNSIDUpdate = pwObj.SerialNumber != details.SerialNumber || pwObj.SiteID != detailsCommand.SiteID.Value;

                            // The serial number is always updated; the site ID is only updated
                            // when details came with the file.
                            pwObj.SerialNumber = details.SerialNumber;
                            if (foundDetailsFTP)
                            {
                                pwObj.SiteID = detailsCommand.SiteID.Value;
                            }

                            // A rename is only done when details arrived and either the name
                            // differs or the serial number or site ID changed.
                            if (foundDetailsFTP && (existingName != strSiteName || SNSIDUpdate))
                            {
                                db.RenamePWObject(pwObj, strSiteName);
                            }
                        }

                        // An uncached logger is built from the stored config, or from a minimal
                        // config when the site has none.
                        if (ftpLogger == null)
                        {
                            ftpLogger = new DeltaLogger();
                            DeltaConfig config = (DeltaConfig)db.GetConfigData(pwObj, typeof(DeltaConfig));

                            if (config == null)
                            {
                                config = new DeltaConfig();
                                config.SiteName = foundDetailsFTP ? strSiteName : details.SerialNumber;
                                config.SiteID = foundDetailsFTP ? detailsCommand.SiteID.Value : "";
                                config.SerialNumber = details.SerialNumber;
                                config.LoggerInformation.SerialNumber.Value = details.SerialNumber;
                            }

                            // In order to see root files we treat them as being config/details.txt
                            // when se couldnt find them
                            ftpLogger.PopulateFromExistingConfig(config);
                        }

                        // Details in the file override the name, site ID and serial number of a
                        // logger taken from the cache.
                        if (foundDetailsFTP)
                        {
                            // Only update if we found them... otherwise we have already populated
                            // the config with the existing values
                            ftpLogger.Config.SiteName = strSiteName;
                            ftpLogger.Config.SiteID = detailsCommand.SiteID.Value;
                            ftpLogger.Config.SerialNumber = details.SerialNumber;
                            ftpLogger.Config.LoggerInformation.SerialNumber.Value = details.SerialNumber;
                        }

                        // Saved and cached before the data is handled, so the handlers below see
                        // the up-to-date config.
                        SaveLoggerConfig(ftpLogger.Config);

                        m_Manager.AddLoggerToCache(ftpLogger);
                        // Reports "<site>: <source> received" to the host.
                        Host.Message(string.Format("{0}: {1} {2}", pwObj.Name, details.Source, Resources.String_Received));

                        // Handle log data, alarms and signal strength.
                        switch (details.DataType)
                        {
                            // Log data: the bytes are copied, the file name is recorded for header
                            // error messages, the file is decoded into blocks and saved with the
                            // FTP download flag set.
                            case FTPMessage.FtpDataType.LogData:
                                ReadLogDataFile logData = new ReadLogDataFile(details.Destination);
                                List<byte> byteContent = new List<byte>();
                                byteContent.AddRange(details.ByteContent);
                                m_currentFileName = details.Source;
                                logData.SetDataBlocks(new DeltaFile(byteContent, details.Size));
                                SaveLoggedData(ftpLogger, logData, null,true);
                                break;
                            // Command responses and config files are both handled as alarm
                            // content, using the message's alarm prefix.
                            case FTPMessage.FtpDataType.CommandResponse:
                            case FTPMessage.FtpDataType.Config:
                                SaveAlarmData(details, ftpLogger, details.AlarmPrefix);
                                break;
                            // The signal strength handler is attached only while this file is
                            // processed, so results are shown as a popup and the subscription does
                            // not stay behind.
                            case FTPMessage.FtpDataType.SignalStrength:
                                List<byte> byteSignalStrength = new List<byte>();
                                byteSignalStrength.AddRange(details.ByteContent);

                                ftpLogger.SignalStrengthResults += remoteLogger_SignalStrengthResults;
                                ftpLogger.ProcessIncomingCommand(DeltaFile.BytesToString(byteSignalStrength));
                                ftpLogger.SignalStrengthResults -= remoteLogger_SignalStrengthResults;
                                break;
                            default:
                                // Other files are only processed when the source path matches the
                                // Delta config file pattern (CURRENT or NV, with an optional
                                // bracketed suffix); anything else is ignored.
                                Regex configRegex = new Regex(@"global_outbox/Delta_[0-9]+_CONFIG_(?:CURRENT|NV)(\(.+\))?.txt", RegexOptions.IgnoreCase);
                                if (configRegex.IsMatch(details.Source))
                                {
                                    // Applied as a full remote setup to the logger.
                                    ProcessRemoteSetupFTPFile(ftpLogger, details);
                                    break;
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message names the source file and the exception text.
                Host.ErrorMessage(string.Format("{0} : {1} : {2}", "FTP File Receive Error", details.Source, ex.Message));
            }
        }

        /// <summary>
        /// Parses the file as if it is a complete setup from the internet
        /// and can apply all the settings that are supported by the ftp
        /// </summary>
        /// <param name="logger">the logger that we are parsing</param>
        /// <param name="message">the ftp file message</param>
        private void ProcessRemoteSetupFTPFile(DeltaLogger logger, FTPMessage message)
        {
            // Set when the file contains a LoggerInformation command, because that means the
            // channel layout has to be rebuilt.
            bool processedChannelLayout = false;

            using (StringReader reader = new StringReader(message.Content))
            {
                string line = string.Empty;
                // Reading stops at the first empty line as well as at the end of the text, so
                // lines after a blank line are not applied.
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                {
                    // this will handle allll the commands you need including channel calibration, units etc... love it!
                    DeltaCommand command = null;

                    // Each line is applied as an incoming command, and the parsed command is
                    // handed back so its type can be checked.
                    logger.ProcessIncomingCommand(line, true, out command, false);

                    if (command is LoggerInformation)
                    {
                        // we need to ensure that we apply the channel layout 
                        processedChannelLayout = true;
                    }
                }
            }

            // hmm we need to save everything to the database
            logger.RequestSaveConfig();

            // After the layout refresh the config is saved a second time so the refreshed channels
            // are stored too.
            if (processedChannelLayout)
            {
                // err yes! Refresh the channel layout
                logger.Config.RefreshChannelLayout();
                logger.RequestSaveConfig();
            }
        }

        /// <summary>
        /// Saves an alarm from the logger.
        /// </summary>
        /// <param name="details">The FTP message details to save.</param>
        /// <param name="ftpLogger">The FTP logger that the alarm came from.</param>
        /// <param name="alarmType">
        /// The type of alarms that the item103 control in the logger is currently in.
        /// </param>
        private void SaveAlarmData(FTPMessage details, DeltaLogger ftpLogger, string alarmType)
        {
            // Raw bytes are used when present; otherwise the message's text content is parsed.
            if (details.ByteContent != null
                && details.ByteContent.Length > 0)
            {
                SaveAlarmData(details.ByteContent, ftpLogger, alarmType);
            }
            else
            {
                SaveAlarmDataString(details.Content, ftpLogger, alarmType);
            }
        }

        /// <summary>
        /// Saves an alarm from the logger.
        /// </summary>
        /// <param name="ByteMessage">The byte message.</param>
        /// <param name="a_Logger">The logger the alarm was for.</param>
        /// <param name="alarmType">
        /// The alarm type the item50 control in the logger is currently in.
        /// </param>
        private void SaveAlarmData(byte[] ByteMessage, DeltaLogger a_Logger, string alarmType)
        {
            List<byte> byteMessages = new List<byte>();
            byteMessages.AddRange(ByteMessage);

            // BytesToString takes i by reference and moves it along, so each pass of the loop
            // reads the next line ending at a carriage return or line feed.
            for (int i = 0; i < byteMessages.Count; i++ )
            {
                // Make sure it is cast to char so that buildstringfrom bytes uses char,char
                // overload. If you cast to byte it uses byte, int which is not what we want.
                // We have to split on \r and \n becuase the logger splits alarms in the file
                // eg. 
                // 10:18:55 100       Alarm: Reboot - power error\r
                // 10:19:10 42        Low Voltage\r
                // 10:19:55 80        Boot\r
                string alarmString = DeltaFile.BytesToString(byteMessages, ref i, new char[] { '\r', '\n', });
                // Each line is parsed and stored as its own alarm.
                SaveAlarmDataString(alarmString, a_Logger, alarmType);
            }
        }

        /// <summary>
        /// Parses one line as an alarm or a control output message; if it parses, the line is
        /// stored as a system event, shown to the user and exported.
        /// </summary>
        private void SaveAlarmDataString(string alarmString, DeltaLogger a_Logger, string alarmType)
        {
            //save the logger the save is async so we need to save that status before we make the db call.
            SaveLoggerConfig(a_Logger.Config);

            ArrayList events = new ArrayList();
            SystemEventEntry eventEntry = null;

            // The alarm type decides how the alarm line is parsed; the control output parser is
            // tried only when this one fails.
            AlarmMessage alarm = new AlarmMessage(alarmType);
            ControlOutputAlarm controlOutput = new ControlOutputAlarm();
            // Lines that match neither format produce no event and no message.
            if (alarm.Parse(alarmString))
            {
                eventEntry = new SystemEventEntry(alarm.AlarmDateTime, SystemEventState.Alarm, alarm.AlarmString);
                // Shown as a popup with the time written as day/month/year, followed by the alarm
                // text.
                Host.ErrorMessage(true, alarm.AlarmDateTime.ToString("dd/MM/yy HH:mm:ss") + " " + alarm.AlarmString);
            }
            else if (controlOutput.Parse(alarmString))
            {
                // Control output lines become ControlOutputFeedback events carrying the parsed
                // description.
                eventEntry = new SystemEventEntry(controlOutput.Timestamp, SystemEventState.ControlOutputFeedback, controlOutput.Description.Value);
                Host.ErrorMessage(true, controlOutput.Timestamp.ToString("dd/MM/yy HH:mm:ss") + " " + controlOutput.Description.Value);
            }

            if (eventEntry != null)
            {
				// A single-entry system events block with an empty channel, stored under the
				// logger's site name.
				events.Add(eventEntry);
                EventData systemEvents = new EventData(events, EventDataBlockTypes.SystemEvents, "");
                systemEvents.SiteName = a_Logger.Config.SiteName;
                (Host.GetAppInfo().Database as DataBase).AddEventData(systemEvents);
                // The raw line, not the parsed text, is written to the alarm export file.
                ExportAlarmData(systemEvents, alarmString);
            }
        }

        /// <summary>
        /// Saves the control output data from the logger to the database
        /// </summary>
        /// <param name="controlOutput">the message containing the control output data</param>
        /// <param name="logger">the logger associated with the control output</param>
        private void SaveControlOutputData(string controlOutput, DeltaLogger logger)
        {
        }

        /// <summary>
        /// Saves the control output data from the logger to the database
        /// </summary>
        /// <param name="controlOutput">the message containing the control output data</param>
        /// <param name="logger">the logger associated with the control output</param>
        private void SaveControlOutputData(FTPMessage controlOutput, DeltaLogger logger)
        {
        }

        /// <summary>
        /// Saves a collection of control output events from a parsed control output file.
        /// </summary>
        /// <param name="events">The events parsed.</param>
        /// <param name="outputIndex">The control output index parsed.</param>
        private void SaveControlOutputData(
            IEnumerable<ControlOutputEvent> events,
            int outputIndex,
            string siteName)
        {
            // Turns every parsed control output event into a ControlOutputFeedback system entry
            // that carries the output index and uses the event description as its alarm message.
            ArrayList outputEvents = new ArrayList();

            foreach (ControlOutputEvent evt in events)
            {
                outputEvents.Add(
                    new SystemEventEntry(
                        evt.Timestamp,
                        SystemEventState.ControlOutputFeedback,
                        outputIndex)
                    {
                        AlarmMsg = evt.Description
                    });
            }

            // Channel name for the block is the output index as a string.
            EventData output = new EventData(outputEvents, EventDataBlockTypes.SystemEvents, outputIndex.ToString());
            output.SiteName = siteName;

            (Host.GetAppInfo().Database as DataBase).AddEventData(output);
        }

        /// <summary>
        /// Handles DeltaFile header errors; the sender's text is shown with the name of the FTP
        /// file being decoded at the time.
        /// </summary>
        private void ShowErrorMessage(object sender, EventArgs e)
        {
            Host.ErrorMessage(true, string.Format("{0}\n{1}", sender.ToString(), m_currentFileName));
        }

        /// <summary>
        /// Process a new logged data internet SMS message from a remote logger.
        /// </summary>
        /// <param name="message">The message to process.</param>
        private void ProcessNewInternetSMS(InternetMessage message)
        {

            // Any exception is reported as an SMS receive error; the message is not processed any
            // further.
            try
            {
                DataBase db = m_Host.GetAppInfo().Database as DataBase;
                // The cache is searched by the international form of the phone number, but sites
                // are looked up by the message's phone number.
                DeltaLogger remoteLogger = m_Manager.FindCachedLogger(message.InternationalPhoneNumber);

                PWObject[] sites = (PWObject[])db.Manager.LookUpPhoneNumberSites(message.PhoneNumber).ToArray(typeof(PWObject));
                PWObject obj = null;

                // When several sites share the number, the first one is used.
                if (sites.Length > 0)
                {
                    obj = sites[0];
                }

                // No site for this number, so a site named after the local phone number is added,
                // together with a minimal logger for that number.
                if (obj == null)
                {
                    if (remoteLogger == null)
                    {
                        remoteLogger = new DeltaLogger();
                        DeltaConfig config = new DeltaConfig();
                        config.SiteName = message.LocalPhoneNumber;
                        config.HostBlock.PhoneNumber.Value = message.LocalPhoneNumber;
                        remoteLogger.PopulateFromExistingConfig(config);
                    }

                    obj = db.AddPWObject(message.LocalPhoneNumber, ObjectType.Site, db.RootPWObject);
                }

                // When no cached logger exists, one is built from the site's stored config and
                // added to the cache.
                if (remoteLogger == null)
                {
                    remoteLogger = new DeltaLogger();
                    remoteLogger.PopulateFromExistingConfig((DeltaConfig)db.GetConfigData((obj as PWObject), typeof(DeltaConfig)));
                    m_Manager.AddLoggerToCache(remoteLogger);
                }

                string alarm;

                // Alarm messages are stored from the raw bytes when present, otherwise from the
                // text, and nothing else is done with the message.
                if (Valmebex.Logger.DeltaSeries.Additions.DeltaSMS.IsAlarmResponse(message.Message, out alarm))
                {
                    if (message.ReceiveRawMessage != null && message.ReceiveRawMessage.Length > 0)
                    {
                        SaveAlarmData(message.ReceiveRawMessage, remoteLogger, alarm);
                    }
                    else
                    {
                        SaveAlarmDataString(message.Message, remoteLogger, alarm);
                    }
                    return;
                }

                // is it a command
                if (Valmebex.Logger.DeltaSeries.Additions.DeltaSMS.IsCommandResponse(message.Message, remoteLogger))
                {
                    remoteLogger.SignalStrengthResults += remoteLogger_SignalStrengthResults;
                    remoteLogger.ProcessIncomingCommand(message.Message);
                    remoteLogger.SignalStrengthResults -= remoteLogger_SignalStrengthResults;
                    remoteLogger.RequestSaveConfig();
                }
                else if (Valmebex.Logger.DeltaSeries.Additions.DeltaSMS.IsBinaryResponse(message.ReceiveRawMessage))
                {
                    // it's a DL10 or DL11
                    var messages = DeltaSMS.DecodeSMS(message.ReceiveRawMessage);

                    if (messages.Count > 0)
                    {
                        foreach (var smsMessage in messages)
                        {
                            // At this point we can assume that the data returned is for all of the channels?
                            string msg = string.Format("{0} {1} : {2}",
                                remoteLogger.Config.SiteName,
                                Resources.String_SMS_Message_Received,
                                smsMessage.TimeStamp.ToShortDateString()); ;

                            Host.InternetMessage(msg);

                            SaveLoggedData(remoteLogger, smsMessage);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Host.ErrorMessage(string.Format("{0} : {1}", "Internet SMS Receive Error", ex.Message));
            }
        }

        /// <summary>
        /// Called when signal strength results are sent in SMS or FTP by a remote logger.
        /// </summary>
        /// <param name="remoteLogger">The remote logger</param>
        /// <param name="signalResults">The set of results</param>
        private void remoteLogger_SignalStrengthResults(DeltaLogger remoteLogger, SignalStrengthResults signalResults)
        {
            // Results can arrive on a background thread, so the call is posted to the UI thread
            // with BeginInvoke and this pass returns straight away.
            if (Host.MainForm.InvokeRequired)
            {
                SignalResultsDelegate invoke = new SignalResultsDelegate(remoteLogger_SignalStrengthResults);

                Host.MainForm.BeginInvoke(
                    invoke,
                    new object[] { remoteLogger, signalResults });

                return;
            }

            // Text lists date and time, site name, signal percentage and a status line.
            string msg = string.Format("{0}: {1} {2}\n{3}: {4}, {5}: {6}\n{7}: {8}",
                Resources.String_Date,
                signalResults.StartDate.Value.ToShortDateString(),
                signalResults.StartTime.Value.ToShortTimeString(),
                Resources.String_SiteName, remoteLogger.Config.SiteName,
                Resources.String_SignalStrength, string.Format(Resources.String_CurrentValues_SignalString, signalResults.Percentage),
                Resources.String_Status, signalResults.GetSignalStrengthMessage());

            // Adds the text to the shared list box and shows it, so several results build up in
            // one window.
            m_SignalStrengthMessageBox.AddMsg(msg);
            m_SignalStrengthMessageBox.Show();
        }

        /// <summary>
        /// Logs manager errors to the log. These errors will disappear when the session is closed.
        /// </summary>
        /// <param name="deltaLogger">The logger the errors occurred on.</param>
        /// <param name="list">The errors reported.</param>
        private void LogErrors(DeltaLogger deltaLogger, List<EventReport> list)
        {
            // Only errors that pass the controller's filter are reported, without a popup, as
            // "<site>: <error>" lines.
            foreach (var error in DeltaControlPanelController.FilterErrors(list))
            {
                Host.ErrorMessage(false, string.Format(Resources.String_Host_ErrorMessageTitle, deltaLogger.Config.Name.SiteName, error.ReportText));
            }
        }

        /// <summary>
        /// Checks against new logger arguments to see if there is potential database conflit
        /// </summary>
        /// <param name="newLoggerArgs"></param>
        /// <returns>The save response</returns>
        public DeltaSaveResponseArgs CheckForDatabaseConflicts(NewLoggerArguments newLoggerArgs)
        {
            // Overload for callers that only need the response and not the matching site.
            PWObject obj = null;
            return CheckForDatabaseConflicts(newLoggerArgs, out obj);
        }

        /// <summary>
        /// Walks every database object and stops at the first site that matches by name, serial
        /// number or, for loggers with a modem, phone number.
        /// </summary>
        public DeltaSaveResponseArgs CheckForDatabaseConflicts(NewLoggerArguments newLoggerArgs, out PWObject matchingObject)
        {
            DataBase db = m_Host.GetAppInfo().Database as DataBase;
            DeltaSaveResponseArgs returnArgs = null;

            // The callback returns the matching site to stop the walk and returns null to
            // continue; the matching site becomes the out parameter.
            matchingObject = (PWObject)db.RecurseObjects((pwObj, userData, startAndEnd) =>
            {
                if (pwObj.DataObjectType == ObjectType.Site)
                {
                    // Name checks come first, then serial number, then phone number, and all
                    // comparisons ignore case; one site can therefore only ever give the first
                    // kind of match.
                    if (pwObj.Name.Equals(newLoggerArgs.SiteName, StringComparison.OrdinalIgnoreCase))
                    {
                        // found a site name with same identifier
                        returnArgs = new DeltaSaveResponseArgs(
                            DeltaSaveResponse.SiteNameMatch,
                            pwObj.Name);

                        // stop and return this object
                        return pwObj;
                    }
                    else if (pwObj.SerialNumber.Equals(newLoggerArgs.SerialNumber, StringComparison.OrdinalIgnoreCase))
                    {
                        // found a logger with an existing serial number
                        returnArgs = new DeltaSaveResponseArgs(
                            DeltaSaveResponse.SerialNumberMatch,
                            pwObj.Name);

                        // stop and return this object
                        return pwObj;
                    }
                    else if (newLoggerArgs.LoggerType.HasModem &&
                        pwObj.PhoneNumber.Equals(newLoggerArgs.PhoneNumber, StringComparison.OrdinalIgnoreCase))
                    {
                        // found a logger with an existing phone number
                        returnArgs = new DeltaSaveResponseArgs(
                            DeltaSaveResponse.PhoneNumberMatch,
                            pwObj.Name);

                        // stop and return this object
                        return pwObj;
                    }
                }

                return null;
            });

            if (returnArgs != null)
            {
                return returnArgs;
            }

            // No match gives Ok with an empty conflicting name, and the out parameter is then
            // whatever the walk returned, normally null.
            return new DeltaSaveResponseArgs(
                DeltaSaveResponse.Ok,
                string.Empty);
        }

        /// <summary>
        /// Gets whether or not the Internet SMS plugin is enabled.
        /// </summary>
        /// <returns>Whether or not the Internet SMS plugin is enabled.</returns>
        private bool IsInternetSMSEnabled()
        {
            // Asks the Internet SMS plugin through the host command "isinternetsmsenabled".
            PlugCmd cmd = new PlugCmd(
                this,
                "InternetSMSPlugIn",
                "isinternetsmsenabled",
                null);

            ArrayList hostResults = new ArrayList();
            // True only when the host ran the command and the first result's ArgOut is true.
            return Host.ExecuteReturn(cmd, out hostResults) &&
                (bool)(hostResults[0] as PlugCmd).ArgOut;
        }

        /// <summary>
        /// Gets an image representation of the Plugin's icon for the desired size.
        /// </summary>
        /// <param name="width">The width to draw.</param>
        /// <param name="height">The height to draw.</param>
        /// <returns>The Image version of the icon.</returns>
        private Image GetIcon(int width, int height)
        {
            System.Windows.ResourceDictionary dictionary = new System.Windows.ResourceDictionary();
            dictionary.Source = new Uri("/WPFResources/Logo.xaml", UriKind.Relative);
            object res = dictionary["XiLogPlusLogo"];

            System.Windows.Shapes.Rectangle test = new System.Windows.Shapes.Rectangle();
            test.Width = width;
            test.Height = height;           
            test.Stroke = null;
            test.Fill = System.Windows.Media.Brushes.Blue;
            test.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));
            test.Arrange(new System.Windows.Rect(0, 0, test.DesiredSize.Width, test.DesiredSize.Height));
            var outStream1 = new MemoryStream();
            var enc1 = new PngBitmapEncoder();
            var images = test.RenderToBitmap();
            var pbmp = BitmapFrame.Create(images);
            enc1.Frames.Add(pbmp);
            enc1.Save(outStream1);
            FileStream stream = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\bitmap1.bmp", FileMode.Create);

            var enc2 = new PngBitmapEncoder();
            enc2.Frames.Add(pbmp);
            enc2.Save(stream);

            stream.Close();
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(outStream1);
            bmp.Save(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\bitmap2.bmp");
            outStream1.Close();
            return new System.Drawing.Bitmap(16, 16);
        }

        /// <summary>
        /// Sends one SMS data request per interval for every gap to the site's phone number and
        /// counts the messages handed over.
        /// </summary>
        private bool SendFillGapsMessages(PWObject selectedSite, List<Gaps> selectedGaps, out int iMessagesSent)
        {
            bool result = true;
            iMessagesSent = 0;
            foreach (Gaps gap in selectedGaps)
            {
                List<string> messages = new List<string>();

                // A single command object is reused for all intervals of the gap, with only its
                // date and time changed before each message is taken.
                RetrieveSMSData cmd = new RetrieveSMSData(
                     ChannelIndex.FromString(gap.Channel),
                     "#", "d");

                // SplitToIntervals gives the start times to request; each one adds a message and
                // increases the count.
                foreach (DateTime intervalDate in gap.SplitToIntervals())
                {
                    cmd.Date.Value = intervalDate.Date;
                    cmd.Time.Value = intervalDate;
                    messages.Add(cmd.ToString());
                    iMessagesSent++;
                }

                try
                {
                    // One batch per gap; a single failed batch makes the overall result false.
                    result &= FireMessageForSMSService(messages, selectedSite.PhoneNumber);
                }
                catch
                {
                    // A thrown exception also clears the result and removes that gap's messages
                    // from the count: gaps of 3 and 2 intervals where the second send throws leave
                    // the count at 3.
                    result = false;
                    iMessagesSent -= messages.Count;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets whether the message is an expected message coming from a Delta logger.
        /// </summary>
        /// <param name="message">The message to check.</param>
        /// <returns>Whether the message is expected.</returns>
        private bool VerifyMessage(InternetMessage message)
        {
            // we check this in two ways incase we are dealing with a DL10 which doesnt
            // send decipherable text
            NewLoggerArguments args = new NewLoggerArguments();
            // A throwaway logger of this type is built only so IsCommandResponse has something to
            // test against.
            args.LoggerType = LoggerType.XiLogTypes[5];

            // check if we are a command response or binary data
            return Valmebex.Logger.DeltaSeries.Additions.DeltaSMS.IsCommandResponse(message.Message, m_Manager.CreateNewLogger(args), true) ||
                Valmebex.Logger.DeltaSeries.Additions.DeltaSMS.IsBinaryResponse(message.ReceiveRawMessage) ||
                Valmebex.Logger.DeltaSeries.Additions.DeltaSMS.IsAlarmResponse(message.Message);
        }

        /// <summary>
        /// Exports the site to the XiLog+ host format
        /// </summary>
        private void ExportToXiLogHostFormat(XiLogExportSiteData siteData, string exportLocation)
        {
        }

        /// <summary>
        /// Turns the event data into formatted text and writes a file to the alarm export
        /// directory.
        /// </summary>
        /// <param name="alarm">The alarm EventData</param>
        private void ExportAlarmData(EventData alarm, string alarmString)
        {
            // Writes the raw alarm line to a new text file in the alarm export folder, but only
            // when alarm export is on and a folder has been set.
            if (m_Settings.ExportAlarms && !string.IsNullOrEmpty(m_Settings.AlarmExportLocation))
            {
                // export the SMS file!
                string fileName = string.Empty;

                try
                {
                    // The folder is created when it is missing.
                    DirectoryInfo directory = new DirectoryInfo(m_Settings.AlarmExportLocation);
                    if (!directory.Exists)
                    {
                        // no directory lets create it
                        directory.Create();
                    }

                    FileInfo file = null;
                    int secondsCount = 0;
                    // The file name is "<site>_ddMMyyyy_hhmmss" for the current time; while that
                    // name is taken, the time moves one second later and a new name is tried, so
                    // existing files are never reused.
                    while (file == null || file.Exists)
                    {
                        DateTime exportDate = DateTime.Now.AddSeconds(secondsCount);

                        fileName = alarm.SiteName + exportDate.ToString("_ddMMyyyy_hhmmss");
                        file = new FileInfo(Path.Combine(directory.FullName, fileName));
                        secondsCount++;
                    }

                    // otherwise we need to export
                    Stream stream = null;
                    if (!file.Exists)
                    {
                        stream = file.Create();
                    }
                    else
                    {
                        stream = file.Open(FileMode.Append, FileAccess.Write);
                    }

                    // The writer closes the stream it wraps, so the file is closed when the block
                    // ends.
                    using (StreamWriter ws = new StreamWriter(stream))
                    {
                        // write the alarm
                        ws.WriteLine(alarmString);                    
                    }
                }
                catch (Exception ex)
                {
                    // The user sees the failed file name; the exception text and the inner
                    // exception are only shown in developer mode.
                    Host.ErrorMessage(string.Format(
                        Resources.String_Error_FailedToExportAlarm,
                        fileName));

                    if (ModeSwitches.IsDeveloperMode)
                    {
                        Host.ErrorMessage(ex.Message);
                        if (ex.InnerException != null)
                        {
                            Host.ErrorMessage(ex.InnerException.Message);
                        }
                    }
                }
            }
        }
        #endregion

        #region IPlugBI Members

        public string PlugID
        {
            get { return PLUGIN_ID; }
        }

        public string Name
        {
            get { return PLUGIN_NAME; }
        }

        public string Version
        {
            // Version of the assembly this class is built into.
            get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// Set by the host before Init; the other members use it to reach the database, the main
        /// form and the messaging calls.
        /// </summary>
        public IHostBI Host
        {
            get
            {
                return m_Host;
            }
            set
            {
                m_Host = value;
            }
        }



        /// <summary>
        /// Sets the plugin up: loads settings, creates the manager and subscribes its events,
        /// builds the form, and hooks database change events. The manager itself is only started
        /// later by the "postinitall" command.
        /// </summary>
        public void Init()
        {
            // Load our settings from the resource file
            m_Settings.Load();

            // The manager shares the plugin's properties object and is told whether developer mode
            // is on.
            m_Manager = new DeltaManager(
                m_Properties,
                ModeSwitches.IsDeveloperMode);

            // Manager events lead back to this class: saving configs, sending remote commands,
            // reporting errors, logger connect and disconnect, logged data, signal strength and
            // conflict checks.
            m_Manager.SaveConfig += m_Manager_SaveConfig;
            m_Manager.SendRemoteRequest += m_Manager_SendRemoteRequest;
            m_Manager.LoggerErrorsOccurred += m_Manager_LoggerErrorsOccurred;
            m_Manager.Properties.RequiresLoading += Properties_RequiresLoading;
            m_Manager.Properties.RequiresSaving += Properties_RequiresSaving;
            m_Manager.LocalLoggerDetected += m_Manager_LocalLoggerDetected;
            m_Manager.LocalLoggerDisconnected += m_Manager_LocalLoggerDisconnected;
            m_Manager.FailedToPopulateLogger += m_Manager_FailedToPopulateLogger;
            m_Manager.LoggedDataRecieved += m_Manager_LoggedDataRecieved;
            m_Manager.SignalStrengthResultsReceived += m_Manager_SignalStrengthResultsReceived;           
            m_Manager.CheckLoggerConflicts += m_Manager_CheckLoggerConflicts;
            
            // Opening the panel is put off until the main form is shown; see MainForm_Shown.
            m_Host.MainForm.Shown += MainForm_Shown;

            // The form is built here, so CreateForm later reuses it instead of creating another.
            m_Form = new DeltaUIForm(this, m_Manager);

            // Has to come after the form exists, because ApplySiteIDMask does nothing without it.
            ApplySiteIDMask();

            AttachControlPanelEvents(m_Form.ControlPanel);
            DataBase db = (DataBase)Host.GetAppInfo().Database;

            // Later changes to the mask or its enabled flag are pushed to the control panel.
            db.OnSiteIDEnabledChanged += Database_OnSiteIDEnabledChanged;
            db.OnSiteIDMaskChanged += Database_OnSiteIDMaskChanged;

            // Gives DataFetch the same database the plugin writes to.
            DataFetch.SetDatabase(db);

        }

        /// <summary>
        /// Lets sites from the host's tree be dragged onto the control panel to open them for
        /// editing.
        /// </summary>
        private void AttachControlPanelEvents(ControlPanelViewControl panel)
        {
            panel.DragOver += ControlPanel_DragOver;
            panel.Drop += ControlPanel_Drop;
        }

        /// <summary>
        /// Stops the form first and then the manager.
        /// </summary>
        public void Term()
        {
            if (m_Form != null)
            {
                m_Form.Stop();
            }

            // stop the manager
            m_Manager.Stop();         
        }

        public bool Support(string Action)
        {
            bool isSupported = false;

            return (isSupported);
        }

        private bool m_ShowControlPanelOnLoad;
        private bool m_MainFormShown;

        /// <summary>
        /// Dispatches host commands by their lower-cased name. Returns Done, which only some cases
        /// set; several cases return true directly.
        /// </summary>
        public bool Exec(PlugCmd Cmd)
        {
            bool Done = false;

            switch (Cmd.Cmd.ToLower())
            {
                case "newsiteavailable":
                    // Offers this family's name for the host's new-site list.
                    Cmd.ArgOut = Resources.String_DeltaSeries;
                    Done = true;
                    break;
                case "createnewsite":
                    // A site is only created when the first argument is this family's name; Done
                    // stays false.
                    ArrayList args = Cmd.ArgIn as ArrayList;
                    if (args != null && args[0].ToString().Equals(Resources.String_DeltaSeries))
                    {
                        DeltaUIForm form = this.m_Host.CreatePlugInForm(this, 0, null) as DeltaUIForm;
                        form.ControlPanel.Controller.OpenCreateSiteDialog();
                    }
                    break;
                case "getloggerconfig":
                    string siteName = Cmd.ArgIn as string;

                    // Returns a blank DeltaConfig only when the argument equals the plugin id.
                    if (siteName != null && siteName == PLUGIN_ID)
                    {
                        Cmd.ArgOut = new DeltaConfig();
                        Done = true;
                    }
                    break;
                case "newftpfile": // FTP Message
                    FTPMessage details = (FTPMessage)Cmd.ArgIn;

                    // process send it to our background thread in order to handle quick fire log data
                    // messages
                    ThreadPool.QueueUserWorkItem((p) =>
                    {
                        GotNewFtpFile(details);
                    });

                    break;
                case "primewebsites":

                    List<XilogSiteModel> sitesFromApi = (List<XilogSiteModel>)Cmd.ArgIn;

                    // An empty manual download shows a message box, while the automatic case below
                    // ignores an empty list silently.
                    if(sitesFromApi.Count == 0)
                    {
                        System.Windows.Forms.MessageBox.Show("No data found in sites to download");
                    }
                    else
                    {
                            ProcessSitesFromPrimeWeb(sitesFromApi);
                    }
                    
                    break;

                //For the aut download case just process the sites if there's actually data to process
                case "primewebsitesauto":

                    List<XilogSiteModel> autoSitesFromApi = (List<XilogSiteModel>)Cmd.ArgIn;

                    if(autoSitesFromApi.Count > 0)
                    {
                        ProcessSitesFromPrimeWeb(autoSitesFromApi);
                    }
                    break;

                case "newinternetsmsmessage": // InternetMessage
                    InternetMessage message = Cmd.ArgIn as InternetMessage;

                    // ArgOut tells the host whether the message belongs to this family, and the
                    // command always counts as handled.
                    if (VerifyMessage(message))
                    {
                        Cmd.ArgOut = true;
                        ProcessNewInternetSMS(message);
                    }
                    else
                    {
                        Cmd.ArgOut = false;
                    }

                    return true;
                case "postinitall":
                    // Starts the manager; of the failure results, only the USB driver failure is
                    // shown, as a list box built from the resource text split into lines.
                    DeltaManagerStartResult startResult = m_Manager.Start();
                    if (startResult != DeltaManagerStartResult.Success)
                    {
                        switch (startResult)
                        {
                            case DeltaManagerStartResult.FailedToLoadUSBDriver:
                                Valmebex.Utilities.ListMsgBox msgBox = new Valmebex.Utilities.ListMsgBox(
                                                Resources.String_Error_DriverError.Split(new string[] { Environment.NewLine },
                                                StringSplitOptions.RemoveEmptyEntries),
                                                Resources.String_Error_DriverErrorHeader);

                                msgBox.ShowDialog(Host.MainForm);
                                break;
                        }
                    }
                    break;
                case "atsmsserviceplugin":
                    // Hands this instance to the host as the AT SMS client.
                    Cmd.ArgOut = this;
                    Done = true;
                    break;
                case "remotedatabase":
                    IRemoteDatabaseServer db = Cmd.ArgIn as IRemoteDatabaseServer;

                    // Only a real remote database server is kept and registered with.
                    if (db != null)
                    {
                        m_RemoteDatabase = db;
                        m_RemoteDatabase.Register(this);
                        Done = true;
                    }
                    break;

                case "gapfillallowed": // Actually allows fill gaps
                    // Answers with the plugin id to show that gap filling is supported.
                    Cmd.ArgOut = PLUGIN_ID;
                    return true;
                case "getftpnames":
                    Cmd.ArgOut = FTP_NAME;
                    return true;
                case "fillgaps":
                    var fillGapsArgs = Cmd.ArgIn as ArrayList;
                    if (fillGapsArgs != null)
                    {
                        GapsEventArgs gaps = fillGapsArgs[0] as GapsEventArgs;
                        // Only sites of this family are filled; the send result and the message
                        // count are written back into the same arguments object.
                        if (gaps.sitePWObject != null && gaps.sitePWObject.LoggerFamily.Equals(PLUGIN_ID))
                        {
                            gaps.allMessagesSent = SendFillGapsMessages(gaps.sitePWObject, gaps.gapList, out gaps.messagesSent);
                            Cmd.ArgOut = fillGapsArgs;
                            return true;
                        }
                    }
                    break;
                case "sentpwobject":
                    // Opens the site's config for editing when the argument is a PWObject.
                    if (Cmd.ArgIn is PWObject)
                    {
                        EditObject(Cmd.ArgIn as PWObject);
                        Done = true;
                    }
                    break;
                case "checkserial":
                    // Returns the family id together with its display name.
                    Cmd.ArgOut = new object[] { PLUGIN_ID, Resources.String_DeltaSeries };
                    return true;                   
            }

            return (Done);
        }


        /// <summary>
        /// Applies the property page, then copies the mask, the mask flag and the custom name
        /// option to an existing control panel.
        /// </summary>
        public void ApplyProperties(object sender, PlugInPropertiesEventArgs e)
        {
            (e.PWTabPageControl.PropertyPageControl as DeltaPropertiesPage).ApplySettings();
            if (m_Form != null)
            {
                m_Form.ControlPanel.Controller.SiteIDMask = (Host.GetAppInfo().Database as DataBase).SiteIDMask;
                m_Form.ControlPanel.Controller.IsSiteIDMaskEnabled = (Host.GetAppInfo().Database as DataBase).IsSiteIDMaskEnabled;
                m_Form.ControlPanel.Controller.DisplayCustomWINSName = m_Settings.ExportCustomChannelNames;
            }
        }

        private delegate IPlugInForm CreateFormDelegate(int iPlugInFormID, object objData);

        /// <summary>
        /// Always runs on the UI thread: from another thread the call is repeated through Invoke
        /// and its result returned.
        /// </summary>
        public IPlugInForm CreateForm(int iPlugInFormID, object objData)
        {
            if (m_Host.MainForm.InvokeRequired)
            {
                return (IPlugInForm)m_Host.MainForm.Invoke(
                    new CreateFormDelegate(CreateForm),
                    iPlugInFormID, objData);
            }

            // The form is only built once. A config passed with the first call is turned into a
            // cached logger before the form is created, and later calls return the same form and
            // ignore the data.
            if (m_Form == null)
            {
                if (objData != null)
                {
                    DeltaLogger newLogger = m_Manager.CreateNewLogger((DeltaConfig)objData);
                    m_Manager.AddLoggerToCache(newLogger);
                }

                m_Form = new DeltaUIForm(this, m_Manager);
                AttachControlPanelEvents(m_Form.ControlPanel);
                ApplySiteIDMask();
            }

            return m_Form;
        }

        public PWTabPage[] PropertyPages
        {
            get
            {
                // A new property page wrapping the plugin's settings is built on every read.
                return new PWTabPage[]
                {
                    new PWTabPage(Resources.String_XiLogPlus + " / " + Resources.String_PrimelogPlus,
                                  this,
                                  new DeltaPropertiesPage(m_Settings)),
                };
            }
        }

        public PWStatusBarPanel[] StatusBarPanels
        {
            get
            {
                return new PWStatusBarPanel[] { };
            }
        }

        private PWToolBar[] m_Toolbars = null;
        public PWToolBar[] ToolBars
        {
            get
            {
                // Built on first read and then reused; its single button opens the control panel.
                if (m_Toolbars == null)
                {
                    m_Toolbars = new PWToolBar[1];
                    m_Toolbars[0] = new PWToolBar();
                    m_Toolbars[0].Name = "XiLog+Bar";
                    m_Toolbars[0].Items.Add(
                        new ToolStripButton
                        {
                            Image = Resources.PlusIconSmall,
                            ToolTipText = Resources.String_OpenPanel,
                        });

                    m_Toolbars[0].Items[0].Click += ToolbarButton_Click;
                }

                return m_Toolbars;
            }
        }

        private void ToolbarButton_Click(object sender, EventArgs e)
        {
            m_Host.CreatePlugInForm(this, 0, null);
        }

        private PWMenuItem m_OpenPanelMenuItem;

        public PWMenuItem[] MenuItems
        {
            get
            {
                // The menu item is created on first read and then reused.
                if (m_OpenPanelMenuItem == null)
                {
                    m_OpenPanelMenuItem = new PWMenuItem(
                       Resources.String_OpenPanel,
                       Host.GetAppInfo().DevicesHeader,
                       this,
                       OpenWindowMenu_Clicked);
                }

                return new PWMenuItem[]
                {
                    m_OpenPanelMenuItem
                };
            }
        }

        public PWContextMenuItem[] ContextMenuItems(string a_strLoggerFamily, PWObject objPWObject)
        {
            string strLoggerFamily = objPWObject.LoggerFamily;

            // Only this family's sites get the "edit logger" entry; for other families null is
            // returned.
            if (a_strLoggerFamily == PLUGIN_ID)
            {
                return new PWContextMenuItem[] {
                    new PWContextMenuItem(
                        Resources.String_ConnectedLoggers_EditLogger,
                        ObjectType.Site,
                        this)
                    };
            }

            return null;
        }

        /// <summary>
        /// Marks the main form as shown and, if a logger was detected before that, opens the panel.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            m_MainFormShown = true;
            if (m_ShowControlPanelOnLoad)
            {
                ShowControlPanel(); // kick off the UI process

                // When no logger is selected yet and loggers are listed, the first attached logger
                // is selected.
                if (!m_Form.ControlPanel.Controller.ControlPanelViewModel.HasSelectedLogger && (m_Form.ControlPanel.Controller.ControlPanelViewModel.Loggers.Count > 0))
                {
                    // select the first logger
                    m_Form.ControlPanel.Controller.SelectLogger(m_Manager.AttachedLoggers[0]);
                }
            }
        }

        private void m_Manager_CheckLoggerConflicts(object sender, CheckConflictsEventArgs e)
        {
            // Answers the manager's conflict question with the database check.
            e.Response = CheckForDatabaseConflicts(e.NewLoggerArguments);
        }

        private void m_Manager_LoggerErrorsOccurred(object sender, ErrorEventArgs e)
        {
            // Manager errors go to the host's error log.
            LogErrors(e.Logger, e.Errors);
        }

        private void OpenWindowMenu_Clicked(object sender, EventArgs e)
        {
            m_Host.CreatePlugInForm(this, 0, null);
        }

        private void Properties_RequiresSaving(PluginProperties sender)
        {
        }

        private void Properties_RequiresLoading(PluginProperties sender)
        {
        }

        private void m_Manager_LocalLoggerDisconnected(object sender, ConnectionChangedEventArgs e)
        {

        }

        private void m_Manager_LocalLoggerDetected(object sender, ConnectionChangedEventArgs e)
        {
            // Detection events are marshalled with a synchronous Invoke, so the manager waits
            // until the UI has handled them.
            if (Host.MainForm.InvokeRequired)
            {
                Host.MainForm.Invoke(new LoggerConnectedDelegate(OnLoggerDetected), sender, e);
            }
            else
            {
                OnLoggerDetected(sender, e);
            }
            
        }

        private delegate void ShowControlPanelDelegate();

        /// <summary>
        /// Unlike detection, opening the panel from a background thread is posted asynchronously.
        /// </summary>
        private void ShowControlPanel()
        {
            if (Host.MainForm.InvokeRequired)
            {
                Host.MainForm.BeginInvoke(new ShowControlPanelDelegate(ShowControlPanel));
                return;
            }

            Host.CreatePlugInForm(this, 0, null);
        }

        /// <summary>
        /// Loads the site's stored config; only a Delta config opens the panel and starts editing.
        /// </summary>
        public void EditObject(PWObject pwObj)
        {
            DeltaConfig config = (m_Host.GetAppInfo().Database as DataBase).GetConfigData(pwObj, true) as DeltaConfig;

            if (config != null)
            {
                m_Host.CreatePlugInForm(this, 0, null);
                EditConfig(config);
            }
        }

        /// <summary>
        /// Marshalled to the UI thread; the errors dialog is only shown when this call is the one
        /// that creates the form.
        /// </summary>
        private void m_Manager_FailedToPopulateLogger(object sender, ErrorEventArgs e)
        {
            if (Host.MainForm.InvokeRequired)
            {
                Host.MainForm.BeginInvoke(new EventReportDelegate(m_Manager_FailedToPopulateLogger), sender, e);
                return;
            }

            bool firstForm = (m_Form == null);
            Host.CreatePlugInForm(this, 0, null);

            // check if this is the first time creating the form
            if (firstForm)
            {
                m_Form.DisplayErrorsOccurredDialog(sender as DeltaLogger, e.Errors);
            }
        }

        private delegate void SignalResultsDelegate(DeltaLogger remoteLogger, SignalStrengthResults signalResults);

        private void m_Manager_SignalStrengthResultsReceived(object sender, SignalStrengthResultsEventArgs e)
        {
            // Manager signal strength results are stored as events, not shown as a popup.
            SaveSignalStrength(e.Logger, e.Results);
        }

        /// <summary>
        /// Configs saved by the manager go through the same serial, site ID and phone normalisation
        /// as every other save.
        /// </summary>
        private void m_Manager_SaveConfig(object sender, ConfigEventArgs e)
        {
            SaveLoggerConfig(e.Config);
        }

        /// <summary>
        /// Sends manager commands to a remote logger by the requested method and reports success in
        /// e.Success.
        /// </summary>
        private void m_Manager_SendRemoteRequest(object sender, SendCommandsRemoteEventArgs e)
        {
            // Asked on every request, whichever communication method is used.
            bool internetSMSPluginEnabled = IsInternetSMSEnabled();

            switch (e.CommsMethod)
            {
                // This method sends the commands as FTP messages, and does nothing when the logger
                // has no serial number, leaving e.Success untouched.
                case CommunicationMethod.Serial:
                    // if we dont have a valid serial number just drop out
                    if (string.IsNullOrEmpty(e.Logger.Config.SerialNumber))
                    {
                        return;
                    }

                    // construct list of messages first to FTP
                    List<FTPMessage> messages = new List<FTPMessage>();
                    foreach (string command in e.Commands)
                    {
                        // get the messages
                        messages.Add(new FTPMessage(e.Logger.Config.SerialNumber, command, FTP_NAME));
                    }

                    try
                    {
                        // Address and credentials come from the event when given, otherwise from
                        // the logger's FTP configuration.
                        object[] args = new object[]
                        {
                        e.FTPAddress ?? new Uri("ftp://" + e.Logger.Config.FTPConfiguration.FTPServerUrl.Value),
                        e.FTPCredentials ?? new NetworkCredential(
                            e.Logger.Config.FTPConfiguration.Username.Value,
                            e.Logger.Config.FTPConfiguration.Password.Value),
                        FTP_NAME,
                        messages,
                        };

                        PlugCmd cmd = new PlugCmd(
                            this,
                            "FTP Manager",
                            "sendmessages",
                            args);

                        // The FTP manager plugin does the sending; any exception while building or
                        // sending counts as a failure.
                        e.Success = Host.Execute(cmd);
                    }
                    catch (Exception)
                    {
                        e.Success = false;
                    }

                    break;
                // SMS goes through the Internet SMS plugin when it is enabled, otherwise through
                // this class's AT SMS event.
                case CommunicationMethod.SMS:

                    if (internetSMSPluginEnabled)
                    {
                        List<SMSTextMessage> smsMessages = new List<SMSTextMessage>();
                        foreach (string command in e.Commands)
                        {
                            // get the messages
                            smsMessages.Add(new SMSTextMessage(e.Logger.Config.PhoneNumber, command));
                        }

                        PlugCmd cmd = new PlugCmd(
                            this,
                            "InternetSMSPlugIn",
                            "sendmessages",
                            smsMessages);

                        e.Success = Host.Execute(cmd);
                    }
                    else
                    {
                        // otherwise we fire direct up to the sms plugin via the AT Service
                        e.Success = FireMessageForSMSService(e.Commands, e.Logger.Config.PhoneNumber);
                    }
                    break;
                default:
                    break; // nothing to do
            }
        }

        private void m_Manager_LoggedDataRecieved(object sender, LoggedDataReceivedEventArgs e)
        {
            // Data read from a connected logger is saved without the FTP download flag.
            SaveLoggedData(e.Logger, e.DataFile, e.ControlOutputData);
        }

        /// <summary>
        /// A dropped site opens for editing only when its stored config is a Delta config.
        /// </summary>
        private void ControlPanel_Drop(object sender, System.Windows.DragEventArgs e)
        {
            PWObject objPWObject = (PWObject)e.Data.GetData(typeof(PWObject));
            if (objPWObject != null)
            {
                LoggerConfig loggerConfig = (m_Host.GetAppInfo().Database as DataBase).GetConfigData(objPWObject, true);

                if (loggerConfig is DeltaConfig)
                {
                    EditConfig((DeltaConfig)loggerConfig);
                }
            }
        }

        private void ControlPanel_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            // Only sites of this family are accepted, shown as a link; every other drag is
            // refused. Both cases mark the event handled.
            if (e.Data.GetDataPresent(typeof(PWObject)) &&
                ((PWObject)e.Data.GetData(typeof(PWObject))).LoggerFamily == PLUGIN_ID)
            {
                e.Effects = System.Windows.DragDropEffects.Link;
                e.Handled = true;
            }
            else
            {
                e.Effects = System.Windows.DragDropEffects.None;
                e.Handled = true;
            }
        }

        private void Database_OnSiteIDMaskChanged(object sender, SiteIDMaskChangedEventArgs e)
        {
            // Mask or enabled-flag changes in the database are re-applied to the control panel.
            ApplySiteIDMask();
        }

        private void Database_OnSiteIDEnabledChanged(object sender, EventArgs e)
        {
            ApplySiteIDMask();
        }
        #endregion

        #region IATSMSClient Members

        /// <summary>
        /// Accepts text starting with "d" or any message the binary check recognises.
        /// </summary>
        public bool CanProcessSMSMessage(string message)
        {
            if (message.StartsWith("d"))
            {
                return true;
            }
            else if (DeltaSMS.IsBinaryResponse(message))
            {
                return true;
            }

            return false;
        }

        public bool IsSendMessage(string message)
        {
            // Messages starting with "#" count as outgoing; the check ignores case.
            return message.StartsWith("#", StringComparison.InvariantCultureIgnoreCase);
        }

        public bool IsBinary(byte[] message)
        {
            return DeltaSMS.IsBinaryResponse(message);
        }

        /// <summary>
        /// Static, so every instance shares this lock and incoming SMS messages are processed one
        /// at a time.
        /// </summary>
        private static object m_Lock = new object();

        /// <summary>
        /// Turns an incoming SMS into an InternetMessage and processes it, returning true when
        /// handled and false on shutdown or when an exception escapes.
        /// </summary>
        public bool ProcessSMSMessage(string id, string phoneNumber, byte[] bytesMessage, DateTime dt)
        {
            try
            {
                lock (m_Lock)
                {
                    if (!m_Shutdown)
                    {
                        InternetMessage message = null;

                        if (IsBinary(bytesMessage))
                        {
                            // Binary payloads are carried as a hex string, with the raw bytes kept
                            // alongside for decoding.
                            message = new InternetMessage(dt, phoneNumber, DeltaSMS.ConvertBytesToHexString(bytesMessage));
                            message.ReceiveRawMessage = bytesMessage;
                            ProcessNewInternetSMS(message);

                            return true;
                        }
                        else
                        {
                            // Text payloads map each byte to one character; the raw bytes are kept
                            // as well.
                            message = new InternetMessage(dt, phoneNumber, ByteArrayToString(bytesMessage));
                            message.ReceiveRawMessage = bytesMessage;
                            ProcessNewInternetSMS(message);
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        public bool ConnectedToServer
        {
            // True when something has subscribed to SendMessage.
            get { return SendMessage != null; }
        }

        public string GetSMSType()
        {
            return PLUGIN_NAME;
        }

        public event EventHandler<SendMessageEventArgs> SendMessage;


        /// <summary>
        /// Sends one batch of messages to a single number through SendMessage subscribers and
        /// returns the success flag they set.
        /// </summary>
        public bool FireMessageForSMSService(IEnumerable<string> messages, string phoneNumber)
        {
            if (SendMessage != null)
            {
                List<SendMessageEventArgs.MessageDetail> outgoingMessages = new List<SendMessageEventArgs.MessageDetail>();
                foreach (string message in messages)
                {
                    outgoingMessages.Add(new SendMessageEventArgs.MessageDetail
                    {
                        Message = message,
                        PhoneNumber = phoneNumber,
                    });
                }

                SendMessageEventArgs args = new SendMessageEventArgs(
                    outgoingMessages,
                    PLUGIN_NAME);

                // Handlers run synchronously here, so args.Success already holds their result when
                // it is read.
                SendMessage.Invoke(this, args);

                return args.Success;
            }

            // Without subscribers nothing is sent and the result is false.
            return false;
        }
        #endregion

        /// <summary>
        /// This method converts a byte array to a string
        /// </summary>
        /// <param name="arBuffer">The byte array to convert</param>
        /// <returns>The string representation of the byte array</returns>
        public static string ByteArrayToString(byte[] arBuffer)
        {
            // Each byte becomes the character with the same code, with no text decoding: 0x41
            // gives 'A' and bytes above 0x7F become characters U+0080 to U+00FF.
            StringBuilder Output = new StringBuilder();
            foreach (byte current in arBuffer)
                Output.Append((char)current);

            return (Output.ToString());
        }

        #region IRemoteDatabaseClient Members

        string IRemoteDatabaseClient.LoggerFamily
        {
            // The remote database server matches this value against the logger family.
            get { return PLUGIN_ID; }
        }

        bool IRemoteDatabaseClient.Program(System.Xml.XmlDocument doc, bool programLocal)
        {
            // Loads the logger config from XML, opens the panel and starts editing; returns false
            // when the XML does not load.
            DeltaConfig config = new DeltaConfig();
            if (config.LoadXMLData(doc))
            {
                m_Host.CreatePlugInForm(this, 0, null);
                EditConfig(config);
                return true;
            }

            return false;
        }

        bool IRemoteDatabaseClient.Readback(XmlDocument doc, bool programLocal)
        {
            // Readback does exactly what Program does.
            return ((IRemoteDatabaseClient)this).Program(doc, programLocal);
        }

        #endregion
    }
}
