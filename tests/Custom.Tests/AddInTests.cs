using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using Custom.Utils;
using Custom.Utils.Enumeration;
using Custom.Utils.Sqlite.Models;
using Custom.WebApi;
using Custom.WebApi.Internal.GetEmailClientAddinSettings;
using OutlookHost;
using TorriRa;
using TorriRa.Helper;
using Xunit;

namespace Custom.Tests
{
    /// <summary>
    /// The add-in as the Outlook stand-in loads it, against the API stand-in.
    /// </summary>
    [Collection("Config")]
    public class AddInTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own random folder and
        /// starts with no INI, log or queue left by another test.
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "custom-addin-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Kept so Dispose can put the variable back; if it was unset this is null, and setting
        /// null removes the variable again.
        /// </summary>
        private readonly string m_OldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly ApiServer.Server m_Server;
        private readonly string m_Url;
        /// <summary>
        /// Stays null in tests that never call start, which is why Dispose reaches it only through
        /// the null-conditional operator.
        /// </summary>
        private Host m_Host;

        public AddInTests()
        {
            // The add-in keeps its INI, log and queue under the user's application data.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(m_Dir, "config"));
            // Tests pick these mails by index with host.Select. The asserts later show that
            // indexes 0 and 1 are the two mails with real sender addresses, and that index 2 has a
            // sender with no address, which the server refuses.
            Directory.CreateDirectory(Path.Combine(m_Dir, "mailbox"));
            File.WriteAllText(Path.Combine(m_Dir, "mailbox", "1.txt"), "From: ann@example.net\nTo: me@example.org\nSubject: Hello\n\nHi there.\n");
            File.WriteAllText(Path.Combine(m_Dir, "mailbox", "2.txt"), "From: offers@example.com\nTo: me@example.org\nSubject: Prize\n\nYou won.\n");
            File.WriteAllText(Path.Combine(m_Dir, "mailbox", "3.txt"), "From: nobody\nTo: me@example.org\nSubject: Odd\n\nNo sender address.\n");
            // Started before any start call, because start writes this URL into the INI the add-in
            // reads.
            m_Server = TestEnv.StartServer(out m_Url);
        }

