// Stand-in for Outlook's mail item: a plain-text mail with recipients, named properties and attached mails.
// Text format (mailbox *.txt files, SaveAs, Outbox, OpenSharedItem):
//   header lines "Name: value": From, To (comma-separated), Subject, one line per named property (named by the
//   last segment of its schema name) and "Attachment: <display name>; <length>" per attached mail;
//   then a blank line, the body, and after it, per attached mail, a line break and its text (<length> characters).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public class HostMail : MailItem, Attachments, Recipients, PropertyAccessor
    {
        private const string PropertyPrefix = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/";
        private readonly Host m_Host;
        private readonly List<string> m_Recipients = new List<string>();
        private readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();
        private string m_Subject = string.Empty;
        private string m_Body = string.Empty;

        public HostMail(Host host)
        {
            m_Host = host;
            SenderEmailAddress = string.Empty;
            Attached = new List<KeyValuePair<string, HostMail>>();
        }

        public event ItemEvents_10_OpenEventHandler Open;
        public event ItemEvents_10_PropertyChangeEventHandler PropertyChange;

        public string SenderEmailAddress { get; set; }
        public bool DeleteAfterSubmit { get; set; }
        public List<KeyValuePair<string, HostMail>> Attached { get; }

        public string To
        {
            get { return string.Join(", ", m_Recipients); }
            set
            {
                m_Recipients.Clear();
                m_Recipients.AddRange(Split(value));
                PropertyChange?.Invoke("To");
            }
        }

        public string Subject
        {
            get { return m_Subject; }
            set
            {
                m_Subject = value ?? string.Empty;
                PropertyChange?.Invoke("Subject");
            }
        }

        public string Body
        {
            get { return m_Body; }
            set
            {
                m_Body = value ?? string.Empty;
                PropertyChange?.Invoke("Body");
            }
        }

        // The item is its own Attachments, Recipients and PropertyAccessor collection.
        Attachments _MailItem.Attachments => this;
        Recipients _MailItem.Recipients => this;
        PropertyAccessor _MailItem.PropertyAccessor => this;

        public object Copy()
        {
            // The copy is rebuilt from the text form, so every named property comes back as a
            // string under the fixed string-namespace prefix, whatever its type and schema name
            // were; Outlook's copy keeps the values as they were.
            var copy = Parse(ToString(), m_Host);
            copy.DeleteAfterSubmit = DeleteAfterSubmit;
            return copy;
        }

        public void SaveAs(string Path, object Type)
        {
            // Type is ignored and the text form is always written, whereas Outlook picks the file
            // format (such as .msg or .txt) from Type.
            File.WriteAllText(Path, ToString());
        }

        public void Send()
        {
            m_Host.Deliver(this);
        }

        object Attachments.Add(object Source, object Type, object Position, object DisplayName)
        {
            // Source must be a HostMail, so a file path fails the cast, unlike Outlook, which also
            // attaches files by path; Type and Position are ignored.
            var copy = (HostMail)((HostMail)Source).Copy();
            Attached.Add(new KeyValuePair<string, HostMail>(Convert.ToString(DisplayName), copy));
            return copy;
        }

        object Recipients.Add(string Name)
        {
            m_Recipients.Add(Name);
            PropertyChange?.Invoke("To");
            // Gives back the name string, where Outlook returns a Recipient object.
            return Name;
        }

        bool Recipients.ResolveAll()
        {
            // Only checks that each entry looks like an address, where Outlook resolves names
            // against its address books; an empty list gives true.
            return m_Recipients.All(r => Regex.IsMatch(r, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"));
        }

        object PropertyAccessor.GetProperty(string SchemaName)
        {
            object value;
            if (!m_Properties.TryGetValue(SchemaName, out value))
            {
                throw Missing(SchemaName);
            }
            return value;
        }

        void PropertyAccessor.SetProperty(string SchemaName, object Value)
        {
            m_Properties[SchemaName] = Value;
        }

        void PropertyAccessor.DeleteProperty(string SchemaName)
        {
            if (!m_Properties.Remove(SchemaName))
            {
                throw Missing(SchemaName);
            }
        }

        internal bool RaiseOpen()
        {
            var cancel = false;
            Open?.Invoke(ref cancel);
            return !cancel;
        }

        public override string ToString()
        {
            var text = new StringBuilder();
            text.Append("From: ").Append(SenderEmailAddress).Append('\n');
            text.Append("To: ").Append(To).Append('\n');
            text.Append("Subject: ").Append(m_Subject).Append('\n');
            foreach (var p in m_Properties)
            {
                text.Append(p.Key.Substring(p.Key.LastIndexOf('/') + 1)).Append(": ").Append(p.Value).Append('\n');
            }
            var attached = Attached.Select(a => a.Value.ToString()).ToList();
            for (var i = 0; i < attached.Count; i++)
            {
                text.Append("Attachment: ").Append(Attached[i].Key).Append("; ").Append(attached[i].Length).Append('\n');
            }
            text.Append('\n').Append(m_Body);
            attached.ForEach(a => text.Append('\n').Append(a));
            return text.ToString();
        }

        public static HostMail Parse(string text, Host host)
        {
            var mail = new HostMail(host);
            var attached = new List<KeyValuePair<string, int>>();
            var blank = Regex.Match(text, @"^\r?\n|\r?\n\r?\n");
            var pos = blank.Success ? blank.Index + blank.Length : text.Length;
            foreach (var line in text.Substring(0, blank.Success ? blank.Index : pos).Split('\n').Where(l => l.Contains(':')))
            {
                var colon = line.IndexOf(':');
                var name = line.Substring(0, colon).Trim();
                var value = line.Substring(colon + 1).TrimEnd('\r');
                value = value.StartsWith(" ") ? value.Substring(1) : value;
                switch (name.ToLowerInvariant())
                {
                    case "from":
                        mail.SenderEmailAddress = value;
                        break;
                    case "to":
                        mail.m_Recipients.AddRange(Split(value));
                        break;
                    case "subject":
                        mail.m_Subject = value;
                        break;
                    case "attachment":
                        var semicolon = value.LastIndexOf(';');
                        attached.Add(new KeyValuePair<string, int>(value.Substring(0, semicolon), int.Parse(value.Substring(semicolon + 1))));
                        break;
                    default:
                        mail.m_Properties[PropertyPrefix + name] = value;
                        break;
                }
            }
            var bodyLength = text.Length - pos - attached.Sum(a => a.Value + 1);
            mail.m_Body = text.Substring(pos, bodyLength);
            pos += bodyLength;
            foreach (var a in attached)
            {
                mail.Attached.Add(new KeyValuePair<string, HostMail>(a.Key, Parse(text.Substring(pos + 1, a.Value), host)));
                pos += a.Value + 1;
            }
            return mail;
        }

        // The addresses of a To line (separated by commas or semicolons).
        internal static IEnumerable<string> Split(string addresses)
        {
            return (addresses ?? string.Empty).Split(',', ';').Select(r => r.Trim()).Where(r => r.Length > 0);
        }

        private static COMException Missing(string schemaName)
        {
            return new COMException("The property \"" + schemaName + "\" is unknown or cannot be found.");
        }
    }
}
