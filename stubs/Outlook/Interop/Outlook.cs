// Stand-in for the Outlook object model: only the members the add-in calls; the host program implements them.
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0
    }

    public enum OlAttachmentType
    {
        olByValue = 1
    }

    public enum OlSaveAsType
    {
        olMSGUnicode = 9
    }

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void ItemEvents_10_OpenEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_PropertyChangeEventHandler(string Name);

    public interface Application
    {
        NameSpace Session { get; }
        Inspectors Inspectors { get; }
        Explorer ActiveExplorer();
        Inspector ActiveInspector();
        object ActiveWindow();
        object CreateItem(OlItemType ItemType);
    }

    public interface NameSpace
    {
        object OpenSharedItem(string Path);
    }

    public interface Explorer
    {
        Selection Selection { get; }
        int Left { get; }
        int Top { get; }
        int Width { get; }
        int Height { get; }
    }

    /// <summary>
    /// Only Count and enumeration are here, while Outlook's Selection also offers Item by index,
    /// among other members.
    /// </summary>
    public interface Selection : IEnumerable
    {
        int Count { get; }
    }

    public interface Inspector
    {
        object CurrentItem { get; }
    }

    public interface Inspectors
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public interface _MailItem
    {
        Attachments Attachments { get; }
        Recipients Recipients { get; }
        PropertyAccessor PropertyAccessor { get; }
        string Subject { get; set; }
        string Body { get; set; }
        string SenderEmailAddress { get; }
        bool DeleteAfterSubmit { get; set; }
        object Copy();
        void SaveAs(string Path, object Type);
        void Send();
    }

    public interface MailItem : _MailItem
    {
        event ItemEvents_10_OpenEventHandler Open;
        event ItemEvents_10_PropertyChangeEventHandler PropertyChange;
    }

    public interface Attachments
    {
        object Add(object Source, object Type, object Position, object DisplayName);
    }

    public interface Recipients
    {
        /// <summary>
        /// Add returns a plain object here, whereas Outlook's Recipients.Add returns a Recipient.
        /// </summary>
        object Add(string Name);
        bool ResolveAll();
    }

    public interface PropertyAccessor
    {
        object GetProperty(string SchemaName);
        void SetProperty(string SchemaName, object Value);
        void DeleteProperty(string SchemaName);
    }
}
