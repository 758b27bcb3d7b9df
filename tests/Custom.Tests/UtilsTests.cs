/*
 * Checks the utility classes directly, each test in its own temp folder: ConfigWrapper reading and
 * writing the INI with encrypted credentials and defaults for bad values, the ConfigFunctions INI
 * reader and validators, and the ArchiveFunctions parsing of search text in the form "Key:value;"
 * together with the caret lookups and control fillers built on it. It also checks the SQLite
 * adapters' queue and CRUD calls, including what they return after Dispose, and that every
 * generated resource is present.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Custom.Utils;
using Custom.Utils.Sqlite;
using Custom.Utils.Sqlite.Models;
using Xunit;

namespace Custom.Tests
{
    /// <summary>
    /// In the Config collection because these tests change the static ConfigWrapper data the other
    /// classes also use.
    /// </summary>
    [Collection("Config")]
    public class UtilsTests : IDisposable
    {
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "custom-tests-" + Guid.NewGuid().ToString("N"));

        public UtilsTests()
        {
            Directory.CreateDirectory(m_Dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_Dir, true);
        }

        [Fact]
        public void ConfigWrapperSavesEncryptedCredentialsAndReadsThemBack()
        {
            var ini = Path.Combine(m_Dir, "config.ini");
            // The file doesn't exist yet, so the values read next are the built-in defaults.
            ConfigWrapper.Init(ini, null);
            Assert.Equal(60000, ConfigWrapper.ConfigData.Api.Timeout);
            Assert.Equal("http://127.0.0.1:8765/", ConfigWrapper.ConfigData.Api.Url);
            Assert.Equal("release", ConfigWrapper.ConfigData.Logger.Level);

            ConfigWrapper.ConfigData.Api.Username = "alice@example.com";
            ConfigWrapper.ConfigData.Api.Password = "secret";
            // Save returns true when the INI has been written.
            Assert.True(ConfigWrapper.Save(null));

            var text = File.ReadAllText(ini);
            // Neither the username nor the password appears as plain text in the file.
            Assert.DoesNotContain("alice", text);
            Assert.DoesNotContain("secret", text);
            ConfigWrapper.ConfigData.Api.Username = "changed";
            // ResetConfigData reloads the data from the INI, so the unsaved "changed" is dropped
            // and the saved username comes back decrypted.
            ConfigWrapper.ResetConfigData(null);
            Assert.Equal("alice@example.com", ConfigWrapper.ConfigData.Api.Username);
            // GetConfigData reads a separate copy from the given path, decrypting the password.
            var data = ConfigWrapper.GetConfigData(ini, null);
            Assert.Equal("secret", data.Api.Password);
            Assert.Equal(60000, data.Api.Timeout);
        }

        [Fact]
        public void ConfigWrapperFallsBackForBadValues()
        {
            var ini = Path.Combine(m_Dir, "bad.ini");
            // Each bad value falls back to its default: timeout "soon" gives 60000, and the plain
            // url gives the default URL, since url is read as encrypted. Size "x" gives 100,
            // interval "-" gives 1000, and Docking "top" gives "left". logintimeout 7 is valid and
            // kept, and the missing Level gives "release".
            File.WriteAllText(ini, "[Api]\ntimeout = soon\nlogintimeout = 7\nurl = not-encrypted\n[Logger]\nsize = x\n[Timer]\ninterval = -\n[Taskpane]\nDocking = top\n");
            var data = ConfigWrapper.GetConfigData(ini, null);
            Assert.Equal(60000, data.Api.Timeout);
            Assert.Equal(7, data.Api.LoginTimeout);
            Assert.Equal("http://127.0.0.1:8765/", data.Api.Url);
            Assert.Equal(100, data.Logger.Size);
            Assert.Equal(1000, data.Timer.Interval);
            Assert.Equal("left", data.TaskPaneData.Docking);
            Assert.Equal("release", data.Logger.Level);
        }

        [Fact]
        public void ConfigFunctionsReadIniItemsAndValidate()
        {
            var ini = Path.Combine(m_Dir, "items.ini");
            // Only the named section is read, the line starting with ";" is skipped, and "key"
            // finds "Key", so the match ignores case. The value keeps its inner space.
            File.WriteAllText(ini, "[Other]\nkey = wrong\n[Main]\n; key = comment\nKey = right value\n");
            Assert.Equal("right value", ConfigFunctions.GetIniItem(ini, "key", "Main"));
            // A missing key and a missing file both give "".
            Assert.Equal("", ConfigFunctions.GetIniItem(ini, "missing", "Main"));
            Assert.Equal("", ConfigFunctions.GetIniItem(Path.Combine(m_Dir, "none.ini"), "key", "Main"));

            Assert.False(ConfigFunctions.ValidatesPresenceOf(""));
            Assert.True(ConfigFunctions.ValidatesUrlOf("http://127.0.0.1:8765/"));
            Assert.False(ConfigFunctions.ValidatesUrlOf("no url"));
            Assert.True(ConfigFunctions.ValidatesEmailOf("bob@example.org"));
            Assert.False(ConfigFunctions.ValidatesEmailOf("bob at example.org"));
            // Plus sign, spaces, parentheses and dash are all accepted in a phone number.
            Assert.True(ConfigFunctions.ValidatesPhoneNrOf("+49 (0) 30-123 456"));
            Assert.False(ConfigFunctions.ValidatesPhoneNrOf("call me"));
            // A null argument gives an empty string.
            Assert.Equal(string.Empty, ConfigFunctions.GetProductVersionFromRegistry(null));
            Assert.True(ConfigFunctions.CreateTextbox("tbPassword", true).UseSystemPasswordChar);
        }

        [Fact]
        public void ArchiveFunctionsParseSearchText()
        {
            // Trace: "Subject:offer" gives Subject = offer, "free text" has no colon and is kept
            // as the free text that ParseEmptyKeyData returns, and "To:" gives To = "". "x:y:z"
            // has two colons and is dropped.
            var dict = ArchiveFunctions.ParseData("Subject:offer;free text;To:;x:y:z");
            Assert.Equal("offer", dict["Subject"]);
            Assert.Equal("free text", ArchiveFunctions.ParseEmptyKeyData(dict));
            Assert.Equal("", dict["To"]);
            Assert.False(dict.ContainsKey("x"));
            Assert.Equal("", ArchiveFunctions.ParseEmptyKeyData(ArchiveFunctions.ParseData("")));
            // A key or free text given twice: the last one counts.
            var twice = ArchiveFunctions.ParseData("From:a;one;From:b;two");
            Assert.Equal("b", twice["From"]);
            Assert.Equal("two", ArchiveFunctions.ParseEmptyKeyData(twice));

            // The result's order follows the allowed list, not the text; From is allowed but
            // absent, so it is skipped. A null list gives an empty result.
            var valid = ArchiveFunctions.ParseValidKeys(dict, new List<string> { "To", "Subject", "From" });
            Assert.Equal(new[] { "To", "Subject" }, valid.Keys.ToArray());
            Assert.Empty(ArchiveFunctions.ParseValidKeys(dict, null));
            Assert.Equal("offer", ArchiveFunctions.GetDictValue(valid, "Subject"));
            // A key that is not present gives "".
            Assert.Equal("", ArchiveFunctions.GetDictValue(valid, "From"));

            // "To:;Subject:offer;": the caret in the second pair finds Subject.
            Assert.Equal("To", ArchiveFunctions.GetDictKeyByCarretPos(2, valid));
            // In that text, positions 0 to 3 cover "To:;" and position 4 onward the Subject pair;
            // 99 lies past the end and gives "".
            Assert.Equal("Subject", ArchiveFunctions.GetDictKeyByCarretPos(6, valid));
            Assert.Equal("offer", ArchiveFunctions.GetDictValueAtCarretPos(6, valid));
            Assert.Equal("", ArchiveFunctions.GetDictKeyByCarretPos(99, valid));

            // Removes To, whose value is empty.
            ArchiveFunctions.RemoveEmptyValues(valid);
            Assert.Equal(new[] { "Subject" }, valid.Keys.ToArray());
            var tb = new TextBox();
            ArchiveFunctions.SetTextboxText(tb, valid, false);
            Assert.Equal("Subject:offer", tb.Text);
            // With true, a trailing ";" is added and the caret moves to the end of the text.
            ArchiveFunctions.SetTextboxText(tb, valid, true);
            Assert.Equal("Subject:offer;", tb.Text);
            Assert.Equal(tb.Text.Length, tb.SelectionStart);
        }

        [Fact]
        public void ArchiveFunctionsFillControlsAndClearTheTempPath()
        {
            var table = new TableLayoutPanel { ColumnCount = 2 };
            var clicks = 0;
            // One row per key: column 0 holds "Key:" labels and column 1 value labels that get the
            // click handler.
            ArchiveFunctions.SetTableControls(table, new List<string> { "From", "To" }, null, null, (s, e) => clicks++);
            Assert.Equal(2, table.RowCount);
            Assert.Equal("To:", table.GetControlFromPosition(0, 1).Text);
            // SetTableValues writes the given text into each value label.
            ArchiveFunctions.SetTableValues(table, "-");
            Assert.Equal("-", table.GetControlFromPosition(1, 0).Text);
            ((Label)table.GetControlFromPosition(1, 1)).GetType().GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(table.GetControlFromPosition(1, 1), new object[] { EventArgs.Empty });
            Assert.Equal(1, clicks);

            var lv = new ListView { Width = 300 };
            lv.Columns.Add("Mail");
            ArchiveFunctions.ResetListViewWidth(lv);
            // The single column fills the width left after a vertical scroll bar and 2 more
            // pixels.
            Assert.Equal(300 - SystemInformation.VerticalScrollBarWidth - 2, lv.Columns[0].Width);

            var temp = Path.Combine(m_Dir, "temp");
            Directory.CreateDirectory(Path.Combine(temp, "sub"));
            File.WriteAllText(Path.Combine(temp, "sub", "a.msg"), "x");
            // Deletes everything inside, subfolders included, but keeps the folder itself.
            ArchiveFunctions.ClearTempPath(temp, NLog.LogManager.GetLogger("test"));
            Assert.True(Directory.Exists(temp));
            Assert.Empty(Directory.GetFileSystemEntries(temp));
        }

        [Fact]
        public void CustomSqliteAdapterHandsOutQueuedItemsOnce()
        {
            // The db folder does not exist yet; the test relies on the adapter creating it.
            var path = Path.Combine(m_Dir, "db", "queue.sqlite");
            using (var adapter = new CustomSqliteAdapter(path))
            {
                var id = adapter.Insert(new ListItem { Addresses = "a@example.com;b@example.com", ListItemType = 1 });
                Assert.True(id > 0);
                adapter.Insert(new ReportItem { Data = new byte[] { 1, 2, 3 } });
                var date = new DateTime(2026, 12, 1, 10, 0, 0);
                adapter.Insert(new RequestReportItem { Date = date });

                // GetAndDeleteList returns the queued rows of one type and deletes them, so the
                // second call is empty; each item type has its own table, so the other queued
                // items are untouched.
                var lists = adapter.GetAndDeleteList<ListItem>().ToList();
                Assert.Single(lists);
                Assert.Equal("a@example.com;b@example.com", lists[0].Addresses);
                Assert.Equal(1, lists[0].ListItemType);
                Assert.Empty(adapter.GetAndDeleteList<ListItem>());
                Assert.Equal(new byte[] { 1, 2, 3 }, adapter.GetAndDeleteList<ReportItem>().Single().Data);
                Assert.Equal(date, adapter.GetAndDeleteList<RequestReportItem>().Single().Date);
            }
        }

        [Fact]
        public void SqliteAdapterBaseCrudAndDefaultsAfterDispose()
        {
            var path = Path.Combine(m_Dir, "crud.sqlite");
            var adapter = new CustomSqliteAdapter(path);
            var id = adapter.Insert<int>(new ListItem { Addresses = "a@example.com", ListItemType = 0 });
            var item = adapter.Get<ListItem>(id);
            Assert.Equal("a@example.com", item.Addresses);
            item.Addresses = "c@example.com";
            // Update and Delete return the count of changed rows: 1 here.
            Assert.Equal(1, adapter.Update(item));
            Assert.Equal("c@example.com", adapter.GetList<ListItem>().Single().Addresses);
            Assert.Equal(1, adapter.Delete(item));
            Assert.Null(adapter.Get<ListItem>(id));

            // After Dispose, no call throws: reads give null and writes give 0.
            adapter.Dispose();
            Assert.Null(adapter.Get<ListItem>(1));
            Assert.Null(adapter.GetList<ListItem>());
            Assert.Equal(0, adapter.Insert<int>(new ListItem { Addresses = "d@example.com" }));
            Assert.Equal(0, adapter.Update(item));
            Assert.Equal(0, adapter.Delete(item));
            Assert.Null(adapter.GetAndDeleteList<ListItem>());

            var configPath = Path.Combine(m_Dir, "config.sqlite");
            // true makes the adapter create the ConfigItem table, which is checked through
            // sqlite_master; SQLite returns the count as a long, hence 1L.
            new ConfigSqliteAdapter(configPath, true).Dispose();
            using (var conn = new SQLiteConnection("Data Source=" + configPath))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                cmd.CommandText = "select count(*) from sqlite_master where name = 'ConfigItem'";
                Assert.Equal(1L, cmd.ExecuteScalar());
            }
        }

        [Fact]
        public void ResourcesServeEveryBitmapIconAndString()
        {
            Assert.IsType<System.Drawing.Bitmap>(Custom.Resources.Resource.GetObject("Spam64"));
            Assert.Equal("Custom", Custom.Resources.Resource.GetString("CompanyName"));
            Assert.Null(Custom.Resources.Resource.GetString("NoSuchName"));
            // The ResourceManager and Culture properties are excluded; Culture is null unless set,
            // so it would fail the not-null check.
            var props = typeof(Custom.Resources.Properties.Resources).GetProperties()
                .Where(p => p.PropertyType != typeof(System.Resources.ResourceManager) && p.PropertyType != typeof(System.Globalization.CultureInfo));
            foreach (var prop in props)
            {
                Assert.True(prop.GetValue(null) != null, prop.Name);
            }
            Assert.NotNull(Custom.Resources.Properties.Resources.CompanyIcon.ToBitmap());
        }
    }
}
