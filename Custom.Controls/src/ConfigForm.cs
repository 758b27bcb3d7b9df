/*
 * Edits the web API credentials and, optionally, its URL, all held in
 * ConfigWrapper.ConfigData.Api. Whenever the form becomes visible, fill copies the stored values
 * into the boxes. save validates them, writes them into that shared Api object and saves, while
 * cancel calls ConfigWrapper.ResetConfigData; both then hide the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Custom.Utils;
using NLog;

namespace Custom.Controls
{
    /// <summary>
    /// The settings dialog: the credentials and, when ShowUrl is set, the URL of the web API.
    /// Saving writes the INI and raises ResetRibbon; the form hides instead of closing.
    /// </summary>
    public class ConfigForm : Form
    {
        private readonly Logger m_Logger;
        private readonly TextBox m_TbUsername;
        private readonly TextBox m_TbPassword;
        private readonly TextBox m_TbUrl;

        public event EventHandler<ResetRibbonEventArgs> ResetRibbon;

        public ConfigForm(Logger logger)
        {
            m_Logger = logger;
            Text = "Settings";
            ClientSize = new Size(420, 150);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;

            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(5) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            m_TbUsername = addRow(table, "Username:", ConfigFunctions.CreateTextbox("tbUsername"));
            m_TbPassword = addRow(table, "Password:", ConfigFunctions.CreateTextbox("tbPassword", true));
            // Decided once, at construction: with ShowUrl other than 1 the URL row never exists
            // and m_TbUrl stays null, which fill and save both check.
            if (ConfigWrapper.ConfigData.Api.ShowUrl == 1)
            {
                m_TbUrl = addRow(table, "Server URL:", ConfigFunctions.CreateTextbox("tbUrl"));
            }

            // Right-to-left flow puts the first-added Cancel at the far right, with Save to its
            // left.
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var btnCancel = new Button { Name = "btnCancel", Text = "Cancel" };
            var btnSave = new Button { Name = "btnSave", Text = "Save" };
            btnCancel.Click += (s, e) => cancel();
            btnSave.Click += (s, e) => save();
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnSave);
            AcceptButton = btnSave;
            CancelButton = btnCancel;

            // The Fill table is added first so the bottom-docked buttons keep their strip, since
            // WinForms docks controls in reverse collection order.
            Controls.Add(table);
            Controls.Add(buttons);
            VisibleChanged += (s, e) => { if (Visible) fill(); };
            FormClosing += (s, e) =>
            {
                // A user close behaves like Cancel and keeps the form for reuse.
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    cancel();
                }
            };
        }

        /// <summary>
        /// Places the pair at row RowCount and then raises RowCount: the first call fills row 0 and
        /// leaves 1. The label is named "lbl" plus the box's name.
        /// </summary>
        private static TextBox addRow(TableLayoutPanel table, string text, TextBox tb)
        {
            table.Controls.Add(ConfigFunctions.CreateLabel(text, "lbl" + tb.Name), 0, table.RowCount);
            table.Controls.Add(tb, 1, table.RowCount);
            table.RowCount++;
            return tb;
        }

        private void fill()
        {
            m_TbUsername.Text = ConfigWrapper.ConfigData.Api.Username;
            m_TbPassword.Text = ConfigWrapper.ConfigData.Api.Password;
            if (m_TbUrl != null)
            {
                m_TbUrl.Text = ConfigWrapper.ConfigData.Api.Url;
            }
        }

        private void save()
        {
            // Without a URL box the stored URL is kept, but it is still validated below.
            var url = m_TbUrl != null ? m_TbUrl.Text.Trim() : ConfigWrapper.ConfigData.Api.Url;
            string error = null;
            // The username is trimmed for the check and when stored; the password is taken as
            // typed, spaces included.
            if (!ConfigFunctions.ValidatesPresenceOf(m_TbUsername.Text.Trim()))
            {
                error = "Please enter your username.";
            }
            else if (!ConfigFunctions.ValidatesPresenceOf(m_TbPassword.Text))
            {
                error = "Please enter your password.";
            }
            else if (!ConfigFunctions.ValidatesUrlOf(url))
            {
                error = "Please enter a valid server URL.";
            }
            // Only the first failing check is reported, and the form stays open.
            if (error != null)
            {
                MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The shared Api object is changed before saving, so it holds the new values even when
            // Save then fails and the dialog stays open.
            var api = ConfigWrapper.ConfigData.Api;
            api.Username = m_TbUsername.Text.Trim();
            api.Password = m_TbPassword.Text;
            api.Url = url;
            if (!ConfigWrapper.Save(m_Logger))
            {
                MessageBox.Show(this, "The settings could not be saved.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Hide();
            // The form is hidden first; listeners get the same Api object that was just saved.
            ResetRibbon?.Invoke(this, new ResetRibbonEventArgs { Api = api });
        }

        private void cancel()
        {
            ConfigWrapper.ResetConfigData(m_Logger);
            Hide();
        }
    }
}
