/*
 * Tests the archive viewer and the settings form on their own, without the host, against a local
 * API server. The constructor starts the server and points ConfigWrapper at config.ini in a fresh
 * temp folder with one user's credentials. The tests reach controls by name, press buttons or
 * invoke handlers, and wait with TestEnv.WaitFor while searches and logins run in the background.
 * Dispose stops the server and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Custom.Controls;
using Custom.Utils;
using Xunit;

namespace Custom.Tests
{
    /// <summary>
    /// Shares the Config collection so it never runs alongside the other classes that change the
    /// static ConfigWrapper data.
    /// </summary>
    [Collection("Config")]
    public class ControlsTests : IDisposable
    {
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "custom-controls-" + Guid.NewGuid().ToString("N"));
        private readonly ApiServer.Server m_Server;

        public ControlsTests()
        {
            Directory.CreateDirectory(m_Dir);
            string url;
            m_Server = TestEnv.StartServer(out url);
            TestEnv.UseApi(m_Dir, url, "alice@example.com", "alice-pw");
        }

        public void Dispose()
        {
            m_Server.Dispose();
            Directory.Delete(m_Dir, true);
        }

        private static T find<T>(Form frm, string name) where T : Control
        {
            return (T)frm.Controls.Find(name, true).Single();
        }

        [Fact]
        public void ArchiveSearchListsTheMatchingMailsAndMarksThemPrivate()
        {
            var frm = new ArchiveViewerForm(null);
            // IsFirstRun is true before Init; Init logs in with the credentials set in the
            // constructor.
            Assert.True(frm.IsFirstRun);
            frm.Init();
            Assert.True(frm.IsLoggedIn && frm.IsInit);
            frm.Show();
            var task = frm.PerformGetYearsTask();
            var years = find<ComboBox>(frm, "cbYear");
            // The years are loaded asynchronously. The combo box ends with three items, while the
            // configuration stores the two years from the server.
            Assert.True(TestEnv.WaitFor(() => task.IsCompleted && years.Items.Count == 3));
            Assert.Equal("2026;2025", ConfigWrapper.ConfigData.Years.Data);

            // Search text is "Key:value;" pairs; the Subject value is shown in label_12.
            find<TextBox>(frm, "tbSearch").Text = "Subject:invoice;";
            find<Button>(frm, "btnSearch").PerformClick();
            var list = find<ListView>(frm, "lvResults");
            Assert.True(TestEnv.WaitFor(() => frm.GetSearchCount() == 1 && list.Items.Count == 1));
            Assert.Contains("Your invoice", list.Items[0].Text);
            Assert.Equal("invoice", frm.GetSearchData("Subject"));
            Assert.Equal("invoice", find<Label>(frm, "label_12").Text);

            find<TextBox>(frm, "tbSearch").Text = "Friday";
            // The same search is run twice with the list cleared each time, so the wait sees the
            // second run fill it again with exactly two results, neither lost nor doubled.
            for (var i = 0; i < 2; i++)
            {
                list.Items.Clear();
                find<Button>(frm, "btnSearch").PerformClick();
                Assert.True(TestEnv.WaitFor(() => list.Items.Count == 2 && frm.GetSearchCount() == 2));
            }
            find<TextBox>(frm, "tbSearch").Text = "From:shop@example.net";
            // Label has no PerformClick, so its protected OnClick is invoked. The asserts below
            // show that after this click the appended "invoice" is read as the Subject value, next
            // to the From value.
            typeof(Label).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(find<Label>(frm, "label_02"), new object[] { EventArgs.Empty });
            find<TextBox>(frm, "tbSearch").AppendText("invoice");
            list.Items.Clear();
            find<Button>(frm, "btnSearch").PerformClick();
            Assert.True(TestEnv.WaitFor(() => list.Items.Count == 1 && frm.GetSearchCount() == 1));
            Assert.Equal("shop@example.net", find<Label>(frm, "label_10").Text);
            Assert.Equal("invoice", find<Label>(frm, "label_12").Text);

            // After the reset, SetSearchData writes its single pair into the search box as
            // "Body:lunch".
            frm.ResetSearch();
            frm.SetSearchData("Body", "lunch");
            Assert.Equal("Body:lunch", find<TextBox>(frm, "tbSearch").Text);
            // Choosing 2025 limits the search to that year: the one result is dated in 2025.
            years.SelectedItem = 2025;
            frm.PerformSearchTask();
            Assert.True(TestEnv.WaitFor(() => list.Items.Count == 1 && list.Items[0].Text.Contains("2025-11-20")));

            var btnPrivate = find<Button>(frm, "btnPrivate");
            // The private button starts disabled and is enabled only through
            // SetPrivateButtonEnabled. A click with a selected row marks that row "(private)".
            Assert.False(btnPrivate.Enabled);
            frm.SetPrivateButtonEnabled = true;
            list.Items[0].Selected = true;
            btnPrivate.PerformClick();
            Assert.True(TestEnv.WaitFor(() => list.Items[0].Text.EndsWith("(private)")));
            frm.Dispose();
        }

        [Fact]
        public void ConfigFormRefusesAnEmptyUsernameAndSavesGoodValues()
        {
            var ini = Path.Combine(m_Dir, "config.ini");
            // Set before the form is built; the test later writes a URL into tbUrl.
            ConfigWrapper.ConfigData.Api.ShowUrl = 1;
            var frm = new ConfigForm(null);
            var raised = 0;
            // Counts how often ResetRibbon is raised and checks that its arguments carry the saved
            // username.
            frm.ResetRibbon += (s, e) => { raised++; Assert.Equal("bob@example.com", e.Api.Username); };
            frm.Show();
            find<TextBox>(frm, "tbUsername").Text = "";
            // An empty username gives one box, writes no INI and leaves the form open.
            var texts = TestEnv.Answer(() => find<Button>(frm, "btnSave").PerformClick(), t => t.Count == 1, DialogResult.OK);
            Assert.Equal(new[] { "Please enter your username." }, texts);
            Assert.False(File.Exists(ini));
            Assert.True(frm.Visible);

            find<TextBox>(frm, "tbUsername").Text = "bob@example.com";
            find<TextBox>(frm, "tbPassword").Text = "bob-pw";
            find<TextBox>(frm, "tbUrl").Text = "http://127.0.0.1:9/";
            // Valid values close the form without a box, raise ResetRibbon once and write the INI,
            // which GetConfigData then reads back.
            find<Button>(frm, "btnSave").PerformClick();
            Assert.Equal(1, raised);
            Assert.False(frm.Visible);
            var saved = ConfigWrapper.GetConfigData(ini, null);
            Assert.Equal("bob@example.com", saved.Api.Username);
            Assert.Equal("http://127.0.0.1:9/", saved.Api.Url);

            frm.Show();
            find<TextBox>(frm, "tbUsername").Text = "eve@example.com";
            // Cancel discards the edit: the shared ConfigData keeps the saved username.
            find<Button>(frm, "btnCancel").PerformClick();
            Assert.Equal("bob@example.com", ConfigWrapper.ConfigData.Api.Username);
            frm.Dispose();
        }
    }
}
