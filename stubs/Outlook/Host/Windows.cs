// Stand-in for Outlook's windows: the mail window (Explorer) and compose windows (Inspector), each a Form
// with a ribbon strip that hands out its handle as an Office window object (IOleWindow).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Custom.Controls.Helper;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public class HostWindow : Form, IOleWindow
    {
        private readonly FlowLayoutPanel m_Home;
        private IntPtr m_Handle;

        internal HostWindow(Host host, string title)
        {
            Host = host;
            Text = title;
            Size = new Size(1100, 700);
            Strip = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Top };
            RibbonView.NewGroup(Strip, out m_Home).Text = "Home";
            Controls.Add(Strip);
            Activated += (s, e) => host.Active = this;
            CreateHandle();
        }

        internal Host Host { get; }
        internal FlowLayoutPanel Strip { get; }
        internal RibbonView Ribbon { get; set; }
        internal virtual string ContextMenuId => null;

        // The current state of a ribbon (or context menu) control.
        public RibbonItem Control(string id)
        {
            return Ribbon.Find(id);
        }

        // Invokes onAction of a visible, enabled button, making this window the active one.
        public new void Click(string id)
        {
            Host.Active = this;
            var item = Ribbon.Find(id);
            if (item.Menu != null && item.Menu.Id != ContextMenuId)
            {
                throw new InvalidOperationException(id + " is not in the context menu of the current selection");
            }
            item.Click();
        }

        // Types into an editBox and commits it (onChange).
        public void SetText(string id, string text)
        {
            Host.Active = this;
            Ribbon.Find(id).SetText(text);
        }

        internal void AddButton(string text, Action click)
        {
            var button = new Button { Text = text, AutoSize = true, MinimumSize = new Size(0, 28) };
            button.Click += (s, e) => click();
            m_Home.Controls.Add(button);
        }

        // Runs the action on this window's thread: now if called there, else queued (BeginInvoke).
        internal void Post(Action action)
        {
            if (IsDisposed)
            {
                return;
            }
            if (!InvokeRequired)
            {
                action();
                return;
            }
            try
            {
                BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
                // Closed meanwhile.
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            m_Handle = Handle;
        }

        void IOleWindow.GetWindow(out IntPtr phwnd)
        {
            phwnd = m_Handle;
        }

        void IOleWindow.ContextSensitiveHelp(bool fEnterMode)
        {
        }
    }

    internal class MailWindow : HostWindow, Explorer
    {
        private readonly ListView m_List = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
        private volatile HostMail[] m_Selected = new HostMail[0];
        private int m_Left, m_Top, m_Width, m_Height;

        internal MailWindow(Host host) : base(host, "Mail - " + host.Mailbox)
        {
            var preview = new TextBox { Dock = DockStyle.Bottom, Height = 150, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            m_List.Columns.Add("From", 220);
            m_List.Columns.Add("Subject", 360);
            m_List.Columns.Add("To", 260);
            foreach (var mail in host.Mails)
            {
                m_List.Items.Add(new ListViewItem(new[] { mail.SenderEmailAddress, mail.Subject, mail.To }) { Tag = mail });
            }
            m_List.SelectedIndexChanged += (s, e) =>
            {
                UpdateSelection();
                preview.Text = m_Selected.Length == 1 ? m_Selected[0].Body : string.Empty;
            };
            m_List.MouseUp += (s, e) =>
            {
                if (e.Button == MouseButtons.Right)
                {
                    UpdateSelection();
                    Ribbon?.OpenMenu(ContextMenuId)?.Show(m_List, e.Location);
                }
            };
            Controls.Add(preview);
            Controls.Add(m_List);
            m_List.BringToFront();
            AddButton("New mail", () => host.NewMail());
            LocationChanged += (s, e) => Track();
            SizeChanged += (s, e) => Track();
            Track();
        }

        internal override string ContextMenuId =>
            m_Selected.Length == 1 ? "ContextMenuMailItem" : m_Selected.Length > 1 ? "ContextMenuMultipleItems" : null;

        Selection Explorer.Selection => new MailSelection(m_Selected);
        /// <summary>
        /// Only reads are offered; in Outlook, Left, Top, Width and Height of an Explorer can also
        /// be set to move or resize it.
        /// </summary>
        int Explorer.Left => m_Left;
        int Explorer.Top => m_Top;
        int Explorer.Width => m_Width;
        int Explorer.Height => m_Height;

        internal void Select(int[] indices)
        {
            m_List.SelectedItems.Clear();
            foreach (var i in indices)
            {
                m_List.Items[i].Selected = true;
            }
            UpdateSelection();
        }

        private void UpdateSelection()
        {
            m_Selected = m_List.SelectedItems.Cast<ListViewItem>().Select(i => (HostMail)i.Tag).ToArray();
        }

        private void Track()
        {
            m_Left = Left;
            m_Top = Top;
            m_Width = Width;
            m_Height = Height;
        }

        private class MailSelection : List<HostMail>, Selection
        {
            public MailSelection(IEnumerable<HostMail> mails) : base(mails)
            {
            }
        }
    }

    public class ComposeWindow : HostWindow, Inspector
    {
        private readonly TextBox m_To = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox m_Subject = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox m_Body = new TextBox { Dock = DockStyle.Fill, Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical };

        internal ComposeWindow(Host host, HostMail mail) : base(host, "Untitled - Message")
        {
            Mail = mail;
            var fields = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            fields.Controls.Add(new Label { Text = "To", AutoSize = true }, 0, 0);
            fields.Controls.Add(m_To, 1, 0);
            fields.Controls.Add(new Label { Text = "Subject", AutoSize = true }, 0, 1);
            fields.Controls.Add(m_Subject, 1, 1);
            Controls.Add(m_Body);
            Controls.Add(fields);
            Strip.BringToFront();
            fields.BringToFront();
            m_Body.BringToFront();
            ShowMail(mail);
            m_To.TextChanged += (s, e) => Edit(string.Join(", ", HostMail.Split(m_To.Text)) != mail.To, () => mail.To = m_To.Text);
            m_Subject.TextChanged += (s, e) => Edit(m_Subject.Text != mail.Subject, () => mail.Subject = m_Subject.Text);
            m_Body.TextChanged += (s, e) => Edit(m_Body.Text != mail.Body, () => mail.Body = m_Body.Text);
            mail.PropertyChange += name => Post(() => ShowMail(mail));
            AddButton("Send", Send);
        }

        public HostMail Mail { get; }
        object Inspector.CurrentItem => Mail;

        public string To
        {
            get { return m_To.Text; }
            set { m_To.Text = value; }
        }

        public string Subject
        {
            get { return m_Subject.Text; }
            set { m_Subject.Text = value; }
        }

        public string Body
        {
            get { return m_Body.Text; }
            set { m_Body.Text = value; }
        }

        // The Send button: sends the mail into the Outbox and closes the window.
        public void Send()
        {
            Host.Active = this;
            Mail.Send();
        }

        private static void Edit(bool changed, Action apply)
        {
            if (changed)
            {
                apply();
            }
        }

        private void ShowMail(HostMail mail)
        {
            if (IsDisposed)
            {
                return;
            }
            Edit(string.Join(", ", HostMail.Split(m_To.Text)) != mail.To, () => m_To.Text = mail.To);
            Edit(m_Subject.Text != mail.Subject, () => m_Subject.Text = mail.Subject);
            Edit(m_Body.Text != mail.Body, () => m_Body.Text = mail.Body);
            Text = (mail.Subject.Length > 0 ? mail.Subject : "Untitled") + " - Message";
        }
    }
}