        public void Dispose()
        {
            // The host is closed first so the add-in shuts down while its server and folder still
            // exist.
            m_Host?.Close();
            m_Server.Dispose();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_OldConfigHome);
            // The logger writes under this folder (the compose test reads logs/logger.txt there),
            // so its configuration is dropped before the folder is deleted and is not carried into
            // the next test.
            NLog.LogManager.Configuration = null;
            Directory.Delete(m_Dir, true);
            // Office swallows exceptions of ribbon callbacks; the host keeps them.
            Assert.Empty(m_Host?.Errors ?? new System.Collections.Generic.List<string>());
        }

        /// <summary>
        /// Globals.ThisAddIn is the instance the host loaded most recently; the tests read its
        /// forms, ribbon and queue through it.
        /// </summary>
        private static ThisAddIn AddIn
        {
            get { return Globals.ThisAddIn; }
        }

        /// <summary>
        /// Writes the add-in's INI (as the settings would) and starts the host with the add-in.
        /// </summary>
        private Host start(string username = null, string password = null, Action<ConfigData> configure = null)
        {
            // UseApi initialises ConfigWrapper on config.ini under config/Custom and fills in the
            // URL and credentials in memory only. configure edits the same ConfigData before it is
            // saved, so its changes reach the INI too. With a null username the add-in starts
            // logged out.
            TestEnv.UseApi(Path.Combine(m_Dir, "config", "Custom"), m_Url, username, password);
            configure?.Invoke(ConfigWrapper.ConfigData);
            Directory.CreateDirectory(Path.Combine(m_Dir, "config", "Custom"));
            // Save writes to the INI path that UseApi gave, so its folder is created on the line
            // before.
            ConfigWrapper.Save(null);
            // The host serves the mailbox folder as the mail store and loads ThisAddIn. Because it
            // is kept in m_Host, Dispose closes it even when an assert fails.
            m_Host = new Host(Path.Combine(m_Dir, "mailbox"), typeof(ThisAddIn));
            // With credentials the login finishes later; btnSpam turning enabled marks it done, so
            // every logged-in test starts from a ready ribbon and not in the middle of the login.
            if (username != null)
                Assert.True(TestEnv.WaitFor(() => m_Host.Control("btnSpam").Enabled));
            return m_Host;
        }

        private static T find<T>(Form frm, string name) where T : Control
        {
            // Find searches nested controls too; Single throws when the name is missing or appears
            // twice, so a renamed control fails here and not later.
            return (T)frm.Controls.Find(name, true).Single();
        }

        [Fact]
        public void StartShowsOnlySettingsUntilSavedCredentialsLogIn()
        {
            // No credentials: only the settings button may be usable until a login succeeds.
            var host = start();
            var settings = host.Control("btnArchiveSettings");
            Assert.True(settings.Visible && settings.Enabled);
            var spam = host.Control("btnSpam");
            Assert.False(spam.Enabled);
            Assert.Equal("Spam", spam.Label);
            Assert.Equal("Mail security", spam.ScreenTip);
            Assert.Equal("Reports the selected mails as spam.", spam.SuperTip);
            Assert.Equal("1", spam.KeyTip);
            Assert.NotNull(spam.Image);
            Assert.Equal("Search archive", host.Control("ebSearch").Text);
            // GetCustomUI returns the ribbon XML for the given ribbon ID; the compose and explorer
            // ribbons each need their own controls.
            Assert.Contains("btnSigning", AddIn.GetCustomRibbon.GetCustomUI("Microsoft.Outlook.Mail.Compose"));
            Assert.Contains("MenuMultiple", AddIn.GetCustomRibbon.GetCustomUI("Microsoft.Outlook.Explorer"));

            host.Click("btnArchiveSettings");
            var frm = AddIn.GetConfigForm;
            Assert.True(frm.Visible);
            find<TextBox>(frm, "tbUsername").Text = "bob@example.com";
            find<TextBox>(frm, "tbPassword").Text = "bob-pw";
            // Saving the form starts the login in the background, so the button is polled on the
            // next line rather than checked at once.
            find<Button>(frm, "btnSave").PerformClick();
            Assert.True(TestEnv.WaitFor(() => host.Control("btnSpam").Enabled));
            Assert.True(host.Control("btnArchiveSend").Enabled);
            Assert.True(host.Control("btnArchiveShow").Enabled);
            Assert.False(host.NewMail().Control("btnEncryption").Enabled);
            // Reads the INI back from disk, proving the form wrote the new username to the file
            // and not only to memory.
            Assert.Equal("bob@example.com", ConfigWrapper.GetConfigData(ConfigWrapper.IniPath, null).Api.Username);

            // Back online, the timer updates the ribbon again while the user is still logged in.
            var update = AddInFunctions.UpdateRibbonTask(AddIn.GetArchiveForm, frm, AddIn.GetCustomRibbon, CancellationToken.None);
            Assert.True(TestEnv.WaitFor(() => update.IsCompleted));
            Assert.True(AddIn.GetCustomRibbon.ControlAttributes.BtnSendArchive.IsEnabled);
        }

        [Theory]
        [InlineData("btnSpam", "spam@reports.example.com")]
        [InlineData("btnInfo", "info@reports.example.com")]
        [InlineData("btnArchiveSend", "archive@reports.example.com")]
        public void ReportsOfTheSelectedMailsAreQueuedAndSent(string button, string address)
        {
            var host = start("alice@example.com", "alice-pw");
            host.Select(0, 1);
            // Yes answers the confirmation. The wait ends only when both selected mails have been
            // sent, and the single text shows that no other box appeared.
            var texts = TestEnv.Answer(() => host.Click(button), t => host.Outbox.Count == 2, DialogResult.Yes);
            Assert.Single(texts);
            var outbox = host.Outbox;
            foreach (var mail in outbox)
            {
                // Line endings are stripped so the check holds whether the outbox stores CRLF or
                // LF.
                Assert.Contains("To: " + address + "\n", mail.Replace("\r", ""));
                Assert.Contains("Subject: ARCHIVE alice@example.com", mail);
                Assert.Contains("Attachment: originalMail;", mail);
            }
            Assert.Contains(outbox, m => m.Contains("From: ann@example.net"));
            Assert.Contains(outbox, m => m.Contains("From: offers@example.com"));
        }

        [Fact]
        public void SpamReportRequestIsSentThenRefusedForTheDay()
        {
            var host = start("alice@example.com", "alice-pw");
            // Two boxes: Yes to the question, then OK to the result. The same request a second
            // time on the same day gets the refusal text.
            var texts = TestEnv.Answer(() => host.Click("btnReportRequest"), t => t.Count == 2, DialogResult.Yes, DialogResult.OK);
            Assert.Equal("The spam report has been requested.", texts[1]);
            texts = TestEnv.Answer(() => host.Click("btnReportRequest"), t => t.Count == 2, DialogResult.Yes, DialogResult.OK);
            Assert.Equal("A spam report has already been requested today.", texts[1]);
        }

        [Fact]
        public void SendersAreListedFromTheContextMenus()
        {
            var host = start("alice@example.com", "alice-pw");
            host.Select(0, 1);
            // Which context menu the host reports depends on how many mails are selected: several
            // give the multiple-items menu, one gives the mail-item menu.
            Assert.Equal("ContextMenuMultipleItems", host.ContextMenuId);
            Assert.Contains("btnBlacklistMultiple", host.ContextMenuItems);
            Assert.True(host.Control("MenuMultiple").Visible);
            var texts = TestEnv.Answer(() => host.Click("btnBlacklistMultiple"), t => t.Count == 2, DialogResult.Yes, DialogResult.OK);
            Assert.Equal("The senders have been blacklisted.", texts[1]);

            host.Select(0);
            Assert.Equal("ContextMenuMailItem", host.ContextMenuId);
            texts = TestEnv.Answer(() => host.Click("btnWhitelistSingle"), t => t.Count == 2, DialogResult.Yes, DialogResult.OK);
            Assert.Equal("The senders have been whitelisted.", texts[1]);
            // The server records entries per user in arrival order, so this also proves the
            // multiple blacklist sent both senders before the single whitelist.
            Assert.Equal(new[] { "Blacklist ann@example.net", "Blacklist offers@example.com", "Whitelist ann@example.net" },
                m_Server.ListEntries["alice@example.com"]);
        }

        [Fact]
        public void RefusedAddressIsRetriedWithoutTheOnesSent()
        {
            var host = start("alice@example.com", "alice-pw");
            host.Select(1, 2);
            // Trace: Yes confirms, the first error box gets Retry, and the second gets Cancel.
            // Count 3 waits until that second error has been shown and answered.
            var texts = TestEnv.Answer(() => host.Click("btnBlackList"), t => t.Count == 3,
                DialogResult.Yes, DialogResult.Retry, DialogResult.Cancel);
            Assert.StartsWith("Blacklist: the request to the server failed.", texts[1]);
            Assert.EndsWith("Do you want to try again?", texts[1]);
            // The retry shows the same error again, and the server holds only the address that
            // succeeded, so the retry sent just the refused address and did not resend the
            // accepted one.
            Assert.Equal(texts[1], texts[2]);
            Assert.Equal(new[] { "Blacklist offers@example.com" }, m_Server.ListEntries["alice@example.com"]);
        }

        [Fact]
        public void ArchiveOpensWithTheResultsOfTheSearchBox()
        {
            var host = start("alice@example.com", "alice-pw");
            // Text in the ribbon search box becomes the archive's Body search, as the
            // GetSearchData check shows.
            host.SetText("ebSearch", "lunch");
            host.Click("btnArchiveShow");
            var frm = AddIn.GetArchiveForm;
            Assert.True(TestEnv.WaitFor(() => frm.Visible && frm.GetSearchCount() == 1));
            Assert.Equal("lunch", frm.GetSearchData("Body"));
            Assert.True(TestEnv.WaitFor(() => find<Button>(frm, "btnPrivate").Enabled));
            // Opening the archive loads the available years from the server and stores them,
            // separated by ";", in the configuration.
            Assert.Equal("2026;2025", ConfigWrapper.ConfigData.Years.Data);
        }

        [Fact]
        public void ComposeTogglesEncryptionAndSigningOnTheSentMail()
        {
            // Debug level is needed so the PropertyChange debug line checked at the end reaches
            // the log file.
            var host = start("alice@example.com", "alice-pw", c => c.Logger.Level = "debug");
            var compose = host.NewMail();
            var icon = AddIn.GetCustomRibbon.ControlAttributes.BtnEncrypt.Icon;
            compose.Click("btnEncryption");
            // Toggling replaces the icon object, so the ribbon has to fetch a new image.
            Assert.NotSame(icon, AddIn.GetCustomRibbon.ControlAttributes.BtnEncrypt.Icon);
            Assert.Equal("CRYPT+NOSIGN", AddInFunctions.GetMailProperty(compose.Mail, "X-vellarel-plugin"));
            // Signing is toggled on the first mail only. The second mail, with encryption alone,
            // still reads CRYPT+NOSIGN, so the toggle state belongs to each mail, not to the
            // ribbon.
            compose.Click("btnSigning");
            var other = host.NewMail();
            other.Click("btnEncryption");
            Assert.Equal("CRYPT+NOSIGN", AddInFunctions.GetMailProperty(other.Mail, "X-vellarel-plugin"));
            compose.To = "dave@example.org";
            compose.Subject = "Plans";
            // The host writes the sent mail into its outbox, where the plug-in header and both
            // choices can be read as text.
            compose.Send();
            var sent = host.Outbox.Single();
            Assert.Contains("X-vellarel-plugin: CRYPT+SIGN", sent);
            Assert.Contains("IsEncryptChosen: True", sent);
            Assert.Contains("IsSignChosen: True", sent);
            // Flushed so the file target has written everything before the file is read.
            NLog.LogManager.Flush();
            Assert.Contains("MailItem_PropertyChange Name: Subject", File.ReadAllText(Path.Combine(m_Dir, "config", "Custom", "logs", "logger.txt")));
        }

        [Fact]
        public void FailedLoginFallsBackToTheSavedSettings()
        {
            // Saved user data with archive and manual archiving on; with a wrong password the
            // login fails and the ribbon is built from these saved settings instead.
            var saved = Util.Serialize(new Result { archive = true, manualArchiving = true }, null);
            var host = start("alice@example.com", "wrong", c => c.UserDataSerialized.Data = saved);
            Assert.False(AddIn.GetArchiveForm.IsLoggedIn);
            Assert.True(host.Control("btnArchiveShow").Enabled);
            Assert.True(host.Control("btnArchiveSend").Enabled);
            // Encryption stays off here, since the saved settings don't turn it on.
            Assert.False(AddIn.GetCustomRibbon.ControlAttributes.BtnEncrypt.IsEnabled);
        }

        [Fact]
        public void OfflineActionsWarnOrQueue()
        {
            // Logged in first, so the offline paths below are reached only because IsConnected is
            // later set to false.
            var host = start("alice@example.com", "alice-pw");
            // Offline: the timer would refresh IsConnected from the network state.
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            ((System.Timers.Timer)typeof(ThisAddIn).GetField("m_Timer", flags).GetValue(AddIn)).Stop();
            typeof(ThisAddIn).GetProperty("IsConnected").SetValue(AddIn, false);

            // Nothing selected: the add-in only warns, and no report is queued.
            host.Select();
            var texts = TestEnv.Answer(() => host.Click("btnSpam"), t => t.Count == 1, DialogResult.OK);
            Assert.Equal("Please select at least one mail.", texts[0]);
            Assert.Empty(AddIn.SqliteAdapter.GetList<ReportItem>());
            texts = TestEnv.Answer(() => host.Click("btnReportRequest"), t => t.Count == 2, DialogResult.Yes, DialogResult.OK);
            Assert.Equal("A spam report can only be requested online.", texts[1]);
            texts = TestEnv.Answer(() => host.Click("btnArchiveShow"), t => t.Count == 1, DialogResult.OK);
            Assert.Equal("The archive can only be searched online.", texts[0]);

            host.Select(0);
            // Offline, a whitelist request is stored as a ListItem holding the address and list
            // type, to be sent later. The report-request queue stays empty because that action
            // needs a connection.
            texts = TestEnv.Answer(() => host.Click("btnWhiteList"), t => t.Count == 2, DialogResult.Yes, DialogResult.OK);
            Assert.StartsWith("You are offline.", texts[1]);
            var queued = AddIn.SqliteAdapter.GetList<ListItem>().Single();
            Assert.Equal("ann@example.net", queued.Addresses);
            Assert.Equal((int)ListItemType.Whitelist, queued.ListItemType);
            Assert.Empty(AddIn.SqliteAdapter.GetList<RequestReportItem>());

            // Back online, a report whose file can't be written doesn't stop the ones after it.
            host.Select(0, 1);
            // Queues a report for each of the two selected mails.
            TestEnv.Answer(() => host.Click("btnSpam"), t => t.Count == 2, DialogResult.Yes, DialogResult.OK);
            var dataDir = Path.GetDirectoryName(AddIn.GetSqlitePath);
            // A folder with the name of the first queued report's .msg file means that file can't
            // be written, so its send fails.
            Directory.CreateDirectory(Path.Combine(dataDir, "mail" + AddIn.SqliteAdapter.GetList<ReportItem>().First().Id + ".msg"));
            // Called directly, as the timer would, with the queue's path and adapter, the session
            // that opens the saved mails and the logger.
            var send = AddInFunctions.SendReportTask(AddIn.GetSqlitePath, AddIn.SqliteAdapter, AddIn.Application.Session, AddIn.Logger, null);
            Assert.True(TestEnv.WaitFor(() => send.IsCompleted));
            // One mail is sent, so the failure of the first report did not stop the second.
            Assert.Single(host.Outbox);

            // A mail that can't be saved isn't queued.
            Directory.CreateDirectory(Path.Combine(dataDir, "mail.msg"));
            TestEnv.Answer(() => host.Click("btnSpam"), t => t.Count == 2, DialogResult.Yes, DialogResult.OK);
            Assert.Empty(AddIn.SqliteAdapter.GetList<ReportItem>());
        }

        [Fact]
        public void AddInFunctionsHelpers()
        {
            // The expected state is computed here: true when any interface is up and is not
            // loopback.
            var connected = NetworkInterface.GetAllNetworkInterfaces()
                .Any(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            Assert.Equal(connected, AddInFunctions.CheckState());
            Assert.True(AddInFunctions.CreateLoggerInstance(Path.Combine(m_Dir, "log"), "debug").IsDebugEnabled);
            // "release" keeps error logging and drops info; "debug" turns on debug logging.
            var logger = AddInFunctions.CreateLoggerInstance(Path.Combine(m_Dir, "log"), "release");
            Assert.True(logger.IsErrorEnabled && !logger.IsInfoEnabled);
            using (var timer = AddInFunctions.CreateTimerInstance(250))
            {
                Assert.True(timer.Enabled);
                Assert.Equal(250, timer.Interval);
            }

            // A HostMail with no file stands in for a mail item.
            var mail = new HostMail(null);
            AddInFunctions.SetMailProperty(mail, "X-Test", "one");
            AddInFunctions.SetMailProperty(mail, "X-Test", "two");
            // The empty value does not replace "two", and after RemoveMailProperty the property
            // reads as null.
            AddInFunctions.SetMailProperty(mail, "X-Test", "");
            Assert.Equal("two", AddInFunctions.GetMailProperty(mail, "X-Test"));
            AddInFunctions.RemoveMailProperty(mail, "X-Test");
            Assert.Null(AddInFunctions.GetMailProperty(mail, "X-Test"));

            Assert.Equal("Spam: the request to the server failed.", AddInFunctions.GetErrorText(ErrorCode.Spam));
            // An error code with no text gives "", not an exception.
            Assert.Equal("", AddInFunctions.GetErrorText((ErrorCode)99));
            // With the retry flag true, the question is appended after a line break.
            Assert.EndsWith("\nDo you want to try again?", AddInFunctions.CreateErrorText(ErrorCode.General, 500, true).Replace("\r", ""));

            // Started without credentials: only a window owner is needed to parent the boxes.
            var host = start();
            var owner = AddInFunctions.GetWindowOwner(AddIn.Application);
            Assert.NotEqual(IntPtr.Zero, owner.Handle);
            var retried = 0;
            var http = new HttpResponse { Status = Status.HttpError, StatusCode = System.Net.HttpStatusCode.BadGateway };
            // Retry on a question box runs the action once. The second call, with the retry flag
            // false, shows one box that OK closes, and the action does not run, so retried stays
            // 1.
            TestEnv.Answer(() => AddInFunctions.HandleErrorWithQuestionAndAction(owner, ErrorCode.Info, http, true, () => retried++),
                t => t.Count == 1, DialogResult.Retry);
            var texts = TestEnv.Answer(() => AddInFunctions.HandleErrorWithQuestionAndAction(owner, ErrorCode.Info, new HttpResponse { Status = Status.ApiError }, false, () => retried++),
                t => t.Count == 1, DialogResult.OK);
            Assert.Equal(1, retried);
            // ErrorCode.Info gives the "No spam" text, and an API error adds nothing after it.
            Assert.Equal("No spam: the request to the server failed.", texts[0]);
        }
    }
}
