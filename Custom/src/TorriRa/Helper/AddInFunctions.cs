/*
 * Static helpers for an Outlook add-in: a connectivity check, an NLog file logger, a running
 * timer, background tasks that take queued work from a SQLite store and submit it through
 * WebApiWrapper, helpers for named MAPI properties on mail items, and shared error dialogs. Each
 * queue task takes its pending rows from CustomSqliteAdapter.GetAndDeleteList and processes them.
 * When a step fails and the user picks retry, the task writes the work back with Insert so a later
 * run picks it up. UpdateRibbonTask logs in if needed and fetches add-in settings, then a
 * continuation applies them to the ribbon and the archive form. Failed web calls go through
 * HandleErrorWithQuestionAndAction, which builds its text with CreateErrorText and GetErrorText.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Custom.Controls;
using Custom.Controls.Helper;
using Custom.Ribbon;
using Custom.Utils;
using Custom.Utils.Enumeration;
using Custom.Utils.Sqlite;
using Custom.Utils.Sqlite.Models;
using Custom.WebApi;
using Custom.WebApi.AddMailBlackWhiteListEntry;
using Custom.WebApi.Internal.GetEmailClientAddinSettings;
using Custom.WebApi.Login;
using Custom.WebApi.ReleaseSpamReport;
using NLog;
using NLog.Config;
using NLog.Targets;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;
using Task = System.Threading.Tasks.Task;
using Timer = System.Timers.Timer;

namespace TorriRa.Helper
{
    internal class AddInFunctions
    {
        #region Functions

        /// <summary>
        /// Returns the result of WinApi.InternetGetConnectedState; the connection-state flags it
        /// fills are discarded, so callers learn only whether a connection was reported.
        /// </summary>
        internal static bool CheckState()
        {
            WinApi.InternetConnectionState_e state = 0;

            return WinApi.InternetGetConnectedState(ref state, 0);
        }

        /// <summary>
        /// Builds a file logger under loggerPath, creating the directory first, and installs it as
        /// the process-wide NLog configuration. Each call replaces LogManager.Configuration, so
        /// loggers obtained from NLog afterwards write with the latest level and folder.
        /// </summary>
        internal static Logger CreateLoggerInstance(string loggerPath, string minLogLevel = "debug")
        {
            //Logger Settings
            if (!Directory.Exists(loggerPath))
            {
                Directory.CreateDirectory(loggerPath);
            }

            var logConfig = new LoggingConfiguration();
            // Rolls the active file into a zip archive once it passes 1048576 bytes (1024 × 1024);
            // archive names get a date plus a sequence number in place of {#}.
            var logTarget = new FileTarget
            {
                ArchiveAboveSize = 1048576,
                ArchiveFileName = Path.Combine(loggerPath, "logger.{#}.txt.zip"),
                ArchiveNumbering = ArchiveNumberingMode.DateAndSequence,
                EnableArchiveFileCompression = true
            };

            logConfig.AddTarget("file", logTarget);

            // Each line holds the timestamp to the millisecond, the level name and the message;
            // the colons in the time format are escaped so NLog does not read them as layout
            // option separators.
            const string layout = "${Date:format=yyyy.MM.dd HH\\:mm\\:ss.fff} ${level} ${message}";

            logTarget.Layout = layout;
            logTarget.FileName = Path.Combine(loggerPath, "logger.txt");

            //Default set to the least Verbose one
            var logLevel = LogLevel.Fatal;

            // The match is exact and case-sensitive: "debug" gives Debug, "info" gives Info and
            // "fatal" gives Fatal. "error", "release", null and any other text such as "Debug" all
            // give Error. Every path assigns, so the Fatal start value is always replaced.
            switch (minLogLevel)
            {
                case "debug":
                    logLevel = LogLevel.Debug;
                    break;
                case "info":
                    logLevel = LogLevel.Info;
                    break;
                case "error":
                    logLevel = LogLevel.Error;
                    break;
                case "fatal":
                    logLevel = LogLevel.Fatal;
                    break;
                case "release": //Default for release
                    logLevel = LogLevel.Error;
                    break;
                default: //Default for release
                    logLevel = LogLevel.Error;
                    break;
            }

            // "*" applies the rule to every logger name at logLevel and above; for example, "info"
            // lets Info, Warn, Error and Fatal through but drops Debug and Trace.
            var logRule = new LoggingRule("*", logLevel, logTarget);

            logConfig.LoggingRules.Add(logRule);

            LogManager.Configuration = logConfig;

            return LogManager.GetLogger("CustomLoggerInstance");
        }

        /// <summary>
        /// Returns a timer that is already running and, with the default AutoReset, fires
        /// repeatedly. The interval is in milliseconds and must be positive, since the Interval
        /// setter rejects zero or less. No Elapsed handler is attached here, so the caller must add
        /// one.
        /// </summary>
        internal static Timer CreateTimerInstance(double interval)
        {
            //Configuration Configuration Save Timer Settings
            var timer = new Timer {Interval = interval, Enabled = true};

            timer.Start();

            return timer;
        }

        /// <summary>
        ///     Create the task who performs the submission of black and white listing.
        /// </summary>
        /// <param name="frmArchive">The instance of <see cref="ArchiveViewerForm" /> used for gathering an extended login state.</param>
        /// <param name="sqliteAdapter">The instance of <see cref="CustomSqliteAdapter" /> used for accessing the "List" type of <see cref="ISqliteModel" />.</param>
        /// <param name="windowOwner">The instance of <see cref="OfficeWin32Window" /> used for window ownership.</param>
        /// <returns>The instance of <see cref="Task" />.</returns>
        internal static Task BlackWhiteListTask(ArchiveViewerForm frmArchive, CustomSqliteAdapter sqliteAdapter,
            OfficeWin32Window windowOwner)
        {
            // The whole submission runs on a pool thread, so the message boxes below are shown
            // from that thread with windowOwner as their parent.
            return Task.Factory.StartNew(() =>
            {
                if (frmArchive != null)
                {
                    // Nothing is read from the store while logged out, so queued entries wait
                    // until a later run finds the login state set.
                    if (frmArchive.IsLoggedIn)
                    {
                        // This code writes the returned rows back only through the retry action
                        // below; every other outcome leaves them out of the store.
                        var lstListItem = sqliteAdapter.GetAndDeleteList<ListItem>();

                        if ((lstListItem != null) && (lstListItem.Count() > 0))
                        {
                            string[] addresses = null;
                            var outError = string.Empty;
                            var completedSuccessMessage = string.Empty;
                            var title = string.Empty;
                            var ec = ErrorCode.WhiteList;

                            foreach (var item in lstListItem)
                            {
                                // Each row holds a semicolon-separated address list; "a@x;;b@y;"
                                // splits into two entries because empty pieces are dropped.
                                addresses = item.Addresses.Split(new [] {';'}, StringSplitOptions.RemoveEmptyEntries);

                                BlackWhiteListType blackWhiteListType;

                                // An unknown list type is sent as a blacklist request with the
                                // BlackList error code.
                                switch ((ListItemType) item.ListItemType)
                                {
                                    case ListItemType.Blacklist:
                                        title = Translation.btnBlackList_Title;
                                        completedSuccessMessage = Translation.Report_Question_Complete_Success_Blacklist;
                                        blackWhiteListType = BlackWhiteListType.Blacklist;
                                        ec = ErrorCode.BlackList;
                                        break;

                                    case ListItemType.Whitelist:
                                        title = Translation.btnWhiteList_Title;
                                        completedSuccessMessage = Translation.Report_Question_Complete_Success_Whitelist;
                                        blackWhiteListType = BlackWhiteListType.Whitelist;
                                        ec = ErrorCode.WhiteList;
                                        break;

                                    default:
                                        blackWhiteListType = BlackWhiteListType.Blacklist;
                                        ec = ErrorCode.BlackList;
                                        break;
                                }

                                // Sanity
                                if (frmArchive == null)
                                {
                                    continue;
                                }
                                
                                // Stays true only if every address call succeeds; a row whose list
                                // splits into no addresses counts as fully processed and shows the
                                // success box.
                                var bAllProcessed = true;

                                AddMailBlackWhiteListEntryResponse resp = null;

                                // Each address is sent in its own call with Domain scope. A
                                // success nulls its slot, and the first failure stops the loop.
                                // With [a, b, c] where b fails, a becomes null while b and c
                                // remain for the retry.
                                for (var i = 0; i < addresses.Length; i++)
                                {
                                    if (WebApiWrapper.DoBlackWhiteList(addresses[i], blackWhiteListType, (int)BlackWhiteListScope.Domain, out resp,
                                            out outError))
                                    {
                                        addresses[i] = null;
                                    }
                                    else
                                    {
                                        bAllProcessed = false;

                                        break;
                                    }
                                }

                                // The success box appears once per list row, not once per address.
                                if (bAllProcessed)
                                {
                                    MessageBox.Show(windowOwner, completedSuccessMessage, title, MessageBoxButtons.OK,
                                        MessageBoxIcon.Asterisk);
                                }
                                else
                                {
                                    // The action runs synchronously inside
                                    // HandleErrorWithQuestionAndAction and only if the user picks
                                    // Retry. It therefore still sees this row's addresses before
                                    // the next iteration reassigns the shared array. It queues the
                                    // unsent addresses, for example "b;c", as a new row of the
                                    // same type instead of resending them now.
                                    HandleErrorWithQuestionAndAction(windowOwner, ec, resp.response, true, () =>
                                    {
                                        var lstAddresses =
                                            addresses.Where(x => !string.IsNullOrEmpty(x)).ToArray();

                                        var listItem = new ListItem
                                        {
                                            Addresses = string.Join(";", lstAddresses),
                                            ListItemType = item.ListItemType
                                        };

                                        listItem.Id = sqliteAdapter.Insert<int>(listItem);
                                    });
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Create the task who performs the submission of report.
        /// </summary>
        /// <param name="sqlitePath">The physical path of the SQLite.</param>
        /// <param name="sqliteAdapter">The instance of <see cref="CustomSqliteAdapter" /> used for accessing the "Report" type of <see cref="ISqliteModel" />.</param>
        /// <param name="session">The instance of <see cref="Microsoft.Office.Interop.Outlook.NameSpace" /> used for for accessing an <see cref="ReportItem" /></param>
        /// <param name="logger">The instance of <see cref="Logger" /> used log events.</param>
        /// <param name="windowOwner">The instance of <see cref="OfficeWin32Window" /> used for window ownership.</param>
        /// <returns>The instance of <see cref="Task" />.</returns>
        internal static Task SendReportTask(string sqlitePath, CustomSqliteAdapter sqliteAdapter,
            Microsoft.Office.Interop.Outlook.NameSpace session, Logger logger, OfficeWin32Window windowOwner)
        {
            // Unlike the other queue tasks, this one does not check a login state: each queued
            // report is a stored .msg that Outlook itself sends through session.
            return Task.Factory.StartNew(() =>
            {
                var lstReportItem = sqliteAdapter.GetAndDeleteList<ReportItem>();

                // A null or empty result ends the task without touching the file system.
                if ((lstReportItem != null) && (lstReportItem.Count() > 0))
                {
                    // Temporary files go next to the database file and are named after the row id,
                    // so row 7 becomes mail7.msg.
                    var sqliteFileInfo = new FileInfo(sqlitePath);

                    var filepath = string.Empty;
                    _MailItem msg = null;

                    foreach (var item in lstReportItem)
                    {
                        filepath = Path.Combine(sqliteFileInfo.DirectoryName, $"mail{item.Id}.msg");

                        try
                        {
                            // If the bytes cannot be written, the row is logged and skipped, and
                            // it is not written back to the store.
                            File.WriteAllBytes(filepath, item.Data);
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex);

                            continue;
                        }

                        try
                        {
                            // A failed open, or an item that is not a mail item, leaves msg null,
                            // and the send step then does nothing.
                            msg = session.OpenSharedItem(filepath) as _MailItem;
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex);

                            // Sanity
                            msg = null;
                        }

                        try
                        {
                            if (msg != null)
                            {
                                msg.Send();
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Debug(ex);

                            // This dialog has no owner window, unlike the other prompts here.
                            // Retry puts the same row back into the store for a later run rather
                            // than resending at once.
                            var dlgRes =
                                MessageBox.Show(
                                    $"{ex.Message}{Environment.NewLine}Failed To Send Report{Environment.NewLine}Would you like to try again?",
                                    "Reporting failed", MessageBoxButtons.RetryCancel, MessageBoxIcon.Question);

                            if (dlgRes == DialogResult.Retry)
                            {
                                sqliteAdapter.Insert<int>(item);
                            }
                        }

                        try
                        {
                            // Drops the COM reference to the opened item, then collects twice
                            // around WaitForPendingFinalizers so wrappers freed in the first pass
                            // are finalized and collected before the file is deleted. Errors here
                            // are logged and the loop carries on.
                            Marshal.ReleaseComObject(msg);
                            Marshal.FinalReleaseComObject(msg);
                            msg = null;
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            GC.Collect();
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex);
                        }

                        // Delete the current file.
                        try
                        {
                            // Runs for every row that got past the write, whether sending worked,
                            // failed or was re-queued; a re-queued row still carries its bytes in
                            // Data.
                            File.Delete(filepath);
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex);
                        }
                    }
                }
            });
        }

        /// <summary>
        ///     Create the task who performs the submission of spam report requests.
        /// </summary>
        /// <param name="frmArchive">The instance of <see cref="ArchiveViewerForm" /> used for gathering an extended login state.</param>
        /// <param name="sqliteAdapter">The instance of <see cref="CustomSqliteAdapter" /> used for accessing the "RequestReport" type of <see cref="ISqliteModel" />.</param>
        /// <param name="windowOwner">The instance of <see cref="OfficeWin32Window" /> used for window ownership.</param>
        /// <returns>The instance of <see cref="Task" />.</returns>
        internal static Task RequestSpamReportTask(ArchiveViewerForm frmArchive, CustomSqliteAdapter sqliteAdapter,
            OfficeWin32Window windowOwner)
        {
            return Task.Factory.StartNew(() =>
            {
                if (frmArchive != null)
                {
                    if (frmArchive.IsLoggedIn)
                    {
                        // However many rows come back, one report request is made, and a retry
                        // writes back only the first row.
                        var lstRequestReport = sqliteAdapter.GetAndDeleteList<RequestReportItem>();

                        if ((lstRequestReport != null) && (lstRequestReport.Count() > 0))
                        {
                            if (frmArchive != null)
                            {
                                var outError = string.Empty;

                                // The timeout is raised for this call and set back to the saved
                                // value afterwards. A value below 3000 becomes 15000; otherwise it
                                // is multiplied by five, so 10000 becomes 50000. ApiHandler is
                                // shared, so other calls made in the meantime also see the raised
                                // value.
                                var timeout = WebApiWrapper.ApiHandler.Timeout;

                                WebApiWrapper.ApiHandler.Timeout = timeout < 3000 ? 15000 : WebApiWrapper.ApiHandler.Timeout*5;

                                ReleaseSpamReportResponse resp;

                                if (WebApiWrapper.DoSpamReportRequest((int)ReleaseSpamReportLanguage.German, out resp, out outError))
                                {
                                    // Codes 200 and 0 count as success. 1012 gets its own failure
                                    // message with no retry, and any other code offers a retry
                                    // that re-queues the first row.
                                    if ((resp.error.code == 200) || (resp.error.code == 0))
                                    {
                                        MessageBox.Show(windowOwner,
                                            Translation.Ribbon_SpamReport_Offline_Success_Text,
                                            Translation.Ribbon_SpamReport_Offline_Title, MessageBoxButtons.OK,
                                            MessageBoxIcon.Asterisk);
                                    }
                                    else if (resp.error.code == 1012)
                                    {
                                        MessageBox.Show(windowOwner,
                                            Translation.Ribbon_SpamReport_Offline_Failure1_Text,
                                            Translation.Ribbon_SpamReport_Offline_Title, MessageBoxButtons.OK,
                                            MessageBoxIcon.Asterisk);
                                    }
                                    else
                                    {
                                        var dlgResult =
                                            MessageBox.Show(windowOwner,
                                                Translation.Ribbon_SpamReport_Offline_Failure2_Text,
                                                Translation.Ribbon_SpamReport_Offline_Title, MessageBoxButtons.RetryCancel,
                                                MessageBoxIcon.Hand);

                                        if (dlgResult == DialogResult.Retry)
                                        {
                                            sqliteAdapter.Insert<int>(lstRequestReport.First());
                                        }
                                    }
                                }
                                else
                                {
                                    // A failed call goes through the shared error dialog, and
                                    // Retry re-queues the first row for a later run.
                                    HandleErrorWithQuestionAndAction(windowOwner, ErrorCode.SpamReport, resp.response, true,
                                        () => { sqliteAdapter.Insert<int>(lstRequestReport.First()); });
                                }

                                WebApiWrapper.ApiHandler.Timeout = timeout;
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        ///     Create the background task who performs the update of the ribbon.
        /// </summary>
        /// <param name="frmArchive">The instance of <see cref="ArchiveViewerForm" />.</param>
        /// <param name="frmConfig">The instance of <see cref="ConfigForm" />.</param>
        /// <param name="customRibbon">The instance of <see cref="CustomRibbon" />.</param>
        /// <param name="token">The instance of <see cref="CancellationToken" />.</param>
        /// <returns>The instance of <see cref="Task" />.</returns>
        internal static Task UpdateRibbonTask(ArchiveViewerForm frmArchive, ConfigForm frmConfig,
            CustomRibbon customRibbon,
            CancellationToken token)
        {
            // These locals are captured by both the task and its continuation; this is how the
            // login result, the login response and the fetched settings pass from one to the
            // other.
            var bLogin = false;
            var bGetEmailClientAddInSettings = false;

            LoginResponse respLogin = null;
            GetEmailClientAddinSettingsResponse respGetEmailClientAddinSettings = null;

            var exStr = string.Empty;

            return Task.Factory.StartNew(() =>
            {
                // Each check throws OperationCanceledException with the task's own token, so the
                // task ends Canceled. The continuation is registered with the same token, so once
                // the token is cancelled it is cancelled too rather than run.
                if (token.IsCancellationRequested)
                {
                    token.ThrowIfCancellationRequested();
                }

                if (frmArchive.IsLoggedIn)
                {
                    bLogin = frmArchive.IsLoggedIn;
                }
                else
                {
                    // A login is tried only when user name, password and URL are all set;
                    // otherwise bLogin stays false and respLogin stays null.
                    if (!string.IsNullOrEmpty(ConfigWrapper.ConfigData.Api.Username) &&
                        !string.IsNullOrEmpty(ConfigWrapper.ConfigData.Api.Password) &&
                        !string.IsNullOrEmpty(ConfigWrapper.ConfigData.Api.Url))
                    {
                        // Need to login
                        WebApiWrapper.ApiHandler.Timeout = ConfigWrapper.ConfigData.Api.LoginTimeout;

                        frmArchive.IsLoggedIn = bLogin = WebApiWrapper.DoLogin((int)LoginRequestLanguage.German, out respLogin, out exStr);

                        WebApiWrapper.ApiHandler.Timeout = ConfigWrapper.ConfigData.Api.Timeout;
                    }
                }

                if (token.IsCancellationRequested)
                {
                    token.ThrowIfCancellationRequested();
                }

                // Already logged in (respLogin stays null): the settings are fetched all the same.
                if (bLogin && ((respLogin == null) || ((respLogin.result != null) && (respLogin.result.type == 1))))
                {
                    // After a fresh login, this fetch happens only when the login response carries
                    // a result whose type is 1.
                    bGetEmailClientAddInSettings =
                        WebApiWrapper.DoGetEmailClientAddinSettings(2, out respGetEmailClientAddinSettings, out exStr);

                    if (token.IsCancellationRequested)
                    {
                        token.ThrowIfCancellationRequested();
                    }
                }
            }, token, TaskCreationOptions.LongRunning, TaskScheduler.Current).ContinueWith(previousTask =>
            {
                // The continuation has no OnlyOnRanToCompletion option, so it also runs after the
                // first part faulted, and it then works with whatever the captured locals held at
                // that point.
                if (token.IsCancellationRequested)
                {
                    token.ThrowIfCancellationRequested();
                }

                // There are three outcomes. Logged in with settings, the settings are applied and
                // stored; logged in without settings, every feature is hidden. A failed login that
                // got a response whose status is not HttpError falls back to the saved settings. A
                // login that was skipped, or gave no response, changes nothing but the ribbon
                // refresh.
                if (bLogin)
                {
                    if (bGetEmailClientAddInSettings)
                    {
                        // The fetched result is serialized into the config and saved; the fallback
                        // branch below restores this saved value when a later login fails.
                        ConfigWrapper.ConfigData.UserDataSerialized.Data =
                            Util.Serialize(respGetEmailClientAddinSettings.result, null);

                        ConfigWrapper.Save(null);

                        if (token.IsCancellationRequested)
                        {
                            token.ThrowIfCancellationRequested();
                        }

                        customRibbon.SetAttributesVisibility(respGetEmailClientAddinSettings.result);

                        // markPrivate is copied only when archive is on; otherwise the private
                        // button keeps its current state.
                        if (respGetEmailClientAddinSettings.result.archive)
                        {
                            frmArchive.SetPrivateButtonEnabled = respGetEmailClientAddinSettings.result.markPrivate;
                        }

                        if (respGetEmailClientAddinSettings.result.archive)
                        {
                            // The years task is started but not awaited, and its continuation only
                            // checks for cancellation.
                            frmArchive.PerformGetYearsTask()
                                .ContinueWith(__ =>
                                {
                                    if (token.IsCancellationRequested)
                                    {
                                        token.ThrowIfCancellationRequested();
                                    }
                                });

                            if (token.IsCancellationRequested)
                            {
                                token.ThrowIfCancellationRequested();
                            }
                        }

                        if (token.IsCancellationRequested)
                        {
                            token.ThrowIfCancellationRequested();
                        }
                    }
                    else
                    {
                        // With a login but no settings, an all-false Result is applied, turning
                        // off archive, certificate, encryption, manual archiving and private
                        // marking.
                        respGetEmailClientAddinSettings = new GetEmailClientAddinSettingsResponse
                        {
                            result = new Result
                            {
                                archive = false,
                                certificate = false,
                                encryption = false,
                                manualArchiving = false,
                                markPrivate = false
                            }
                        };

                        customRibbon.SetAttributesVisibility(respGetEmailClientAddinSettings.result);

                        frmArchive.SetPrivateButtonEnabled = false;

                        if (token.IsCancellationRequested)
                        {
                            token.ThrowIfCancellationRequested();
                        }
                    }
                }
                else
                {
                    if (respLogin != null)
                    {
                        if (respLogin.response.Status != Status.HttpError)
                        {
                            // Fallback to the last saved state
                            if (respGetEmailClientAddinSettings == null)
                            {
                                respGetEmailClientAddinSettings = new GetEmailClientAddinSettingsResponse();
                            }

                            // Restores the result last saved by the success branch above.
                            respGetEmailClientAddinSettings.result =
                                Util.Deserialize<Result>(ConfigWrapper.ConfigData.UserDataSerialized.Data, null);

                            if (token.IsCancellationRequested)
                            {
                                token.ThrowIfCancellationRequested();
                            }

                            customRibbon.SetAttributesVisibility(respGetEmailClientAddinSettings.result);

                            frmArchive.SetPrivateButtonEnabled = false;
                        }
                    }
                }

                // Invalidate makes Office query the ribbon callbacks again so the visibility set
                // above takes effect; it runs after every branch.
                if ((customRibbon != null) && (customRibbon.Ribbon != null))
                {
                    customRibbon.Ribbon.Invalidate();
                }

                if (token.IsCancellationRequested)
                {
                    token.ThrowIfCancellationRequested();
                }
            }, token, TaskContinuationOptions.LongRunning, TaskScheduler.Current);
        }

        /// <summary>
        ///     Sets a custom email header.
        /// </summary>
        /// <param name="mail">The instance of <see cref="MailItem" />.</param>
        /// <param name="headerName">The name.</param>
        /// <param name="headerValue">The value.</param>
        internal static void SetMailProperty(MailItem mail, string headerName, string headerValue)
        {
            // Nothing is written when the name or the value is null or empty.
            if (string.IsNullOrEmpty(headerName) || string.IsNullOrEmpty(headerValue))
            {
                return;
            }

            // The path names a string-named MAPI property called headerName inside a fixed
            // property set; the doubled braces produce literal braces in the interpolated string.
            var pn = $"http://schemas.microsoft.com/mapi/string/{{00020386-0000-0000-C000-000000000046}}/{headerName}";

            object val = null;

            try
            {
                // Each PropertyAccessor call has its own catch that swallows errors. A failed read
                // only skips the delete, and a failed set leaves the mail unchanged with no signal
                // to the caller.
                val = mail.PropertyAccessor.GetProperty(pn);
            }
            catch (Exception)
            {
            }

            try
            {
                // An existing value is deleted before the new one is set.
                if (val != null)
                {
                    mail.PropertyAccessor.DeleteProperty(pn);
                }
            }
            catch (Exception)
            {
            }

            try
            {
                mail.PropertyAccessor.SetProperty(pn, headerValue);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///     Gets a custom email header.
        /// </summary>
        /// <param name="mail">The instance of <see cref="MailItem" />.</param>
        /// <param name="headerName">The name.</param>
        /// <returns>The instance of <see cref="string" />.</returns>
        internal static string GetMailProperty(MailItem mail, string headerName)
        {
            // An empty name yields an empty string, whereas a property that cannot be read yields
            // null because val stays null.
            if (string.IsNullOrEmpty(headerName))
            {
                return string.Empty;
            }

            var pn = $"http://schemas.microsoft.com/mapi/string/{{00020386-0000-0000-C000-000000000046}}/{headerName}";

            object val = null;

            try
            {
                val = mail.PropertyAccessor.GetProperty(pn);
            }
            catch (Exception)
            {
            }

            // The cast throws InvalidCastException if the stored property is not a string.
            return (string) val;
        }

        /// <summary>
        ///     Removes a custom email header.
        /// </summary>
        /// <param name="mail">The instance of <see cref="MailItem" />.</param>
        /// <param name="headerName">The name.</param>
        internal static void RemoveMailProperty(MailItem mail, string headerName)
        {
            // Uses the same read-then-delete steps as SetMailProperty without the write; a
            // property that cannot be read is left alone.
            if (string.IsNullOrEmpty(headerName))
            {
                return;
            }

            var pn = $"http://schemas.microsoft.com/mapi/string/{{00020386-0000-0000-C000-000000000046}}/{headerName}";

            object val = null;

            try
            {
                val = mail.PropertyAccessor.GetProperty(pn);
            }
            catch (Exception)
            {
            }

            try
            {
                if (val != null)
                {
                    mail.PropertyAccessor.DeleteProperty(pn);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Wrapper function to simplify retry logic.
        /// </summary>
        /// <param name="windowOwner">The instance of <see cref="OfficeWin32Window" /> used for window ownership.</param>
        /// <param name="ec">The kind of request that failed.</param>
        /// <param name="resp">The response of the failed request.</param>
        /// <param name="withQuestion">Whether the user is asked to retry.</param>
        /// <param name="action">The action performed on retry.</param>
        internal static void HandleErrorWithQuestionAndAction(OfficeWin32Window windowOwner, ErrorCode ec, HttpResponse resp, bool withQuestion, System.Action action)
        {
            // Starts as Cancel so that only an explicit Retry click runs the action.
            var dlgResult = DialogResult.Cancel;

            // For HTTP errors the numeric HTTP status code is passed on, otherwise the numeric
            // Status value. With withQuestion false the box offers only OK, so the action never
            // runs.
            if (resp.Status == Status.HttpError)
            {
                dlgResult = MessageBox.Show(windowOwner,
                    CreateErrorText(ec, (int) resp.StatusCode, withQuestion), Translation.ApiError_Title,
                    withQuestion ? MessageBoxButtons.RetryCancel : MessageBoxButtons.OK,
                    withQuestion ? MessageBoxIcon.Question : MessageBoxIcon.Error);
            }
            else
            {
                dlgResult = MessageBox.Show(windowOwner,
                    CreateErrorText(ec, (int) resp.Status, withQuestion), Translation.ApiError_Title,
                    withQuestion ? MessageBoxButtons.RetryCancel : MessageBoxButtons.OK,
                    withQuestion ? MessageBoxIcon.Question : MessageBoxIcon.Error);
            }

            if (dlgResult == DialogResult.Retry)
            {
                action();
            }
        }

        /// <summary>
        /// Creates text for user friendy info of request error.
        /// </summary>
        /// <param name="ec">The kind of request that failed.</param>
        /// <param name="statusCode">The status code of the failed request.</param>
        /// <param name="withQuestion">Whether the retry question is appended.</param>
        /// <returns>The error text.</returns>
        internal static string CreateErrorText(ErrorCode ec, int statusCode, bool withQuestion = false)
        {
            // The retry question is appended on a new line only when withQuestion is true.
            var str = GetErrorText(ec);

            if (withQuestion)
            {
                str += $"{Environment.NewLine}{Translation.ApiErrorQuestion_Text}";
            }

            return str;
        }

        /// <summary>
        /// Returns a formated error message for given error code.
        /// </summary>
        /// <param name="ec">The kind of request that failed.</param>
        /// <returns>The formated error message, or an empty string for unknown codes.</returns>
        internal static string GetErrorText(ErrorCode ec)
        {
            var typeText = "";

            // Each known kind picks a translated title that is inserted into ApiErrorFormat; an
            // unknown kind returns an empty string and skips the format.
            switch (ec)
            {
                case ErrorCode.General:
                    typeText = Translation.ApiError_Text;     
                    break;
                case ErrorCode.SpamReport:
                    typeText = Translation.btnReportRequest_Title;
                    break;
                case ErrorCode.BlackList:
                    typeText = Translation.btnBlackList_Title;
                    break;
                case ErrorCode.WhiteList:
                    typeText = Translation.btnWhiteList_Title;
                    break;
                case ErrorCode.Spam:
                    typeText = Translation.btnSpam_Title;
                    break;
                case ErrorCode.Info:
                    typeText = Translation.btnInfo_Title;
                    break;
                case ErrorCode.ArchiveSend:
                    typeText = Translation.btnArchiveSend_Title;
                    break;
                default:
                    return string.Empty;
            }

            return string.Format(Translation.ApiErrorFormat, typeText);
        }

        internal static OfficeWin32Window GetWindowOwner(Microsoft.Office.Interop.Outlook.Application app)
        {
            // ActiveWindow wins over ActiveExplorer when both exist; with neither, the method
            // returns null and callers get no owner window.
            var activeWindow = app.ActiveWindow();
            var activeExplorer = app.ActiveExplorer();

            OfficeWin32Window windowOwner = null;

            // Window Owner
            if (activeWindow != null)
            {
                windowOwner = new OfficeWin32Window(activeWindow);
            }
            else if (activeExplorer != null)
            {
                windowOwner = new OfficeWin32Window(activeExplorer);
            }

            return windowOwner;
        }

        #endregion
    }
}
