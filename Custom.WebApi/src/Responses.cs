/*
 * Classes that Newtonsoft.Json fills from the web API's replies, one namespace per call; each
 * reply extends ApiResponse, and those that carry data add a result field.
 */
using System;
using System.Collections.Generic;

namespace Custom.WebApi.Login
{
    public enum LoginRequestLanguage
    {
        German = 2
    }

    public class LoginResult
    {
        public int type;
    }

    public class LoginResponse : ApiResponse
    {
        public LoginResult result;
    }
}

namespace Custom.WebApi.Internal.GetEmailClientAddinSettings
{
    public class Result
    {
        public bool archive;
        public bool certificate;
        public bool encryption;
        public bool manualArchiving;
        public bool markPrivate;
    }

    public class GetEmailClientAddinSettingsResponse : ApiResponse
    {
        public Result result;
    }
}

namespace Custom.WebApi.ReleaseSpamReport
{
    public enum ReleaseSpamReportLanguage
    {
        /// <summary>
        /// LoginRequestLanguage.German is 2 but this German is 1, so the two enums cannot be
        /// swapped.
        /// </summary>
        German = 1
    }

    public class ReleaseSpamReportResponse : ApiResponse
    {
    }
}

namespace Custom.WebApi.AddMailBlackWhiteListEntry
{
    public enum BlackWhiteListType
    {
        /// <summary>
        /// Same numbers as ListItemType, 0 and 1.
        /// </summary>
        Blacklist = 0,
        Whitelist = 1
    }

    public enum BlackWhiteListScope
    {
        Domain = 1
    }

    public class AddMailBlackWhiteListEntryResponse : ApiResponse
    {
    }
}

namespace Custom.WebApi.Archive
{
    public class ArchiveMail
    {
        public int id;
        public DateTime date;
        public string from;
        public string to;
        public string subject;
        public string body;
        /// <summary>
        /// Also set locally by ArchiveViewerForm after a successful private request.
        /// </summary>
        public bool isPrivate;
    }

    public class GetArchiveYearsResponse : ApiResponse
    {
        /// <summary>
        /// ArchiveViewerForm joins these with ';' for the configuration.
        /// </summary>
        public List<int> result;
    }

    public class SearchArchiveResponse : ApiResponse
    {
        public List<ArchiveMail> result;
    }

    public class SetArchiveMailPrivateResponse : ApiResponse
    {
    }
}
