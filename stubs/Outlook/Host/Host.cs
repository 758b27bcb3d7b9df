// Stand-in for Outlook itself: the Application object the add-in talks to, owner of the mail window and the
// compose windows, and a thin API through which tests drive it on their own thread (no Application.Run).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;

namespace OutlookHost
{
    public class Host : Application, NameSpace, Inspectors, IRibbonUI
    {
        private readonly MailWindow m_Explorer;
        private readonly List<HostWindow> m_Windows = new List<HostWindow>();
        private readonly HashSet<string> m_Loaded = new HashSet<string>();
        private int m_Sent;

        // Shows the mail window of a mailbox folder (*.txt mails) on the calling thread and loads the add-in.
        public Host(string mailbox, string addInFile) : this(mailbox, FindAddIn(addInFile))
        {
        }

        public Host(string mailbox, Type addInType)
        {
            Mailbox = Path.GetFullPath(mailbox);
            Mails = Directory.GetFiles(Mailbox, "*.txt").OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => HostMail.Parse(File.ReadAllText(f), this)).ToList();
            m_Explorer = new MailWindow(this);
            m_Explorer.FormClosed += (s, e) => Shutdown();
            m_Explorer.Show();
            m_Windows.Add(Active = m_Explorer);
            AddIn = (OutlookAddInBase)Activator.CreateInstance(addInType);
            Extensibility = AddIn.Load(this);
            AddRibbon(m_Explorer, "Microsoft.Outlook.Explorer");
        }

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public string Mailbox { get; }
        public IList<HostMail> Mails { get; }
        public OutlookAddInBase AddIn { get; }
        public IRibbonExtensibility Extensibility { get; }
        public Form Window => m_Explorer;

        // Exceptions of ribbon callbacks and of the add-in's shutdown (Office swallows them).
        public List<string> Errors { get; } = new List<string>();

        // The window the user works in: a compose window or the mail window.
        internal HostWindow Active { get; set; }

        // idMso of the context menu a right-click shows for the current selection (null for none).
        public string ContextMenuId => m_Explorer.ContextMenuId;

        // Ids of the controls in the context menu for the current selection, as it opens.
        public IList<string> ContextMenuItems
        {
            get
            {
                var id = ContextMenuId;
                m_Explorer.Ribbon?.OpenMenu(id);
                return m_Explorer.Ribbon?.Items.Where(i => i.Menu != null && i.Menu.Id == id && i.Kind != "contextMenu")
                    .Select(i => i.Id).ToList() ?? new List<string>();
            }
        }

        // Texts of the mails sent so far (files in the mailbox's Outbox folder, in sending order).
        public IList<string> Outbox
        {
            get
            {
                var outbox = Directory.CreateDirectory(Path.Combine(Mailbox, "Outbox")).FullName;
                return Directory.GetFiles(outbox, "*.txt").OrderBy(f => f, StringComparer.Ordinal).Select(File.ReadAllText).ToList();
            }
        }

        NameSpace Application.Session => this;
        Inspectors Application.Inspectors => this;

        // Loads the add-in assembly (its dependencies resolve from its folder) and finds its OutlookAddInBase type.
        public static Type FindAddIn(string addInFile)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(addInFile));
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                var file = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            return Assembly.LoadFrom(addInFile).GetTypes().First(t => typeof(OutlookAddInBase).IsAssignableFrom(t) && !t.IsAbstract);
        }

        // Selects mails of the list by index (the Explorer's Selection).
        public void Select(params int[] indices)
        {
            Active = m_Explorer;
            m_Explorer.Select(indices);
        }

        public RibbonItem Control(string id)
        {
            return m_Explorer.Control(id);
        }

        public void Click(string id)
        {
            m_Explorer.Click(id);
        }

        public void SetText(string id, string text)
        {
            m_Explorer.SetText(id, text);
        }

        // The New mail button: opens a compose window (null if the add-in cancelled its Open).
        public ComposeWindow NewMail()
        {
            var mail = new HostMail(this);
            var window = new ComposeWindow(this, mail);
            window.FormClosed += (s, e) => Closed(window);
            lock (m_Windows)
            {
                m_Windows.Add(window);
            }
            NewInspector?.Invoke(window);
            if (!mail.RaiseOpen())
            {
                Closed(window);
                window.Dispose();
                return null;
            }
            AddRibbon(window, "Microsoft.Outlook.Mail.Compose");
            window.Show();
            Active = window;
            return window;
        }

        // Closes the mail window: the add-in shuts down.
        public void Close()
        {
            m_Explorer.Close();
        }

        public Explorer ActiveExplorer()
        {
            return m_Explorer;
        }

        public Inspector ActiveInspector()
        {
            return Active as ComposeWindow;
        }

        public object ActiveWindow()
        {
            return Active ?? m_Explorer;
        }

        public object CreateItem(OlItemType ItemType)
        {
            return new HostMail(this);
        }

        public object OpenSharedItem(string Path)
        {
            return HostMail.Parse(File.ReadAllText(Path), this);
        }

        void IRibbonUI.Invalidate()
        {
            Windows().Where(w => w.Ribbon != null).ToList().ForEach(w => w.Post(w.Ribbon.RefreshAll));
        }

        void IRibbonUI.InvalidateControl(string ControlID)
        {
            Windows().Where(w => w.Ribbon != null).ToList().ForEach(w => w.Post(() => w.Ribbon.Refresh(ControlID)));
        }

        // Sends a mail: writes it into the mailbox's Outbox and closes its compose window.
        internal void Deliver(HostMail mail)
        {
            var outbox = Directory.CreateDirectory(Path.Combine(Mailbox, "Outbox")).FullName;
            string file;
            do
            {
                file = Path.Combine(outbox, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff-") + Interlocked.Increment(ref m_Sent).ToString("D6") + ".txt");
            }
            while (File.Exists(file));
            File.WriteAllText(file, mail.ToString());
            foreach (var window in Windows().OfType<ComposeWindow>().Where(w => w.Mail == mail))
            {
                window.Post(window.Close);
            }
        }

        internal void Fail(string callback, Exception ex)
        {
            var text = callback + ": " + ex;
            Console.Error.WriteLine(text);
            lock (Errors)
            {
                Errors.Add(text);
            }
        }

        private void AddRibbon(HostWindow window, string ribbonId)
        {
            if (Extensibility == null)
            {
                return;
            }
            window.Ribbon = new RibbonView(this, window, Extensibility.GetCustomUI(ribbonId));
            if (m_Loaded.Add(ribbonId))
            {
                window.Ribbon.Load();
            }
            window.Ribbon.RefreshAll();
        }

        private List<HostWindow> Windows()
        {
            lock (m_Windows)
            {
                return m_Windows.ToList();
            }
        }

        private void Closed(HostWindow window)
        {
            lock (m_Windows)
            {
                m_Windows.Remove(window);
            }
            Active = Active == window ? m_Explorer : Active;
        }

        private void Shutdown()
        {
            Windows().OfType<ComposeWindow>().ToList().ForEach(w => w.Close());
            Closed(m_Explorer);
            try
            {
                AddIn.Unload();
            }
            catch (Exception ex)
            {
                Fail("Shutdown", ex);
            }
        }
    }
}
