// Stand-in for the Office ribbon: renders a customUI document as WinForms controls and calls the add-in's
// callbacks (getLabel, getVisible, onAction, ...) by name on its IRibbonExtensibility object.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace OutlookHost
{
    internal class RibbonView
    {
        private readonly Host m_Host;
        private readonly XElement m_Root;
        private readonly Dictionary<string, ContextMenuStrip> m_Menus = new Dictionary<string, ContextMenuStrip>();
        private readonly ToolTip m_Tips = new ToolTip();

        internal RibbonView(Host host, HostWindow window, string xml)
        {
            m_Host = host;
            Window = window;
            m_Root = string.IsNullOrEmpty(xml) ? new XElement("customUI") : XElement.Parse(xml);
            Build(m_Root, null, window.Strip, null);
        }

        internal HostWindow Window { get; }
        internal List<RibbonItem> Items { get; } = new List<RibbonItem>();

        // A ribbon group: a GroupBox sized to its flow of controls (Mono's GroupBox does not auto-size).
        internal static GroupBox NewGroup(Control strip, out FlowLayoutPanel flow)
        {
            var box = new GroupBox();
            var content = flow = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Location = new Point(3, 16), WrapContents = false };
            EventHandler fit = (s, e) => box.Size = new Size(Math.Max(content.Right, TextRenderer.MeasureText(box.Text, box.Font).Width + 12) + 3, content.Bottom + 3);
            flow.SizeChanged += fit;
            box.TextChanged += fit;
            box.Controls.Add(flow);
            strip.Controls.Add(box);
            return box;
        }

        // Calls onLoad with the host's IRibbonUI.
        internal void Load()
        {
            var onLoad = m_Root.Attribute("onLoad");
            if (onLoad != null)
            {
                Call(onLoad.Value, m_Host);
            }
        }

        internal void RefreshAll()
        {
            // Every get callback of every control is called again at once, while Office calls them
            // again only when the controls are next shown.
            Items.ForEach(Refresh);
        }

        internal void Refresh(string id)
        {
            Items.Where(i => i.Id == id).ToList().ForEach(Refresh);
        }

        // Re-reads the callbacks of a context menu's controls (as when it opens) and returns the menu.
        internal ContextMenuStrip OpenMenu(string idMso)
        {
            ContextMenuStrip strip;
            if (idMso == null || !m_Menus.TryGetValue(idMso, out strip))
            {
                return null;
            }
            Items.Where(i => i.Menu != null && i.Menu.Id == idMso).ToList().ForEach(Refresh);
            return strip;
        }

        internal RibbonItem Find(string id)
        {
            var item = Items.FirstOrDefault(i => i.Id == id);
            if (item == null)
            {
                throw new KeyNotFoundException("No ribbon control " + id);
            }
            if (item.Menu != null && item.Menu.Id == Window.ContextMenuId)
            {
                OpenMenu(item.Menu.Id);
            }
            return item;
        }

        internal void Action(RibbonItem item)
        {
            var onAction = item.Xml.Attribute("onAction");
            if (onAction != null)
            {
                Call(onAction.Value, item);
            }
        }

        internal void Change(RibbonItem item, string text)
        {
            var onChange = item.Xml.Attribute("onChange");
            if (text != (item.Text ?? string.Empty))
            {
                item.Values["text"] = text;
                if (onChange != null)
                {
                    Call(onChange.Value, item, text);
                }
            }
        }

        private void Build(XElement parent, RibbonItem owner, Control panel, ToolStripItemCollection menu)
        {
            foreach (var x in parent.Elements())
            {
                var item = owner;
                if (x.Attribute("id") != null || x.Attribute("idMso") != null)
                {
                    Items.Add(item = new RibbonItem(this, x, owner));
                }
                // Only group, contextMenu, menu, button, labelControl and editBox get a control;
                // any other element, such as tab or checkBox, is only searched for children, so
                // the groups of all tabs share one strip and controls of other kinds are not
                // shown.
                switch (x.Name.LocalName)
                {
                    case "group":
                        FlowLayoutPanel flow;
                        item.Ui = NewGroup(panel, out flow);
                        Build(x, item, flow, null);
                        continue;
                    case "contextMenu":
                        // The menu holds only the add-in's controls, with none of Outlook's own
                        // entries for that idMso.
                        var strip = m_Menus[item.Id] = new ContextMenuStrip();
                        Build(x, item, null, strip.Items);
                        continue;
                    case "menu":
                        var sub = new ToolStripMenuItem();
                        item.Ui = sub;
                        Build(x, item, null, sub.DropDownItems);
                        break;
                    case "button":
                        item.Ui = menu != null ? (object)new ToolStripMenuItem() : new Button { AutoSize = true, MinimumSize = new Size(0, 28) };
                        break;
                    case "labelControl":
                        item.Ui = new Label { AutoSize = true, Margin = new Padding(3, 8, 3, 3) };
                        break;
                    case "editBox":
                        // A fixed width: sizeString and maxLength, which Office applies to an
                        // editBox, have no effect here.
                        item.Ui = new TextBox { Width = 150 };
                        break;
                    default:
                        Build(x, item, panel, menu);
                        continue;
                }
                Attach(item, panel, menu);
            }
        }

        private void Attach(RibbonItem item, Control panel, ToolStripItemCollection menu)
        {
            var tool = item.Ui as ToolStripItem;
            var control = item.Ui as Control;
            if (tool != null)
            {
                menu.Add(tool);
                tool.Click += (s, e) => Action(item);
                return;
            }
            panel.Controls.Add(control);
            control.Click += (s, e) => Action(item);
            if (control is TextBox)
            {
                control.Leave += (s, e) => Change(item, control.Text);
                control.KeyDown += (s, e) =>
                {
                    if (e.KeyCode == Keys.Enter)
                    {
                        Change(item, control.Text);
                    }
                };
            }
        }

        private void Refresh(RibbonItem item)
        {
            foreach (var a in item.Xml.Attributes().Where(a => a.Name.LocalName.StartsWith("get")))
            {
                item.Values[a.Name.LocalName.Substring(3).ToLowerInvariant()] = Call(a.Value, item);
            }
            item.Apply(m_Tips);
        }

        private object Call(string name, params object[] args)
        {
            var target = m_Host.Extensibility;
            try
            {
                var method = target.GetType().GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
                if (method == null)
                {
                    throw new MissingMethodException(target.GetType().FullName, name);
                }
                return method.Invoke(target, args);
            }
            catch (Exception ex)
            {
                m_Host.Fail(name, ex is TargetInvocationException ? ex.InnerException : ex);
                return null;
            }
        }
    }

    // One control of a customUI document and its current state (static attributes and callback results).
    public class RibbonItem : IRibbonControl
    {
        private readonly RibbonView m_View;

        internal RibbonItem(RibbonView view, XElement xml, RibbonItem parent)
        {
            m_View = view;
            Xml = xml;
            Parent = parent;
            Id = (string)xml.Attribute("id") ?? (string)xml.Attribute("idMso");
            Menu = Kind == "contextMenu" ? this : parent?.Menu;
            foreach (var a in xml.Attributes().Where(a => !a.Name.LocalName.StartsWith("get") && !a.Name.LocalName.StartsWith("on")))
            {
                Values[a.Name.LocalName.ToLowerInvariant()] = a.Value;
            }
        }

        public string Id { get; }
        public object Context => Menu != null ? (m_View.Window as Explorer)?.Selection : (object)m_View.Window;
        public string Kind => Xml.Name.LocalName;
        public RibbonItem Parent { get; }
        public string Label => Get("label") as string;
        public bool Visible => Flag("visible");
        public bool Enabled => Flag("enabled");
        public Image Image => Get("image") as Image;
        public string ScreenTip => Get("screentip") as string;
        public string SuperTip => Get("supertip") as string;
        /// <summary>
        /// Held but not shown by Apply, unlike Office, which shows key tips when Alt is pressed.
        /// </summary>
        public string KeyTip => Get("keytip") as string;
        public string Text => Get("text") as string;
        internal XElement Xml { get; }
        internal RibbonItem Menu { get; }
        internal object Ui { get; set; }
        internal Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        // Clicks the control as a user would: hidden or disabled controls (or parents) cannot be clicked.
        internal void Click()
        {
            for (var i = this; i != null; i = i.Parent)
            {
                if (!i.Visible || !i.Enabled)
                {
                    throw new InvalidOperationException(Id + " is hidden or disabled");
                }
            }
            m_View.Action(this);
        }

        internal void SetText(string text)
        {
            ((Control)Ui).Text = text;
            m_View.Change(this, text);
        }

        internal void Apply(ToolTip tips)
        {
            var image = Flag("showimage") ? Image : null;
            // Screen tip and super tip are joined into one plain tooltip, where Office shows the
            // screen tip as a title above the super tip.
            var tip = string.Join(Environment.NewLine, new[] { ScreenTip, SuperTip }.Where(t => !string.IsNullOrEmpty(t)));
            var tool = Ui as ToolStripItem;
            var control = Ui as Control;
            if (tool != null)
            {
                tool.Text = Label;
                tool.Image = image;
                tool.ToolTipText = tip;
                tool.Visible = Visible;
                tool.Enabled = Enabled;
            }
            if (control == null)
            {
                return;
            }
            control.Visible = Visible;
            control.Enabled = Enabled;
            tips.SetToolTip(control, tip);
            // An editBox shows its text but not its label, which Office draws beside the box.
            control.Text = control is TextBox ? (control.Focused ? control.Text : Text ?? string.Empty) : Label;
            var button = control as Button;
            if (button != null)
            {
                var large = (Get("size") as string) == "large";
                var old = button.Image;
                button.Image = image == null ? null : new Bitmap(image, large ? new Size(32, 32) : new Size(16, 16));
                button.TextImageRelation = large ? TextImageRelation.ImageAboveText : TextImageRelation.ImageBeforeText;
                old?.Dispose();
            }
        }

        private object Get(string key)
        {
            object value;
            return Values.TryGetValue(key, out value) ? value : null;
        }

        private bool Flag(string key)
        {
            var value = Get(key);
            return value is bool ? (bool)value : !(value is string) || (string)value == "true" || (string)value == "1";
        }
    }
}
