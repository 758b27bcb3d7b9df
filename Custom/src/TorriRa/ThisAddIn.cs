/*
 * Runs the Outlook add-in. On startup it prepares a per-user data folder, reads the INI
 * configuration, and builds the logger, SQLite adapter, forms and ribbon state from it. A timer
 * then runs Timer_Elapsed, which rechecks the connection and restarts each background task once
 * its previous run has finished. InternalStartup attaches the Startup and Shutdown handlers;
 * FinishInitialization calls it before OnStartup. One cancellation token is shared: shutdown
 * cancels it, Timer_Elapsed checks it, and updateRibbon passes it on.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Custom.Controls;
using Custom.Ribbon;
using Custom.Utils;
using Custom.Utils.Sqlite;
using Custom.WebApi;
using Microsoft.Office.Interop.Outlook;
using NLog;
using TorriRa.Helper;
using Timer = System.Timers.Timer;

namespace TorriRa
{
    public sealed partial class ThisAddIn
    {
        private CustomRibbon m_CustomRibbon;
        private ArchiveViewerForm m_ArchiveForm;
        private ConfigForm m_ConfigForm;
        private Timer m_Timer;
        /// <summary>
        /// Lives as long as the add-in and is cancelled only in ThisAddIn_Shutdown, after which
        /// Timer_Elapsed starts no more work.
        /// </summary>
        private readonly CancellationTokenSource m_Cancellation = new CancellationTokenSource();
        /// <summary>
        /// Each field keeps the last run of its task, so isDone can stop a second run from starting
        /// while one is still going.
        /// </summary>
        private Task m_BlackWhiteListTask, m_SendReportTask, m_RequestSpamReportTask;
        private string m_DataPath;

        public Logger Logger { get; private set; }
        public CustomRibbon GetCustomRibbon { get { return m_CustomRibbon; } }
        public bool IsConnected { get; private set; }
        public ArchiveViewerForm GetArchiveForm { get { return m_ArchiveForm; } }
        public ConfigForm GetConfigForm { get { return m_ConfigForm; } }
        /// <summary>
        /// Built from m_DataPath, so it only works after ThisAddIn_Startup has set that field;
        /// before then Path.Combine gets null and throws.
        /// </summary>
        public string GetSqlitePath { get { return Path.Combine(m_DataPath, "queue.sqlite"); } }
        public CustomSqliteAdapter SqliteAdapter { get; private set; }

        /// <summary>
        /// Tasks started earlier keep the form instance they were given; only later calls see the
        /// new one.
        /// </summary>
        public void ResetArchive()
        {
            m_ArchiveForm = new ArchiveViewerForm(Logger);
        }

        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            // ThisAddIn_Startup calls methods on m_CustomRibbon, so it depends on this object
            // already existing.
            m_CustomRibbon = new CustomRibbon();
            return m_CustomRibbon;
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // INI, logs and the offline queue live in the user's application data.
            m_DataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Custom");
            // CreateDirectory does nothing when the folder already exists, so it is safe to run on
            // every start.
            Directory.CreateDirectory(m_DataPath);
            // Must come first: the logger level, API timeout and timer interval below are all read
            // from ConfigData.
            ConfigWrapper.Init(Path.Combine(m_DataPath, "config.ini"), null);
            Logger = AddInFunctions.CreateLoggerInstance(Path.Combine(m_DataPath, "logs"), ConfigWrapper.ConfigData.Logger.Level);
            SqliteAdapter = new CustomSqliteAdapter(GetSqlitePath);
            WebApiWrapper.ApiHandler.Timeout = ConfigWrapper.ConfigData.Api.Timeout;

            m_ConfigForm = new ConfigForm(Logger);
            m_ConfigForm.ResetRibbon += ConfigForm_ResetRibbon;
            // Comes after the logger is created, because ArchiveViewerForm receives Logger.
            ResetArchive();

            m_CustomRibbon.setLogger(Logger);
            m_CustomRibbon.SetAttributesVisibility(null);
            // When the add-in starts offline, no ribbon update happens here; the first timer tick
            // that finds a connection runs it instead.
            IsConnected = AddInFunctions.CheckState();
            if (IsConnected)
            {
                updateRibbon();
            }

            m_Timer = AddInFunctions.CreateTimerInstance(ConfigWrapper.ConfigData.Timer.Interval);
            m_Timer.Elapsed += Timer_Elapsed;
            Application.Inspectors.NewInspector += Inspectors_NewInspector;
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            // The timer is stopped before cancelling, so that no new tick begins while the token
            // is being cancelled.
            m_Timer.Stop();
            m_Cancellation.Cancel();
        }

        private void ConfigForm_ResetRibbon(object sender, ResetRibbonEventArgs e)
        {
            // The archive form is set to logged out before the ribbon update runs.
            m_ArchiveForm.IsLoggedIn = false;
            updateRibbon();
        }

        private void updateRibbon()
        {
            AddInFunctions.UpdateRibbonTask(m_ArchiveForm, m_ConfigForm, m_CustomRibbon, m_Cancellation.Token);
        }

        /// <summary>
        /// Refreshes the connection state; online, logs in after being offline and sends the queue.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Example: a tick that was offline and is now online gives wasConnected false and
            // IsConnected true, so the ribbon is updated once; while the connection stays up,
            // later ticks skip that step.
            var wasConnected = IsConnected;
            IsConnected = AddInFunctions.CheckState();
            if (!IsConnected || m_Cancellation.IsCancellationRequested)
                return;
            if (!wasConnected)
            {
                updateRibbon();
            }

            // Fetched once per tick and shared by all three tasks started below.
            var owner = AddInFunctions.GetWindowOwner(Application);
            if (isDone(m_BlackWhiteListTask))
                m_BlackWhiteListTask = AddInFunctions.BlackWhiteListTask(m_ArchiveForm, SqliteAdapter, owner);
            if (isDone(m_SendReportTask))
                m_SendReportTask = AddInFunctions.SendReportTask(GetSqlitePath, SqliteAdapter, Application.Session, Logger, owner);
            if (isDone(m_RequestSpamReportTask))
                m_RequestSpamReportTask = AddInFunctions.RequestSpamReportTask(m_ArchiveForm, SqliteAdapter, owner);
        }

        private static bool isDone(Task task)
        {
            // A null task has never been started, so it counts as done; a task that faulted or was
            // cancelled also reports IsCompleted and is started again.
            return task == null || task.IsCompleted;
        }

        private void Inspectors_NewInspector(Inspector inspector)
        {
            new InspectorWrapper(inspector);
        }

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion
    }
}
