/*
 * Hooks Outlook mail events for one inspector window: the constructor subscribes to the current
 * item's open and property-change events when that item is a mail item. Property changes are
 * logged, then checked against the custom ribbon's encryption state. A task-pane handler forces a
 * pane back to visible.
 */
namespace TorriRa.Helper
{
    using Custom.Utils;
    using System;
    using System.Windows.Threading;
    using Microsoft.Office.Interop.Outlook;
    using Microsoft.Office.Tools;

    public class InspectorWrapper
    {
    private Inspector m_Inspector;

    public InspectorWrapper(Inspector inspector)
    {
        m_Inspector = inspector;
        var mailItem = m_Inspector.CurrentItem as MailItem;
        // Only mail items get handlers; any other item type leaves the wrapper idle.
        if (mailItem != null)
        {
            mailItem.Open += MailItem_Open;
            mailItem.PropertyChange += MailItem_PropertyChange;
        }
    }

    private void MailItem_Open(ref bool Cancel)
    {
    }

    private void MailItem_PropertyChange(string Name)
    {
        Globals.ThisAddIn.Logger.Debug("MailItem_PropertyChange Name: {0}", Name);

        // The ribbon may not exist yet, so the handler returns before reading its state.
        if (Globals.ThisAddIn.GetCustomRibbon == null)
            return;

        if (Globals.ThisAddIn.GetCustomRibbon.IsEncryptChosen
            || Globals.ThisAddIn.GetCustomRibbon.ControlAttributes.BtnEncrypt.IsEnabled)
        {
            var itemName = Name.ToLower();
        }
    }

    private void CustomTaskPane_VisibleChanged(object sender, EventArgs e)
    {
        // Visible is set through BeginInvoke rather than inline, so the pane is shown again after
        // the current visibility change completes.
        if (sender is CustomTaskPane pane)
            Dispatcher.CurrentDispatcher.BeginInvoke((System.Action)(() =>
            {
                pane.Visible = true;
            }));
    }
    }
}
