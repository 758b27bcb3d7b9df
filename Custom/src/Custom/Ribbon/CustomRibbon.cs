/*
 * Implements the Outlook ribbon for explorer and mail compose windows. Office asks GetCustomUI for
 * the ribbon XML and then calls the public getters, which resolve a control ID through
 * getAttributeValue to a shared RibbonAttributes entry that holds label, icon, tips, visibility
 * and enabled state. Ribbon_Load stores the IRibbonUI, fills in icons and translated texts, and
 * invalidates the ribbon so Office reads them again; SetAttributesVisibility later switches
 * controls from the add-in settings. Button clicks first pass the enabled check in allowed, and
 * doActionOffline then routes them to report, list, archive or settings actions, which save
 * selected mails or addresses into the SQLite store and show message boxes. The encrypt and sign
 * toggles keep their state in properties on the composed mail and mirror it in their icons.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using NLog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Application = Microsoft.Office.Interop.Outlook.Application;
using CheckBox = System.Windows.Forms.CheckBox;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using Button = System.Windows.Forms.Button;
using Custom.Controls;
using Custom.Resources.Properties;
using TorriRa;
using TorriRa.Helper;
using Environment = System.Environment;
using Exception = System.Exception;
using TorriRa.Properties;
using Custom.WebApi;
using WebApi = Custom.WebApi;
using Custom.Utils;
using Custom.Utils.Sqlite;
using Custom.Controls.Helper;
using Custom.Utils.Sqlite.Models;
using Custom.Utils.Enumeration;

namespace Custom.Ribbon
{
    using Resources = Custom.Resources.Properties.Resources;

    #region Enums
    /// <summary>
    /// Represents all available RibbonButtons.
    /// </summary>
    public enum ButtonType
    {
        /// <summary>
        /// No ButtonType. Default state.
        /// </summary>
        BT_None = 0,
        /// <summary>
        /// Spam.
        /// </summary>
        BT_Spam = 1,
        /// <summary>
        /// False Positive.
        /// </summary>
        BT_Info = 2,
        /// <summary>
        /// Request Report.
        /// </summary>
        BT_RequestReport = 3,
        /// <summary>
        /// Blacklist.
        /// </summary>
        BT_Blacklist = 4,
        /// <summary>
        /// Whitelist.
        /// </summary>
        BT_Whitelist = 5,
        /// <summary>
        /// Send to Archive.
        /// </summary>
        BT_SendArchive = 6,
        /// <summary>
        /// Encryption.
        /// </summary>
        BT_Encrypt = 7,
        /// <summary>
        /// Signing.
        /// </summary>
        BT_Sign = 8,
        /// <summary>
        /// Show Archive.
        /// </summary>
        BT_ArchiveShow = 9,
        /// <summary>
        /// Settings.
        /// </summary>
        BT_Settings = 10
    }
    #endregion
    /// <summary>
    /// ComVisible is needed because Office resolves the callback names in the ribbon XML against
    /// this object through COM. The public callback signatures must therefore match what the XML
    /// declares.
    /// </summary>
    [ComVisible(true)]
    public class CustomRibbon : Microsoft.Office.Core.IRibbonExtensibility
    {
        #region Properties
        /// <summary>
        /// Set only in Ribbon_Load. Every Invalidate and InvalidateControl call below goes through
        /// it, so those paths depend on Office having loaded the ribbon first.
        /// </summary>
        public Microsoft.Office.Core.IRibbonUI Ribbon { get; set; }
        /// <summary>
        /// Holds the search box text. After Ribbon_Load it holds the translated placeholder, and
        /// doShowArchive treats that exact value as "no search entered".
        /// </summary>
        private string SearchText { get; set; }
        /// <summary>
        /// Encrypt and sign choices of the current compose window. Each toggle click reloads both
        /// from the mail's stored properties before it flips one, so these reflect the last clicked
        /// mail rather than every open one.
        /// </summary>
        public bool IsEncryptChosen { get; set; }
        public bool IsSignChosen { get; set; }
        public string SelectedEncryptItem { get; set; }
        /// <summary>
        /// Single state store shared by all callbacks: the setters fill it at load and on settings
        /// changes, and the getters read it whenever Office asks for a control again.
        /// </summary>
        public RibbonAttributes ControlAttributes { get; set; }
        /// <summary>
        /// Delegates to the add-in's Outlook application object on each access.
        /// </summary>
        public Application Application
        {
            get { return Globals.ThisAddIn.Application; }
        }

        /// <summary>
        /// Assigned through setLogger. doReportMailsOffline calls Error on it when a mail fails to
        /// save, read, insert or delete, so it has to be set before a report button is used.
        /// </summary>
        private Logger Logger { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Ribbon stays null until Ribbon_Load, and IsSignChosen keeps its default of false.
        /// </summary>
        public CustomRibbon()
        {
            SelectedEncryptItem = SearchText = string.Empty;
            IsEncryptChosen = false;
            ControlAttributes = new RibbonAttributes();
        }
        #endregion

        #region IRibbonExtensibility Members
        /// <summary>
        /// Office calls this for each ribbon type. Explorer windows get one embedded XML and mail
        /// compose windows get another. Any other ribbon ID gets an empty string, and so no custom
        /// UI.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            switch (ribbonID)
            {
                case "Microsoft.Outlook.Explorer":
                    // GetResourceText matches the resource name ignoring case and returns null
                    // when no embedded resource carries that name.
                    return GetResourceText("TorriRa.Ribbon.Ribbon1.xml");
                case "Microsoft.Outlook.Mail.Compose":
                    return GetResourceText("TorriRa.Ribbon.Ribbon2.xml");
                default:
                    break;
            }
            return string.Empty;
        }
        #endregion

        #region Ribbon Callbacks
        //Create callback methods here. For more information about adding callback methods, visit http://go.microsoft.com/fwlink/?LinkID=271226

        public void OnChange(IRibbonControl ctl, ref string text)
        {
            // Only the search edit box is tracked; text from other controls is ignored. Trimming
            // here means "  term " is stored as "term".
            switch (ctl.Id)
            {
                case "ebSearch":
                    SearchText = text.Trim();
                    break;
                default:
                    break;
            }
        }

        public string GetLabel(IRibbonControl ctl)
        {
            // Unknown control IDs, and entries without a label, yield null.
            return getAttributeValue(ctl.Id, RibbonAttrType.RAT_Label) as string;
        }

        public bool GetVisible(IRibbonControl ctl)
        {
            // getAttributeValue returns the control's boxed bool, or null for IDs it does not map.
            // Both null and false end up as false, which hides the control.
            var result = getAttributeValue(ctl.Id, RibbonAttrType.RAT_IsVisible);
            return result != null && Convert.ToBoolean(result);
        }

        public bool GetEnabled(IRibbonControl ctl)
        {
            // Unknown IDs come back disabled. Clicks check the same stored flag again through
            // allowed.
            var result = getAttributeValue(ctl.Id, RibbonAttrType.RAT_IsEnabled);
            return result != null && Convert.ToBoolean(result);
        }

        public Bitmap GetImage(IRibbonControl ctl)
        {
            // Icons are stored as Bitmap. The as-cast gives null for unmapped IDs or for values of
            // another type.
            return getAttributeValue(ctl.Id, RibbonAttrType.RAT_Icon) as Bitmap;
        }

        public string GetText(IRibbonControl ctl)
        {
            // Returns the stored search text, trimmed again, so the box shows the placeholder
            // after load and the user's last entry after that. Other controls get an empty string.
            switch (ctl.Id)
            {
                case "ebSearch":
                    return SearchText.Trim();
                default:
                    break;
            }

            return string.Empty;
        }

        public bool GetShowImage(IRibbonControl ctl)
        {
            // An image is shown whenever an icon is set. setAttributesIcon sets the search box
            // icon to null, so the search box shows none.
            return getAttributeValue(ctl.Id, RibbonAttrType.RAT_Icon) != null;
        }

        public string GetDescription(IRibbonControl ctl)
        {
            return getAttributeValue(ctl.Id, RibbonAttrType.RAT_Description) as string;
        }

        public string GetKeyTip(IRibbonControl ctl)
        {
            // Only the spam button gets a key tip, so other mapped controls receive null here.
            return getAttributeValue(ctl.Id, RibbonAttrType.RAT_KeyTip) as string;
        }

        public string GetScreenTip(IRibbonControl ctl)
        {
            return getAttributeValue(ctl.Id, RibbonAttrType.RAT_ScreenTip) as string;
        }

        public string GetSuperTip(IRibbonControl ctl)
        {
            // Super tips differ per button, while all buttons share one screen tip.
            return getAttributeValue(ctl.Id, RibbonAttrType.RAT_SuperTip) as string;
        }

        /// <summary>
        /// Order matters here. The ribbon reference must be stored before setTextTranslation, which
        /// ends with Ribbon.Invalidate. Icons are set first so that this single invalidate also
        /// refreshes the images.
        /// </summary>
        public void Ribbon_Load(Microsoft.Office.Core.IRibbonUI ribbonUI)
        {
            this.Ribbon = ribbonUI;
            setAttributesIcon();
            setTextTranslation();
        }

        /// <summary>
        /// All explorer action buttons route through doActionOffline, which checks the enabled flag
        /// before doing anything.
        /// </summary>
        public void btnSpam_Click(IRibbonControl ctl)
        {
            doActionOffline(ButtonType.BT_Spam);
        }

        public void btnInfo_Click(IRibbonControl ctl)
        {
            doActionOffline(ButtonType.BT_Info);
        }

        public void btnReportRequest_Click(IRibbonControl ctl)
        {
            doActionOffline(ButtonType.BT_RequestReport);
        }

        public void btnArchiveSend_Click(IRibbonControl ctl)
        {
            doActionOffline(ButtonType.BT_SendArchive);
        }

        public void btnBlackList_Click(IRibbonControl ctl)
        {
            doActionOffline(ButtonType.BT_Blacklist);
        }

        public void btnWhiteList_Click(IRibbonControl ctl)
        {
            doActionOffline(ButtonType.BT_Whitelist);
        }

        public void btnArchiveShow_Click(IRibbonControl ctl)
        {
            doActionOffline(ButtonType.BT_ArchiveShow);
        }

        public void btnArchiveSettings_Click(IRibbonControl ctl)
        {
            doActionOffline(ButtonType.BT_Settings);
        }

        public void btnEncryption_Click(IRibbonControl ctl)
        {
            // Like the other actions, the click is ignored while the control is disabled in
            // ControlAttributes.
            if (!allowed(ButtonType.BT_Encrypt))
                return;

            // The state lives on the composed mail as a "True"/"False" string, which is parsed and
            // flipped; for example, a stored "False" makes IsEncryptChosen true. With no active
            // inspector the value is null, which Convert.ToBoolean reads as false, so the toggle
            // yields true and setMailHeader then writes nothing.
            var originalState = getMailItemValue("IsEncryptChosen");
            IsEncryptChosen = !Convert.ToBoolean(originalState);
            // The other flag is reloaded as well, so the header written next combines both choices
            // of this mail rather than values left over from another compose window.
            IsSignChosen = Convert.ToBoolean(getMailItemValue("IsSignChosen"));

            // Swaps the icon to the pressed or unpressed image before InvalidateControl makes
            // Office fetch it.
            setButtonUI(ControlAttributes.BtnEncrypt, ButtonType.BT_Encrypt, IsEncryptChosen);

            setMailHeader();
            // Only this control is queried again; its getImage callback then reads the new icon.
            Ribbon.InvalidateControl(ctl.Id);
        }

        public void btnSigning_Click(IRibbonControl ctl)
        {
            if (!allowed(ButtonType.BT_Sign))
                return;

            // Mirrors the encryption toggle: the sign flag is flipped from the mail's stored
            // value, and the encrypt flag is reloaded unchanged.
            var originalState = getMailItemValue("IsSignChosen");
            IsSignChosen = !Convert.ToBoolean(originalState);
            IsEncryptChosen = Convert.ToBoolean(getMailItemValue("IsEncryptChosen"));

            setButtonUI(ControlAttributes.BtnSign, ButtonType.BT_Sign, IsSignChosen);

            setMailHeader();
            Ribbon.InvalidateControl(ctl.Id);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Scans every manifest resource name of this assembly with an ordinal comparison that
        /// ignores case, so a name that differs only in letter case still matches. Returns the full
        /// text of the first match, or null if none matches.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(
                    asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Fills every text attribute from the Translation resources and then invalidates the whole
        /// ribbon, so Office calls all getters again and shows the new texts.
        /// </summary>
        private void setTextTranslation()
        {
            setAttributesLabel();
            setAttributesDescription();
            SetAttributesKeyTip();
            setAttributesScreenTip();
            setAttributesSuperTip();
            Ribbon.Invalidate();
        }

        private void setAttributesLabel()
        {
            // Several entries share texts: the context menu and both groups all use the ribbon
            // title.
            ControlAttributes.BtnSpam.Label = Translation.btnSpam_Title;
            ControlAttributes.BtnInfo.Label = Translation.btnInfo_Title;
            ControlAttributes.BtnReportRequest.Label = Translation.btnReportRequest_Title;
            ControlAttributes.BtnBlackList.Label = Translation.btnBlackList_Title;
            ControlAttributes.BtnWhiteList.Label = Translation.btnWhiteList_Title;
            ControlAttributes.BtnSendArchive.Label = Translation.btnArchiveSend_Title;
            ControlAttributes.MenuContext.Label = Translation.Ribbon_Title;
            ControlAttributes.GrpTabMail.Label = Translation.Ribbon_Title;
            ControlAttributes.GrpNewMail.Label = Translation.Ribbon_Title;
            ControlAttributes.BtnEncrypt.Label = Translation.btnEncrypt_Title;
            ControlAttributes.BtnSign.Label = Translation.btnSign_Title;
            ControlAttributes.LblArchive.Label = Translation.LblArchive_Title;
            // Puts the translated placeholder into the search box. doShowArchive compares
            // SearchText against this same value to tell whether the user typed a search.
            SearchText = Translation.ebSearch_Text;
        }

        private void setAttributesDescription()
        {
        }

        private void SetAttributesKeyTip()
        {
            // Only the spam button receives a key tip.
            ControlAttributes.BtnSpam.KeyTip = "1";
        }

        private void setAttributesScreenTip()
        {
            // All ten buttons share one translated screen tip; the wording for each button lives
            // in the super tips below.
            ControlAttributes.BtnArchiveShow.ScreenTip = Translation.global_ScreenTip;
            ControlAttributes.BtnBlackList.ScreenTip = Translation.global_ScreenTip;
            ControlAttributes.BtnEncrypt.ScreenTip = Translation.global_ScreenTip;
            ControlAttributes.BtnInfo.ScreenTip = Translation.global_ScreenTip;
            ControlAttributes.BtnReportRequest.ScreenTip = Translation.global_ScreenTip;
            ControlAttributes.BtnSendArchive.ScreenTip = Translation.global_ScreenTip;
            ControlAttributes.BtnSettings.ScreenTip = Translation.global_ScreenTip;
            ControlAttributes.BtnSign.ScreenTip = Translation.global_ScreenTip;
            ControlAttributes.BtnSpam.ScreenTip = Translation.global_ScreenTip;
            ControlAttributes.BtnWhiteList.ScreenTip = Translation.global_ScreenTip;
        }

        private void setAttributesSuperTip()
        {
            ControlAttributes.BtnArchiveShow.SuperTip = Translation.btnArchiveShow_SuperTip;
            ControlAttributes.BtnBlackList.SuperTip = Translation.btnBlacklist_SuperTip;
            ControlAttributes.BtnEncrypt.SuperTip = Translation.btnEncrypt_SuperTip;
            ControlAttributes.BtnInfo.SuperTip = Translation.btnInfo_SuperTip;
            ControlAttributes.BtnReportRequest.SuperTip = Translation.btnReportRequest_SuperTip;
            ControlAttributes.BtnSendArchive.SuperTip = Translation.btnArchiveSend_SuperTip;
            ControlAttributes.BtnSettings.SuperTip = Translation.btnSettings_SuperTip;
            ControlAttributes.BtnSign.SuperTip = Translation.btnSign_SuperTip;
            ControlAttributes.BtnSpam.SuperTip = Translation.btnSpam_SuperTip;
            ControlAttributes.BtnWhiteList.SuperTip = Translation.btnWhitelist_SuperTip;
        }

        private void setAttributesIcon()
        {
            // Encrypt and sign start with their unpressed large images. setButtonUI later replaces
            // them with the smaller pressed or unpressed variants as the user toggles.
            ControlAttributes.BtnSpam.Icon = Resources.Spam64;
            ControlAttributes.BtnInfo.Icon = Resources.Info64;
            ControlAttributes.BtnReportRequest.Icon = Resources._1RequestReport64;
            ControlAttributes.BtnBlackList.Icon = Resources.Blacklist64;
            ControlAttributes.BtnWhiteList.Icon = Resources.Whitelist64;
            ControlAttributes.BtnArchiveShow.Icon = Resources.Search40;
            ControlAttributes.BtnSettings.Icon = Resources.Settings40;
            ControlAttributes.BtnSendArchive.Icon = Resources.Archive40;
            ControlAttributes.BtnEncrypt.Icon = Resources.NoCrypt64;
            ControlAttributes.BtnSign.Icon = Resources.NoSign64;
            // A null icon makes GetShowImage return false for the search box.
            ControlAttributes.EbSearch.Icon = null;
            // Each of the three entries gets its own bitmap, converted from the same icon
            // resource.
            ControlAttributes.MenuContext.Icon = Resources.CompanyIcon.ToBitmap();
            ControlAttributes.GrpTabMail.Icon = Resources.CompanyIcon.ToBitmap();
            ControlAttributes.GrpNewMail.Icon = Resources.CompanyIcon.ToBitmap();
        }

        /// <summary>
        /// Called with the add-in settings result, where null means no settings are available. Both
        /// branches set all fifteen entries. Only the stored flags change; Office sees them the
        /// next time the ribbon or the control is invalidated.
        /// </summary>
        internal void SetAttributesVisibility(WebApi.Internal.GetEmailClientAddinSettings.Result addinSettings)
        {
            if (addinSettings == null)
            {
                // Passing false keeps a control visible but disabled. Without settings, the user
                // therefore still sees the groups and buttons greyed out, and only the settings
                // button stays usable.
                SetAttrVisibility(ControlAttributes.GrpTabMail, false);
                SetAttrVisibility(ControlAttributes.GrpNewMail, false);
                SetAttrVisibility(ControlAttributes.MenuContext, false);
                SetAttrVisibility(ControlAttributes.BtnSettings, true);
                SetAttrVisibility(ControlAttributes.BtnSpam, false);
                SetAttrVisibility(ControlAttributes.BtnInfo, false);
                SetAttrVisibility(ControlAttributes.BtnReportRequest, false);
                SetAttrVisibility(ControlAttributes.BtnWhiteList, false);
                SetAttrVisibility(ControlAttributes.BtnBlackList, false);
                SetAttrVisibility(ControlAttributes.LblArchive, false);
                SetAttrVisibility(ControlAttributes.EbSearch, false);
                SetAttrVisibility(ControlAttributes.BtnArchiveShow, false);
                SetAttrVisibility(ControlAttributes.BtnEncrypt, false);
                SetAttrVisibility(ControlAttributes.BtnSign, false);
                SetAttrVisibility(ControlAttributes.BtnSendArchive, false);
            }
            else
            {
                // With settings present, the groups, settings, report and list buttons are always
                // visible and enabled.
                SetAttrVisibility(ControlAttributes.GrpTabMail, true);
                SetAttrVisibility(ControlAttributes.GrpNewMail, true);
                SetAttrVisibility(ControlAttributes.MenuContext, true);
                SetAttrVisibility(ControlAttributes.BtnSettings, true);
                SetAttrVisibility(ControlAttributes.BtnSpam, true);
                SetAttrVisibility(ControlAttributes.BtnInfo, true);
                SetAttrVisibility(ControlAttributes.BtnReportRequest, true);
                SetAttrVisibility(ControlAttributes.BtnWhiteList, true);
                SetAttrVisibility(ControlAttributes.BtnBlackList, true);
                // The archive flag drives the archive label, search box and show-archive button
                // together. The encryption flag drives both the encrypt and sign buttons, and the
                // manual archiving flag drives send-to-archive.
                SetAttrVisibility(ControlAttributes.LblArchive, addinSettings.archive);
                SetAttrVisibility(ControlAttributes.EbSearch, addinSettings.archive);
                SetAttrVisibility(ControlAttributes.BtnArchiveShow, addinSettings.archive);
                SetAttrVisibility(ControlAttributes.BtnEncrypt, addinSettings.encryption);
                SetAttrVisibility(ControlAttributes.BtnSign, addinSettings.encryption);
                SetAttrVisibility(ControlAttributes.BtnSendArchive, addinSettings.manualArchiving);
            }
        }
        /// <summary>
        /// Three-state mapping: null hides and disables, false shows but disables, and true shows
        /// and enables. So a null setting makes a control disappear, while false leaves it greyed
        /// out.
        /// </summary>
        private static void SetAttrVisibility(RibbonAttr attr, bool? state)
        {
            if (!state.HasValue)
            {
                attr.IsVisible = false;
                attr.IsEnabled = false;
            }
            else if (state.HasValue && state.Value == false)
            {
                attr.IsVisible = true;
                attr.IsEnabled = false;
            }
            else if (state.HasValue && state.Value == true)
            {
                attr.IsVisible = true;
                attr.IsEnabled = true;
            }
            else
            {
                attr.IsVisible = false;
                attr.IsEnabled = false;
            }
        }

        /// <summary>
        /// Inverse of SetAttrVisibility. Hidden gives null whatever the enabled flag is, visible
        /// and enabled gives true, and visible but disabled gives false.
        /// </summary>
        private static bool? GetVisibilityState(bool isVisible, bool isEnabled)
        {
            if (!isVisible)
                return null;

            if (isVisible && isEnabled)
                return true;

            if (isVisible && !isEnabled)
                return false;

            return null;
        }

        /// <summary>
        /// Builds new MailItems from the active explorer's selection and skips non-mail items. With
        /// an empty recipient, each mail is duplicated through Copy; otherwise each becomes a fresh
        /// message that wraps the original. Nothing is sent here; doReportMailsOffline saves the
        /// results as .msg files.
        /// </summary>
        private List<MailItem> getSelectedMails(string recipient = "")
        {
            var application = Globals.ThisAddIn.Application;
            Selection selection = application.ActiveExplorer().Selection;
            var resultList = new List<MailItem>();
            foreach (var item in selection)
            {
                if (item is MailItem)
                {
                    var originalItem = item as MailItem;
                    MailItem newItem;

                    if (string.IsNullOrEmpty(recipient))
                    {
                        newItem = originalItem.Copy() as MailItem;
                    }
                    else
                    {                        
                        // Special handling of attachments in archiving: wrap original mail into msg and attache to new mail to archive
                        newItem = application.CreateItem(OlItemType.olMailItem) as MailItem;

                        // The original is attached by value as an embedded item at position 0,
                        // under the display name "originalMail", so the whole mail travels inside
                        // the new one.
                        newItem.Attachments.Add(originalItem, OlAttachmentType.olByValue, 0, "originalMail");

                        newItem.Recipients.Add(recipient);
                        // Resolving turns the configured recipient string into an address Outlook
                        // can use.
                        newItem.Recipients.ResolveAll();

                        //set and write username for index search
                        var subAndBody = string.Format("{0} {1}", Settings.Default.ArchivePrefix, ConfigWrapper.ConfigData.Api.Username);
                        // Subject and body both get the archive prefix and the configured API
                        // username separated by one space; for example, prefix "ARC" and user
                        // "user1" give "ARC user1".
                        newItem.Subject = subAndBody;
                        newItem.Body = subAndBody;

                        // delete sent mails in sent mail items folder
                        newItem.DeleteAfterSubmit = true;
                    }
                    // Each mail item in the selection yields one entry, in selection order.
                    resultList.Add(newItem);
                }
            }
            return resultList;
        }

        /// <summary>
        /// Collects the sender address of each selected mail item and skips non-mail items.
        /// Duplicates are kept, so two mails from the same sender give that address twice.
        /// </summary>
        private List<string> getSelectedMailAddresses()
        {
            var application = Globals.ThisAddIn.Application;
            Selection selection = application.ActiveExplorer().Selection;
            var resultList = new List<string>();
            foreach (var item in selection)
            {
                if (item is MailItem)
                {
                    resultList.Add((item as MailItem).SenderEmailAddress);
                }
            }
            return resultList;
        }

        /// <summary>
        /// Counts every selected item, mail or not. A selection of only non-mail items, such as
        /// contacts, therefore passes the count check in doReportMailsOffline but yields an empty
        /// mail list.
        /// </summary>
        private int getSelectedMailsCount()
        {
            var application = Globals.ThisAddIn.Application;
            Selection selection = application.ActiveExplorer().Selection;
            return selection.Count;
        }

        /// <summary>
        /// Combines both flags into one token. For example, encrypt chosen and sign not chosen
        /// gives "CRYPT+NOSIGN", and both false gives "NOCRYPT+NOSIGN".
        /// </summary>
        internal string getHeaderValue()
        {
            return string.Format("{0}+{1}", IsEncryptChosen == true ? "CRYPT" : "NOCRYPT", IsSignChosen == true ? "SIGN" : "NOSIGN");
        }

        /// <summary>
        /// Writes only to the mail of the active inspector. Without one, nothing is stored,
        /// although the flags and the icon have already changed.
        /// </summary>
        internal void setMailHeader()
        {
            Inspector insp = Application.ActiveInspector();
            if (insp != null)
            {
                // The as-cast yields null when the inspector shows something other than a mail,
                // and that null is passed on as is.
                MailItem item = insp.CurrentItem as MailItem;
                setMailHeader(item, getHeaderValue(), IsEncryptChosen, IsSignChosen);
            }
        }

        /// <summary>
        /// Stores three properties: the combined token under the plugin header name, and each flag
        /// as "True" or "False" through bool.ToString. That is the form getMailItemValue reads back
        /// and Convert.ToBoolean parses on the next click.
        /// </summary>
        internal void setMailHeader(MailItem item, string xHeaderValue, bool isEncryptChosen, bool isSignChosen)
        {
            AddInFunctions.SetMailProperty(item, "X-vellarel-plugin", xHeaderValue);
            AddInFunctions.SetMailProperty(item, "IsEncryptChosen", isEncryptChosen.ToString());
            AddInFunctions.SetMailProperty(item, "IsSignChosen", isSignChosen.ToString());
        }

        private string getMailItemValue(string headerName)
        {
            // Returns null without an active inspector; the click handlers read that as false.
            Inspector insp = Application.ActiveInspector();
            if (insp == null)
                return null;

            MailItem item = insp.CurrentItem as MailItem;
            return getMailItemValue(item, headerName);
        }

        private string getMailItemValue(MailItem item, string headerName)
        {
            return AddInFunctions.GetMailProperty(item, headerName);
        }

        /// <summary>
        /// Only encryption and signing have pressed states; every other button type leaves the icon
        /// unchanged.
        /// </summary>
        internal void setButtonUI(RibbonAttr btn, ButtonType btnType, bool isPressed)
        {
            switch (btnType)
            {
                case ButtonType.BT_Encrypt:
                    if (isPressed)
                        btn.Icon = Resources.Crypt40;
                    else
                        btn.Icon = Resources.NoCrypt40;
                    break;
                case ButtonType.BT_Sign:
                    if (isPressed)
                        btn.Icon = Resources.Sign40;
                    else
                        btn.Icon = Resources.NoSign40;
                    break;
                case ButtonType.BT_None:
                case ButtonType.BT_Spam:
                case ButtonType.BT_Info:
                case ButtonType.BT_RequestReport:
                case ButtonType.BT_Blacklist:
                case ButtonType.BT_Whitelist:
                case ButtonType.BT_SendArchive:
                case ButtonType.BT_ArchiveShow:
                case ButtonType.BT_Settings:
                default:
                    break;
            }
        }

        /// <summary>
        /// Must run before any report action, since the save loop in doReportMailsOffline logs its
        /// failures through this logger.
        /// </summary>
        internal void setLogger(Logger logger)
        {
            Logger = logger;
        }

        /// <summary>
        /// Two-step lookup: the control ID picks a RibbonAttr, then the attribute type picks one of
        /// its fields. The single-selection and multiple-selection context menu buttons map to the
        /// same entry as the ribbon button, so one enabled flag governs all three. For example,
        /// ("btnSpamMultiple", RAT_Label) returns BtnSpam.Label, while unknown IDs or types return
        /// null.
        /// </summary>
        private object getAttributeValue(string ctlId, RibbonAttrType rat)
        {
            RibbonAttr attr = null;
            switch (ctlId)
            {
                case "GrpTabMail":
                    attr = ControlAttributes.GrpTabMail;
                    break;
                case "btnSpam":
                case "btnSpamSingle":
                case "btnSpamMultiple":
                    attr = ControlAttributes.BtnSpam;
                    break;
                case "btnInfo":
                case "btnInfoSingle":
                case "btnInfoMultiple":
                    attr = ControlAttributes.BtnInfo;
                    break;
                case "btnReportRequest":
                case "btnReportRequestSingle":
                case "btnReportRequestMultiple":
                    attr = ControlAttributes.BtnReportRequest;
                    break;
                case "btnBlackList":
                // The context-menu IDs spell "Blacklist" and "Whitelist" with a lower-case l,
                // while the ribbon IDs use "BlackList" and "WhiteList". The string switch compares
                // exactly, so the XML must use these exact spellings.
                case "btnBlacklistSingle":
                case "btnBlacklistMultiple":
                    attr = ControlAttributes.BtnBlackList;
                    break;
                case "btnWhiteList":
                case "btnWhitelistSingle":
                case "btnWhitelistMultiple":
                    attr = ControlAttributes.BtnWhiteList;
                    break;
                case "btnArchiveShow":
                    attr = ControlAttributes.BtnArchiveShow;
                    break;
                case "btnArchiveSettings":
                    attr = ControlAttributes.BtnSettings;
                    break;
                case "btnArchiveSend":
                case "btnArchiveSendSingle":
                case "btnArchiveSendMultiple":
                    attr = ControlAttributes.BtnSendArchive;
                    break;
                case "GrpNewMail":
                    attr = ControlAttributes.GrpNewMail;
                    break;
                case "btnEncryption":
                    attr = ControlAttributes.BtnEncrypt;
                    break;
                case "btnSigning":
                    attr = ControlAttributes.BtnSign;
                    break;
                case "ebSearch":
                    attr = ControlAttributes.EbSearch;
                    break;
                case "MenuSingle":
                case "MenuMultiple":
                    attr = ControlAttributes.MenuContext;
                    break;
                case "lblArchive":
                    attr = ControlAttributes.LblArchive;
                    break;
                default:
                    attr = null;
                    break;
            }
            if (attr != null)
            {
                switch (rat)
                {
                    case RibbonAttrType.RAT_IsEnabled:
                        // Enabled and visible come back boxed as bool, and GetEnabled and
                        // GetVisible convert them.
                        return attr.IsEnabled;
                    case RibbonAttrType.RAT_IsVisible:
                        return attr.IsVisible;
                    case RibbonAttrType.RAT_Label:
                        return attr.Label;
                    case RibbonAttrType.RAT_Icon:
                        return attr.Icon;
                    case RibbonAttrType.RAT_KeyTip:
                        return attr.KeyTip;
                    case RibbonAttrType.RAT_ScreenTip:
                        return attr.ScreenTip;
                    case RibbonAttrType.RAT_SuperTip:
                        return attr.SuperTip;
                    case RibbonAttrType.RAT_Description:
                        return attr.Description;
                    default:
                        return null;
                }
            }
            return null;
        }
        /// <summary>
        /// Supplies the four texts that a confirm-then-report dialog needs. Types without such a
        /// dialog get empty strings for all four, so every out parameter is assigned on every path.
        /// </summary>
        private static void GetReportText(ButtonType type, out string questionText, out string completeSuccessText, out string completeFailureText, out string messageTitleText)
        {
            switch (type)
            {
                case ButtonType.BT_Spam:
                    messageTitleText = Translation.Report_Question_Title_Spam;
                    questionText = Translation.Report_Question_Spam;
                    completeSuccessText = Translation.Report_Question_Complete_Success_Spam;
                    completeFailureText = Translation.Report_Question_Complete_Failure_Spam;
                    break;
                case ButtonType.BT_Info:
                    messageTitleText = Translation.Report_Question_Title_Info;
                    questionText = Translation.Report_Question_Info;
                    completeSuccessText = Translation.Report_Question_Complete_Success_Info;
                    completeFailureText = Translation.Report_Question_Complete_Failure_Info;
                    break;
                case ButtonType.BT_RequestReport:
                    messageTitleText = Translation.btnReportRequest_Title;
                    questionText = Translation.Report_Question_RequestReport;
                    completeSuccessText = Translation.Report_Question_Complete_Success_RequestReport;
                    completeFailureText = Translation.Report_Question_Complete_Failure_RequestReport;
                    break;
                case ButtonType.BT_Blacklist:
                    messageTitleText = Translation.btnBlackList_Title;
                    questionText = Translation.Report_Question_Blacklist;
                    completeSuccessText = Translation.Report_Question_Complete_Success_Blacklist;
                    completeFailureText = Translation.Report_Question_Complete_Failure_Blacklist;
                    break;
                case ButtonType.BT_Whitelist:
                    messageTitleText = Translation.btnWhiteList_Title;
                    questionText = Translation.Report_Question_Whitelist;
                    completeSuccessText = Translation.Report_Question_Complete_Success_Whitelist;
                    completeFailureText = Translation.Report_Question_Complete_Failure_Whitelist;
                    break;
                case ButtonType.BT_SendArchive:
                    messageTitleText = Translation.Report_Question_Title_SendToArchive;
                    questionText = Translation.Report_Question_SendToArchive;
                    completeSuccessText = Translation.Report_Question_Complete_Success_SendToArchive;
                    completeFailureText = Translation.Report_Question_Complete_Failure_SendToArchive;
                    break;
                case ButtonType.BT_None:
                case ButtonType.BT_Encrypt:
                case ButtonType.BT_Sign:
                case ButtonType.BT_ArchiveShow:
                case ButtonType.BT_Settings:
                default:
                    questionText = completeSuccessText = completeFailureText = messageTitleText = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Central dispatcher for the explorer buttons, after the enabled check. Encrypt, sign and
        /// none fall through unhandled, since those have their own click handlers.
        /// </summary>
        private void doActionOffline(ButtonType type)
        {
            if (!allowed(type))
                return;

            switch (type)
            {
                case ButtonType.BT_Spam:
                case ButtonType.BT_Info:
                case ButtonType.BT_SendArchive:
                    // Spam, false-positive and send-to-archive share one flow that stores the
                    // selected mails; the passed logger records failures for each mail.
                    doReportMailsOffline(type, Logger);
                    break;
                case ButtonType.BT_RequestReport:
                    doSpamReportRequestOffline();
                    break;
                case ButtonType.BT_Blacklist:
                case ButtonType.BT_Whitelist:
                    doBlackWhiteListOffline(type);
                    break;
                case ButtonType.BT_ArchiveShow:
                    doShowArchive();
                    break;
                case ButtonType.BT_Settings:
                    doShowSettings();
                    break;
                case ButtonType.BT_Encrypt:
                case ButtonType.BT_Sign:
                case ButtonType.BT_None:
                default:
                    break;
            }
        }

        /// <summary>
        /// Requires a live connection; offline it only shows a warning. Otherwise it shows or
        /// raises the archive form and runs its one-time Init. It runs a search when the box holds
        /// something other than the placeholder that differs from the form's body filter, or when
        /// the form is shown for the first time.
        /// </summary>
        private void doShowArchive()
        {
            if (!allowed(ButtonType.BT_ArchiveShow))
                return;

            if (!Globals.ThisAddIn.IsConnected)
            {
                MessageBox.Show(Translation.Ribbon_Archive_Offline_Text, Translation.Ribbon_Archive_Offline_Title,
                      MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // A missing form is recreated through ResetArchive and then fetched again.
            var frm = Globals.ThisAddIn.GetArchiveForm;
            if (frm == null)
            {
                Globals.ThisAddIn.ResetArchive();
                frm = Globals.ThisAddIn.GetArchiveForm;
            }

            // For a form that is already visible, a new search text replaces the old filter and
            // the search runs at once.
            if (frm.Visible)
            {
                frm.BringToFront();
                if (SearchText != Translation.ebSearch_Text && SearchText != frm.GetSearchData(Translation.frm_Body))
                {
                    frm.ResetSearch();

                    frm.SetSearchData(Translation.frm_Body, SearchText);
                    frm.PerformSearchTask();
                }
            }
            else
            {
                frm.Show();
                // On a later reopen with no results and empty search data, the search is run
                // again. On the first opening IsFirstRun is still true, so that case is handled
                // further down instead.
                if (!frm.IsFirstRun && frm.GetSearchCount() == 0 && string.IsNullOrEmpty(frm.GetSearchData(string.Empty)))
                {
                    frm.PerformSearchTask();
                }
            }

            // Init runs only once per form, guarded by IsInit, and after the form is shown.
            if (!frm.IsInit)
            {
                // init connection
                frm.Init();
            }

            // Same comparison as for a visible form; a form that was hidden gets the typed text
            // applied here.
            if (SearchText != Translation.ebSearch_Text && SearchText != frm.GetSearchData(Translation.frm_Body))
            {
                frm.ResetSearch();

                frm.SetSearchData(Translation.frm_Body, SearchText);
                frm.PerformSearchTask();
            }
            else
            {
                // The first display without a typed search places the form relative to the active
                // explorer window. It clears IsFirstRun so this happens only once, and runs an
                // initial search. On a first click with the placeholder text, the reopen check is
                // skipped, Init runs, and this branch positions the form and searches.
                if (frm.IsFirstRun)
                {
                    var window = Globals.ThisAddIn.Application.ActiveExplorer();

                    Util.SetLocation(frm, window.Left, window.Top, window.Width, window.Height);
                    frm.IsFirstRun = false;
                    frm.PerformSearchTask();
                }
            }
        }

        /// <summary>
        /// Reuses one config form: raises it if visible; otherwise positions it over the active
        /// explorer and shows it with the active Outlook window as its owner, which keeps it above
        /// that window.
        /// </summary>
        private void doShowSettings()
        {
            var frm = Globals.ThisAddIn.GetConfigForm;

            if (frm.Visible)
            {
                frm.BringToFront();
            }
            else
            {
                var currentWindow = Globals.ThisAddIn.Application.ActiveWindow();
                var win32Owner = new OfficeWin32Window(currentWindow);

                var window = Globals.ThisAddIn.Application.ActiveExplorer();

                Util.SetLocation(frm, window.Left, window.Top, window.Width, window.Height);
                frm.Show(win32Owner);
            }
        }

        /// <summary>
        /// Asks for confirmation first, then needs at least one selected mail. Online, it sends the
        /// sender addresses to the web API with domain scope and reports success or failure.
        /// Offline, it queues them through a new SQLite adapter that is disposed after the insert.
        /// </summary>
        private void doBlackWhiteList(ButtonType type, ref ArchiveViewerForm frm)
        {
            string questionText, completeSuccessText, completeFailureText, messageTitleText;
            GetReportText(type, out questionText, out completeSuccessText, out completeFailureText, out messageTitleText);

            var dr = MessageBox.Show(questionText, messageTitleText,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dr == System.Windows.Forms.DialogResult.Yes)
            {
                // Whitelist is the default; only BT_Blacklist switches both the API list type and
                // the stored list type.
                var bwType = WebApi.AddMailBlackWhiteListEntry.BlackWhiteListType.Whitelist;
                var listItemType = ListItemType.Whitelist;
                if (type == ButtonType.BT_Blacklist)
                {
                    bwType = WebApi.AddMailBlackWhiteListEntry.BlackWhiteListType.Blacklist;
                    listItemType = ListItemType.Blacklist;
                }
                else if (type == ButtonType.BT_Whitelist)
                {
                    bwType = WebApi.AddMailBlackWhiteListEntry.BlackWhiteListType.Whitelist;
                    listItemType = ListItemType.Whitelist;
                }

                var resultList = getSelectedMailAddresses();
                if (resultList.Count > 0)
                {
                    if (Globals.ThisAddIn.IsConnected)
                    {
                        string errorMsg;
                        List<WebApi.AddMailBlackWhiteListEntry.AddMailBlackWhiteListEntryResponse> response;
                        var result = WebApiWrapper.DoBlackWhiteList(resultList, bwType, (int)WebApi.AddMailBlackWhiteListEntry.BlackWhiteListScope.Domain, out response, out errorMsg);
                        // The failure box shows the failure text, a line break, then the API error
                        // text, because the format puts argument 2 (the newline) between arguments
                        // 0 and 1.
                        if (result)
                            MessageBox.Show(completeSuccessText, messageTitleText, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        else
                            MessageBox.Show(string.Format("{0}{2}{1}", completeFailureText, errorMsg, Environment.NewLine), messageTitleText,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        using (var adapter = new CustomSqliteAdapter(Globals.ThisAddIn.GetSqlitePath))
                        {
                            var list = new ListItem
                            {
                                Addresses = string.Join(";", resultList.ToArray()),
                                ListItemType = (int)listItemType
                            };
                            list.Id = adapter.Insert(list);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Translation.Report_No_Mails_Selected, messageTitleText,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            return;
        }

        /// <summary>
        /// After confirmation, when online it asks the web API for a report with the German
        /// language value and shows the outcome. When offline it stores a timestamped request
        /// through a new SQLite adapter.
        /// </summary>
        private void doSpamReportRequest(ref ArchiveViewerForm frm)
        {
            string questionText, completeSuccessText, completeFailureText, messageTitleText;
            GetReportText(ButtonType.BT_RequestReport, out questionText, out completeSuccessText, out completeFailureText, out messageTitleText);

            var dr = MessageBox.Show(questionText, messageTitleText,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dr == System.Windows.Forms.DialogResult.Yes)
            {
                if (Globals.ThisAddIn.IsConnected)
                {
                    string errorMsg;
                    WebApi.ReleaseSpamReport.ReleaseSpamReportResponse response;
                    var result = WebApiWrapper.DoSpamReportRequest((int)WebApi.ReleaseSpamReport.ReleaseSpamReportLanguage.German, out response, out errorMsg);
                    if (result)
                        MessageBox.Show(completeSuccessText, messageTitleText, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    else
                        MessageBox.Show(string.Format("{0}{2}{1}", completeFailureText, errorMsg, Environment.NewLine), messageTitleText,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    using (var adapter = new CustomSqliteAdapter(Globals.ThisAddIn.GetSqlitePath))
                    {
                        var requestReport = new RequestReportItem
                        {
                            Date = DateTime.Now
                        };
                        requestReport.Id = adapter.Insert(requestReport);
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Each selected mail is rebuilt for the matching recipient, saved to a temporary .msg
        /// file, read back as bytes and inserted as a ReportItem through the add-in's shared SQLite
        /// adapter. Nothing is sent from this method. The closing notice appears only when offline.
        /// </summary>
        private void doReportMailsOffline(ButtonType type, Logger logger)
        {
            string questionText, completeSuccessText, completeFailureText, messageTitleText;
            GetReportText(type, out questionText, out completeSuccessText, out completeFailureText, out messageTitleText);

            var count = getSelectedMailsCount();
            // With nothing selected, the warning appears and no question is asked.
            if (count > 0)
            {
                var dr = MessageBox.Show(questionText, messageTitleText,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr == System.Windows.Forms.DialogResult.Yes)
                {
                    List<MailItem> mailItems = null;

                    switch (type)
                    {
                        case ButtonType.BT_Spam:
                            mailItems = getSelectedMails(Settings.Default.MailRecieverSpam);
                            break;
                        case ButtonType.BT_Info:
                            mailItems = getSelectedMails(Settings.Default.MailRecieverInfo);
                            break;
                        case ButtonType.BT_SendArchive:
                            mailItems = getSelectedMails(Settings.Default.MailRecieverArchive);
                            break;
                        // Other types get an empty list, so nothing is stored.
                        default:
                            mailItems = new List<MailItem>();
                            break;
                    }

                    // The temp file sits next to the SQLite database under one fixed name, so each
                    // mail overwrites the previous one; the delete at the end of each pass removes
                    // it again.
                    var fInfo = new FileInfo(Globals.ThisAddIn.GetSqlitePath);
                    var tempPath = Path.Combine(fInfo.DirectoryName, "mail.msg");
                    byte[] byteArray = null;

                    foreach (var item in mailItems)
                    {
                        // Each stage has its own try block. A failed save or read logs the
                        // exception and moves on to the next mail; a failed insert is logged but
                        // the temp file is still deleted; a failed delete is only logged.
                        try
                        {
                            item.SaveAs(tempPath, OlSaveAsType.olMSGUnicode);
                        }
                        catch (Exception exc)
                        {
                            logger.Error(exc);
                            continue;
                        }
                        try
                        {
                            byteArray = File.ReadAllBytes(tempPath);
                        }
                        catch (Exception exc)
                        {
                            logger.Error(exc);
                            continue;
                        }
                        try
                        {
                            var report = new ReportItem
                            {
                                Data = byteArray
                            };
                            report.Id = Globals.ThisAddIn.SqliteAdapter.Insert(report);
                        }
                        catch (Exception exc)
                        {
                            logger.Error(exc);
                        }
                        try
                        {
                            File.Delete(tempPath);
                        }
                        catch (Exception exc)
                        {
                            logger.Error(exc);
                        }
                    }
                    // When connected, no confirmation is shown after the inserts.
                    if (!Globals.ThisAddIn.IsConnected)
                    {
                        // The notice is owned by the window that GetWindowOwner returns for the
                        // Outlook application.
                        var win32Owner = AddInFunctions.GetWindowOwner(Application);
                        MessageBox.Show(win32Owner, Translation.Ribbon_Offline_Text, Translation.Ribbon_Offline_Title,
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            else
            {
                MessageBox.Show(Translation.Report_No_Mails_Selected, messageTitleText,
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return;
        }

        /// <summary>
        /// After confirmation, a connected add-in stores a timestamped RequestReportItem through
        /// the shared SQLite adapter. Without a connection nothing is stored, and a no-internet
        /// warning is shown instead.
        /// </summary>
        private void doSpamReportRequestOffline()
        {
            string questionText, completeSuccessText, completeFailureText, messageTitleText;
            GetReportText(ButtonType.BT_RequestReport, out questionText, out completeSuccessText, out completeFailureText, out messageTitleText);

            var dr = MessageBox.Show(questionText, messageTitleText,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dr == System.Windows.Forms.DialogResult.Yes)
            {
                if (Globals.ThisAddIn.IsConnected)
                {
                    var requestReport = new RequestReportItem
                    {
                        Date = DateTime.Now
                    };
                    requestReport.Id = Globals.ThisAddIn.SqliteAdapter.Insert(requestReport);
                }
                else
                {
                    var win32Owner = AddInFunctions.GetWindowOwner(Application);
                    MessageBox.Show(win32Owner, Translation.Ribbon_SpamReport_NoInternet_Text, messageTitleText,
                     MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            return;
        }

        /// <summary>
        /// Unlike doBlackWhiteList, this checks the selection before asking. The joined sender
        /// addresses are stored through the shared SQLite adapter whether connected or not, and
        /// only offline users get the notice afterwards.
        /// </summary>
        private void doBlackWhiteListOffline(ButtonType type)
        {
            string questionText, completeSuccessText, completeFailureText, messageTitleText;
            GetReportText(type, out questionText, out completeSuccessText, out completeFailureText, out messageTitleText);

            var resultList = getSelectedMailAddresses();
            if (resultList.Count > 0)
            {
                var dr = MessageBox.Show(questionText, messageTitleText,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr == System.Windows.Forms.DialogResult.Yes)
                {
                    // Whitelist is the default; only BT_Blacklist selects the blacklist type.
                    var listItemType = ListItemType.Whitelist;
                    if (type == ButtonType.BT_Blacklist)
                    {
                        listItemType = ListItemType.Blacklist;
                    }
                    else if (type == ButtonType.BT_Whitelist)
                    {
                        listItemType = ListItemType.Whitelist;
                    }

                    var list = new ListItem
                    {
                        Addresses = string.Join(";", resultList.ToArray()),
                        ListItemType = (int)listItemType
                    };
                    list.Id = Globals.ThisAddIn.SqliteAdapter.Insert(list);
                    if (!Globals.ThisAddIn.IsConnected)
                    {
                        var win32Owner = AddInFunctions.GetWindowOwner(Application);
                        MessageBox.Show(win32Owner, Translation.Ribbon_Offline_Text, Translation.Ribbon_Offline_Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            else
            {
                MessageBox.Show(Translation.Report_No_Mails_Selected, messageTitleText,
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return;
        }

        /// <summary>
        /// Gate used by every click path. It returns the stored enabled flag, so a control disabled
        /// by SetAttributesVisibility does nothing even if Office still raises its click. BT_None
        /// always returns false.
        /// </summary>
        private bool allowed(ButtonType type)
        {
            switch (type)
            {
                case ButtonType.BT_Encrypt:
                    return ControlAttributes.BtnEncrypt.IsEnabled;
                case ButtonType.BT_Sign:
                    return ControlAttributes.BtnSign.IsEnabled;
                case ButtonType.BT_Spam:
                    return ControlAttributes.BtnSpam.IsEnabled;
                case ButtonType.BT_Info:
                    return ControlAttributes.BtnInfo.IsEnabled;
                case ButtonType.BT_RequestReport:
                    return ControlAttributes.BtnReportRequest.IsEnabled;
                case ButtonType.BT_Blacklist:
                    return ControlAttributes.BtnBlackList.IsEnabled;
                case ButtonType.BT_Whitelist:
                    return ControlAttributes.BtnWhiteList.IsEnabled;
                case ButtonType.BT_ArchiveShow:
                    return ControlAttributes.BtnArchiveShow.IsEnabled;
                case ButtonType.BT_Settings:
                    return ControlAttributes.BtnSettings.IsEnabled;
                case ButtonType.BT_SendArchive:
                    return ControlAttributes.BtnSendArchive.IsEnabled;
                case ButtonType.BT_None:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Logs in only when the archive form is not yet logged in. The API timeout is switched to
        /// the login timeout for this one call and set back to the normal timeout afterwards, and
        /// the result is stored on the form. On failure, a Yes/No box offers to open the
        /// configuration form, which is raised if it is already visible.
        /// </summary>
        private bool checkLoginState(ref ArchiveViewerForm frmArchive)
        {
            if (!frmArchive.IsLoggedIn)
            {
                string errorMsg;
                WebApi.Login.LoginResponse response = null;
                WebApiWrapper.ApiHandler.Timeout = ConfigWrapper.ConfigData.Api.LoginTimeout;
                var result = WebApiWrapper.DoLogin((int)WebApi.Login.LoginRequestLanguage.German, out response, out errorMsg);
                WebApiWrapper.ApiHandler.Timeout = ConfigWrapper.ConfigData.Api.Timeout;
                frmArchive.IsLoggedIn = result;
                if (!result)
                {
                    var err = MessageBox.Show(Translation.Ribbon_Login_Error_Text, Translation.Ribbon_Login_Failed_Title,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (err == System.Windows.Forms.DialogResult.Yes)
                    {
                        var frm = Globals.ThisAddIn.GetConfigForm;
                        if (frm.Visible)
                        {
                            frm.BringToFront();
                        }
                        else
                        {
                            frm.Show();
                        }
                    }
                }
            }
            // Returns the form's flag, which stays unchanged when it was already true.
            return frmArchive.IsLoggedIn;
        }
        #endregion
    }
}
