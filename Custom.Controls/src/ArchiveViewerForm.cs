/*
 * Lets the user search a server-side mail archive and mark hits private. The search button parses
 * the box into m_SearchData, mirrors it in the key table and hands a copy plus the chosen year to
 * WebApiWrapper on a background task. The hits land in m_Results and fill the list view, whose
 * items keep their ArchiveMail in Tag. Background work returns to the UI thread through
 * onUiThread, which needs the handle created in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Custom.Utils;
using Custom.WebApi;
using Custom.WebApi.Archive;
using Custom.WebApi.Login;
using NLog;

namespace Custom.Controls
{
    /// <summary>
    /// Searches the user's mail archive on the server. The search box takes "key:value;" pairs
    /// for the valid keys and free text; the results can be marked private.
    /// </summary>
    public class ArchiveViewerForm : Form
    {
        /// <summary>
        /// The order fixes each key's row in m_TableKeys: showSearchData and keyLabel_Click both
        /// map row i to m_ValidKeys[i].
        /// </summary>
        private static readonly List<string> m_ValidKeys = new List<string> { "From", "To", "Subject", "Body" };

        private readonly Logger m_Logger;
        private readonly TextBox m_TbSearch;
        private readonly ComboBox m_CbYear;
        private readonly Button m_BtnPrivate;
        private readonly TableLayoutPanel m_TableKeys;
        private readonly ListView m_LvResults;
        private readonly Label m_LblStatus;
        /// <summary>
        /// The key "" holds free text; the search button and ResetSearch replace the whole
        /// dictionary rather than editing it.
        /// </summary>
        private Dictionary<string, string> m_SearchData = new Dictionary<string, string>();
        private List<ArchiveMail> m_Results = new List<ArchiveMail>();

        public bool IsLoggedIn { get; set; }
        public bool IsInit { get; private set; }
        public bool IsFirstRun { get; set; }

        public bool SetPrivateButtonEnabled
        {
            set { onUiThread(() => m_BtnPrivate.Enabled = value); }
        }

        public ArchiveViewerForm(Logger logger)
        {
            m_Logger = logger;
            IsFirstRun = true;
            Text = "Archive";
            ClientSize = new Size(640, 420);

            var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34, WrapContents = false };
            m_TbSearch = new TextBox { Name = "tbSearch", Width = 330 };
            var btnSearch = new Button { Name = "btnSearch", Text = "Search" };
            m_CbYear = new ComboBox { Name = "cbYear", DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
            m_BtnPrivate = new Button { Name = "btnPrivate", Text = "Private", Enabled = false };
            top.Controls.AddRange(new Control[] { m_TbSearch, btnSearch, m_CbYear, m_BtnPrivate });
            AcceptButton = btnSearch;
            // Parses first, then refreshes only the key table (false keeps the user's own text in
            // the box), then searches; the returned Task is not awaited.
            btnSearch.Click += (s, e) => { m_SearchData = parseSearchText(); showSearchData(false); PerformSearchTask(); };
            m_BtnPrivate.Click += (s, e) => markSelectedPrivate();

            m_TableKeys = new TableLayoutPanel { Dock = DockStyle.Left, Width = 200, ColumnCount = 2 };
            // Hovered labels turn blue and back. SetTableControls gives both the key label and the
            // value label of a row all three handlers, so clicking either one runs keyLabel_Click.
            ArchiveFunctions.SetTableControls(m_TableKeys, m_ValidKeys, (s, e) => ((Label)s).ForeColor = Color.Blue,
                (s, e) => ((Label)s).ForeColor = SystemColors.ControlText, keyLabel_Click);

            m_LvResults = new ListView { Name = "lvResults", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.None };
            m_LvResults.Columns.Add("Mail");
            m_LvResults.Resize += (s, e) => ArchiveFunctions.ResetListViewWidth(m_LvResults);
            m_LblStatus = new Label { Name = "lblStatus", Dock = DockStyle.Bottom, Height = 20 };

            // The Fill list view goes in first because WinForms docks controls in reverse
            // collection order, so it gets only the space that the top bar, status label and key
            // table leave.
            Controls.Add(m_LvResults);
            Controls.Add(m_TableKeys);
            Controls.Add(m_LblStatus);
            Controls.Add(top);
            setYears(ConfigWrapper.ConfigData.Years.Data);
            // The handle ties the form to the UI thread, so background tasks can BeginInvoke.
            CreateHandle();
            FormClosing += (s, e) =>
            {
                // Only a user close becomes Hide; other close reasons, such as the owner closing
                // or Windows shutting down, close the form.
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    Hide();
                }
            };
        }

        /// <summary>
        /// Logs in to the web API unless that already happened.
        /// </summary>
        public void Init()
        {
            if (!IsLoggedIn)
            {
                LoginResponse response;
                string errorMsg;
                IsLoggedIn = WebApiWrapper.DoLogin((int)LoginRequestLanguage.German, out response, out errorMsg);
                if (!IsLoggedIn)
                {
                    m_Logger?.Error("Archive login failed: {0}", errorMsg);
                }
            }
            // Set even when the login failed, so IsInit only says that Init ran; IsLoggedIn says
            // whether it worked.
            IsInit = true;
        }

        public string GetSearchData(string key)
        {
            return ArchiveFunctions.GetDictValue(m_SearchData, key);
        }

        public void SetSearchData(string key, string value)
        {
            // Rewrites both the search box and the key table, but does not start a search.
            m_SearchData[key] = value;
            showSearchData();
        }

        public int GetSearchCount()
        {
            return m_Results.Count;
        }

        public void ResetSearch()
        {
            // showResults touches controls directly, so this must be called on the UI thread.
            m_SearchData = new Dictionary<string, string>();
            m_Results = new List<ArchiveMail>();
            showSearchData();
            showResults();
        }

        /// <summary>
        /// Searches the archive in the background and lists the results.
        /// </summary>
        public Task PerformSearchTask()
        {
            // A copy, so later edits to m_SearchData cannot change the request in flight; empty
            // values are dropped, so a bare "From:" is not sent.
            var search = new Dictionary<string, string>(m_SearchData);
            ArchiveFunctions.RemoveEmptyValues(search);
            // The first item, "All", is a string rather than an int, so it maps to year 0, which
            // the search treats as every year.
            var year = m_CbYear.SelectedItem is int ? (int)m_CbYear.SelectedItem : 0;
            m_LblStatus.Text = "Searching...";
            return Task.Run(() =>
            {
                SearchArchiveResponse response;
                string errorMsg;
                var found = WebApiWrapper.DoSearchArchive(search, year, out response, out errorMsg);
                onUiThread(() =>
                {
                    // A failed call and a null result list both give an empty list; showResults
                    // writes "0 mails found" first, and the failure message then replaces it.
                    m_Results = found ? response.result ?? new List<ArchiveMail>() : new List<ArchiveMail>();
                    showResults();
                    if (!found)
                    {
                        m_LblStatus.Text = "Search failed: " + errorMsg;
                    }
                });
            });
        }

        /// <summary>
        /// Fetches the archive's years, keeps them in the configuration and offers them.
        /// </summary>
        public Task PerformGetYearsTask()
        {
            return Task.Run(() =>
            {
                GetArchiveYearsResponse response;
                string errorMsg;
                if (WebApiWrapper.DoGetArchiveYears(out response, out errorMsg))
                {
                    // The years are stored as one ';'-joined string, e.g. the list 1, 2 becomes
                    // "1;2", the form that setYears splits.
                    var years = string.Join(";", response.result);
                    ConfigWrapper.ConfigData.Years.Data = years;
                    ConfigWrapper.Save(m_Logger);
                    onUiThread(() => setYears(years));
                }
                else
                {
                    m_Logger?.Error("Archive years failed: {0}", errorMsg);
                }
            });
        }

        /// <summary>
        /// Example: "From:a;Subject:b;Foo:c;word" parses to From=a, Subject=b, Foo=c and ""=word.
        /// ParseValidKeys keeps From and Subject; Foo is dropped, and so would "from:a" be, since
        /// matching is case-sensitive. The free text is then added back under "".
        /// </summary>
        private Dictionary<string, string> parseSearchText()
        {
            var dict = ArchiveFunctions.ParseData(m_TbSearch.Text);
            var retVal = ArchiveFunctions.ParseValidKeys(dict, m_ValidKeys);
            var freeText = ArchiveFunctions.ParseEmptyKeyData(dict);
            if (!string.IsNullOrEmpty(freeText))
            {
                retVal.Add(string.Empty, freeText);
            }
            return retVal;
        }

        private void showSearchData(bool withTextbox = true)
        {
            onUiThread(() =>
            {
                if (withTextbox)
                {
                    ArchiveFunctions.SetTextboxText(m_TbSearch, m_SearchData, false);
                }
                for (var row = 0; row < m_ValidKeys.Count; row++)
                {
                    // Column 1 of row i shows the value for m_ValidKeys[i], or "" when it is
                    // absent; free text has no row.
                    m_TableKeys.GetControlFromPosition(1, row).Text = GetSearchData(m_ValidKeys[row]);
                }
            });
        }

        private void showResults()
        {
            m_LvResults.BeginUpdate();
            m_LvResults.Items.Clear();
            foreach (var mail in m_Results)
            {
                // Tag keeps the ArchiveMail so markSelectedPrivate can send its id and redraw the
                // row.
                m_LvResults.Items.Add(new ListViewItem(itemText(mail)) { Tag = mail });
            }
            m_LvResults.EndUpdate();
            ArchiveFunctions.ResetListViewWidth(m_LvResults);
            m_LblStatus.Text = string.Format("{0} mails found", m_Results.Count);
        }

        private static string itemText(ArchiveMail mail)
        {
            return string.Format("{0:yyyy-MM-dd}  {1}  {2}{3}", mail.date, mail.from, mail.subject, mail.isPrivate ? "  (private)" : "");
        }

        private void setYears(string years)
        {
            m_CbYear.Items.Clear();
            m_CbYear.Items.Add("All");
            // A null string counts as empty; each ';'-separated part must be an integer, otherwise
            // int.Parse throws FormatException.
            foreach (var year in (years ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                m_CbYear.Items.Add(int.Parse(year));
            }
            m_CbYear.SelectedIndex = 0;
        }

        private void keyLabel_Click(object sender, EventArgs e)
        {
            var row = m_TableKeys.GetRow((Control)sender);
            // Adds a ';' only when the text does not already end a pair. Clicking the From row
            // turns empty text into "From:", and turns both "Subject:x" and "Subject:x;" into
            // "Subject:x;From:".
            m_TbSearch.AppendText((m_TbSearch.Text.Length == 0 || m_TbSearch.Text.EndsWith(";") ? "" : ";") + m_ValidKeys[row] + ":");
            m_TbSearch.Focus();
        }

        private void markSelectedPrivate()
        {
            // The selection is copied on the UI thread before the background task reads it.
            var items = m_LvResults.SelectedItems.Cast<ListViewItem>().ToList();
            Task.Run(() =>
            {
                // One request per mail, one after another; a failure is logged and the loop goes
                // on with the next mail.
                foreach (var item in items)
                {
                    var mail = (ArchiveMail)item.Tag;
                    SetArchiveMailPrivateResponse response;
                    string errorMsg;
                    if (WebApiWrapper.DoSetArchiveMailPrivate(mail.id, out response, out errorMsg))
                    {
                        mail.isPrivate = true;
                        onUiThread(() => item.Text = itemText(mail));
                    }
                    else
                    {
                        m_Logger?.Error("Mark private failed: {0}", errorMsg);
                    }
                }
            });
        }

        private void onUiThread(Action action)
        {
            // BeginInvoke posts the action without waiting, so background callers never block on
            // the UI thread.
            if (InvokeRequired)
            {
                BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
