namespace TorriRa
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Translation
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Translation()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((object.ReferenceEquals(resourceMan, null)))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TorriRa.Translation", typeof(Translation).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string ApiError_Text {
            get {
                return ResourceManager.GetString("ApiError_Text", resourceCulture);
            }
        }

        internal static string ApiError_Title {
            get {
                return ResourceManager.GetString("ApiError_Title", resourceCulture);
            }
        }

        internal static string ApiErrorFormat {
            get {
                return ResourceManager.GetString("ApiErrorFormat", resourceCulture);
            }
        }

        internal static string ApiErrorQuestion_Text {
            get {
                return ResourceManager.GetString("ApiErrorQuestion_Text", resourceCulture);
            }
        }

        internal static string btnArchiveSend_SuperTip {
            get {
                return ResourceManager.GetString("btnArchiveSend_SuperTip", resourceCulture);
            }
        }

        internal static string btnArchiveSend_Title {
            get {
                return ResourceManager.GetString("btnArchiveSend_Title", resourceCulture);
            }
        }

        internal static string btnArchiveShow_SuperTip {
            get {
                return ResourceManager.GetString("btnArchiveShow_SuperTip", resourceCulture);
            }
        }

        internal static string btnBlacklist_SuperTip {
            get {
                return ResourceManager.GetString("btnBlacklist_SuperTip", resourceCulture);
            }
        }

        internal static string btnBlackList_Title {
            get {
                return ResourceManager.GetString("btnBlackList_Title", resourceCulture);
            }
        }

        internal static string btnEncrypt_SuperTip {
            get {
                return ResourceManager.GetString("btnEncrypt_SuperTip", resourceCulture);
            }
        }

        internal static string btnEncrypt_Title {
            get {
                return ResourceManager.GetString("btnEncrypt_Title", resourceCulture);
            }
        }

        internal static string btnInfo_SuperTip {
            get {
                return ResourceManager.GetString("btnInfo_SuperTip", resourceCulture);
            }
        }

        internal static string btnInfo_Title {
            get {
                return ResourceManager.GetString("btnInfo_Title", resourceCulture);
            }
        }

        internal static string btnReportRequest_SuperTip {
            get {
                return ResourceManager.GetString("btnReportRequest_SuperTip", resourceCulture);
            }
        }

        internal static string btnReportRequest_Title {
            get {
                return ResourceManager.GetString("btnReportRequest_Title", resourceCulture);
            }
        }

        internal static string btnSettings_SuperTip {
            get {
                return ResourceManager.GetString("btnSettings_SuperTip", resourceCulture);
            }
        }

        internal static string btnSign_SuperTip {
            get {
                return ResourceManager.GetString("btnSign_SuperTip", resourceCulture);
            }
        }

        internal static string btnSign_Title {
            get {
                return ResourceManager.GetString("btnSign_Title", resourceCulture);
            }
        }

        internal static string btnSpam_SuperTip {
            get {
                return ResourceManager.GetString("btnSpam_SuperTip", resourceCulture);
            }
        }

        internal static string btnSpam_Title {
            get {
                return ResourceManager.GetString("btnSpam_Title", resourceCulture);
            }
        }

        internal static string btnWhitelist_SuperTip {
            get {
                return ResourceManager.GetString("btnWhitelist_SuperTip", resourceCulture);
            }
        }

        internal static string btnWhiteList_Title {
            get {
                return ResourceManager.GetString("btnWhiteList_Title", resourceCulture);
            }
        }

        internal static string ebSearch_Text {
            get {
                return ResourceManager.GetString("ebSearch_Text", resourceCulture);
            }
        }

        internal static string frm_Body {
            get {
                return ResourceManager.GetString("frm_Body", resourceCulture);
            }
        }

        internal static string global_ScreenTip {
            get {
                return ResourceManager.GetString("global_ScreenTip", resourceCulture);
            }
        }

        internal static string global_ScreenTip_Blacklist {
            get {
                return ResourceManager.GetString("global_ScreenTip_Blacklist", resourceCulture);
            }
        }

        internal static string LblArchive_Title {
            get {
                return ResourceManager.GetString("LblArchive_Title", resourceCulture);
            }
        }

        internal static string Report_No_Mails_Selected {
            get {
                return ResourceManager.GetString("Report_No_Mails_Selected", resourceCulture);
            }
        }

        internal static string Report_Question_Blacklist {
            get {
                return ResourceManager.GetString("Report_Question_Blacklist", resourceCulture);
            }
        }

        internal static string Report_Question_Complete_Failure_Blacklist {
            get {
                return ResourceManager.GetString("Report_Question_Complete_Failure_Blacklist", resourceCulture);
            }
        }

        internal static string Report_Question_Complete_Failure_Info {
            get {
                return ResourceManager.GetString("Report_Question_Complete_Failure_Info", resourceCulture);
            }
        }

        internal static string Report_Question_Complete_Failure_RequestReport {
            get {
                return ResourceManager.GetString("Report_Question_Complete_Failure_RequestReport", resourceCulture);
            }
        }

        internal static string Report_Question_Complete_Failure_SendToArchive {
            get {
                return ResourceManager.GetString("Report_Question_Complete_Failure_SendToArchive", resourceCulture);
            }
        }

        internal static string Report_Question_Complete_Failure_Spam {
            get {
                return ResourceManager.GetString("Report_Question_Complete_Failure_Spam", resourceCulture);
            }
        }

        internal static string Report_Question_Complete_Failure_Whitelist {
            get {
                return ResourceManager.GetString("Report_Question_Complete_Failure_Whitelist", resourceCulture);
            }
        }

        internal static string Report_Question_Complete_Success_Blacklist {
            get {
                return ResourceManager.GetString("Report_Question_Complete_Success_Blacklist", resourceCulture);
            }
        }

        internal static string Report_Question_Complete_Success_Info {
            get {
                return ResourceManager.GetString("Report_Question_Complete_Success_Info", resourceCulture);
            }
        }

        internal static string Report_Question_Complete_Success_RequestReport {
            get {
                return ResourceManager.GetString("Report_Question_Complete_Success_RequestReport", resourceCulture);
            }
        }

        internal static string Report_Question_Complete_Success_SendToArchive {
            get {
                return ResourceManager.GetString("Report_Question_Complete_Success_SendToArchive", resourceCulture);
            }
        }

        internal static string Report_Question_Complete_Success_Spam {
            get {
                return ResourceManager.GetString("Report_Question_Complete_Success_Spam", resourceCulture);
            }
        }

        internal static string Report_Question_Complete_Success_Whitelist {
            get {
                return ResourceManager.GetString("Report_Question_Complete_Success_Whitelist", resourceCulture);
            }
        }

        internal static string Report_Question_Info {
            get {
                return ResourceManager.GetString("Report_Question_Info", resourceCulture);
            }
        }

        internal static string Report_Question_RequestReport {
            get {
                return ResourceManager.GetString("Report_Question_RequestReport", resourceCulture);
            }
        }

        internal static string Report_Question_SendToArchive {
            get {
                return ResourceManager.GetString("Report_Question_SendToArchive", resourceCulture);
            }
        }

        internal static string Report_Question_Spam {
            get {
                return ResourceManager.GetString("Report_Question_Spam", resourceCulture);
            }
        }

        internal static string Report_Question_Title_Info {
            get {
                return ResourceManager.GetString("Report_Question_Title_Info", resourceCulture);
            }
        }

        internal static string Report_Question_Title_SendToArchive {
            get {
                return ResourceManager.GetString("Report_Question_Title_SendToArchive", resourceCulture);
            }
        }

        internal static string Report_Question_Title_Spam {
            get {
                return ResourceManager.GetString("Report_Question_Title_Spam", resourceCulture);
            }
        }

        internal static string Report_Question_Whitelist {
            get {
                return ResourceManager.GetString("Report_Question_Whitelist", resourceCulture);
            }
        }

        internal static string Ribbon_Archive_Offline_Text {
            get {
                return ResourceManager.GetString("Ribbon_Archive_Offline_Text", resourceCulture);
            }
        }

        internal static string Ribbon_Archive_Offline_Title {
            get {
                return ResourceManager.GetString("Ribbon_Archive_Offline_Title", resourceCulture);
            }
        }

        internal static string Ribbon_Login_Error_Text {
            get {
                return ResourceManager.GetString("Ribbon_Login_Error_Text", resourceCulture);
            }
        }

        internal static string Ribbon_Login_Failed_Text1 {
            get {
                return ResourceManager.GetString("Ribbon_Login_Failed_Text1", resourceCulture);
            }
        }

        internal static string Ribbon_Login_Failed_Text2 {
            get {
                return ResourceManager.GetString("Ribbon_Login_Failed_Text2", resourceCulture);
            }
        }

        internal static string Ribbon_Login_Failed_Title {
            get {
                return ResourceManager.GetString("Ribbon_Login_Failed_Title", resourceCulture);
            }
        }

        internal static string Ribbon_Offline_Text {
            get {
                return ResourceManager.GetString("Ribbon_Offline_Text", resourceCulture);
            }
        }

        internal static string Ribbon_Offline_Title {
            get {
                return ResourceManager.GetString("Ribbon_Offline_Title", resourceCulture);
            }
        }

        internal static string Ribbon_Question_SendMail_WebSafe_Text {
            get {
                return ResourceManager.GetString("Ribbon_Question_SendMail_WebSafe_Text", resourceCulture);
            }
        }

        internal static string Ribbon_Question_SendMail_WebSafe_Title {
            get {
                return ResourceManager.GetString("Ribbon_Question_SendMail_WebSafe_Title", resourceCulture);
            }
        }

        internal static string Ribbon_SpamReport_NoInternet_Text {
            get {
                return ResourceManager.GetString("Ribbon_SpamReport_NoInternet_Text", resourceCulture);
            }
        }

        internal static string Ribbon_SpamReport_Offline_Failure1_Text {
            get {
                return ResourceManager.GetString("Ribbon_SpamReport_Offline_Failure1_Text", resourceCulture);
            }
        }

        internal static string Ribbon_SpamReport_Offline_Failure2_Text {
            get {
                return ResourceManager.GetString("Ribbon_SpamReport_Offline_Failure2_Text", resourceCulture);
            }
        }

        internal static string Ribbon_SpamReport_Offline_Success_Text {
            get {
                return ResourceManager.GetString("Ribbon_SpamReport_Offline_Success_Text", resourceCulture);
            }
        }

        internal static string Ribbon_SpamReport_Offline_Title {
            get {
                return ResourceManager.GetString("Ribbon_SpamReport_Offline_Title", resourceCulture);
            }
        }

        internal static string Ribbon_Title {
            get {
                return ResourceManager.GetString("Ribbon_Title", resourceCulture);
            }
        }
    }
}
