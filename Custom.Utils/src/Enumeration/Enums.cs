/*
 * Enumerations used across the add-in; ListItemType shares 0 and 1 with BlackWhiteListType, while
 * ErrorCode and RibbonAttrType number their members from 0 upward.
 */
namespace Custom.Utils.Enumeration
{
    public enum ListItemType
    {
        Blacklist = 0,
        Whitelist = 1
    }
    public enum ErrorCode
    {
        General,
        SpamReport,
        BlackList,
        WhiteList,
        Spam,
        Info,
        ArchiveSend
    }
    public enum RibbonAttrType
    {
        RAT_IsEnabled,
        RAT_IsVisible,
        RAT_Label,
        RAT_Icon,
        RAT_KeyTip,
        RAT_ScreenTip,
        RAT_SuperTip,
        RAT_Description
    }
}
