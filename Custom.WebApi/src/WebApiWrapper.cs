/*
 * Every Do* method packs its arguments into an anonymous object and goes through post<T>, which
 * serializes it as the request body, deserializes the reply into T and reduces the outcome to a
 * bool and an error message. response.response.Status tells an HTTP failure from an API error.
 * URL, credentials and ApiHandler.Timeout are read on every call, so changed settings apply from
 * the next call on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Custom.Utils;
using Custom.WebApi.AddMailBlackWhiteListEntry;
using Custom.WebApi.Archive;
using Custom.WebApi.Internal.GetEmailClientAddinSettings;
using Custom.WebApi.Login;
using Custom.WebApi.ReleaseSpamReport;
using Newtonsoft.Json;

namespace Custom.WebApi
{
    /// <summary>
    ///     The calls of the web API: JSON over HTTP POST to ConfigWrapper.ConfigData.Api.Url plus a path,
    ///     with the configured credentials as HTTP Basic authentication.
    /// </summary>
    public static class WebApiWrapper
    {
        /// <summary>
        /// One handler for all calls; changing its Timeout affects every later request.
        /// </summary>
        private static readonly ApiHandler m_ApiHandler = new ApiHandler();

        public static ApiHandler ApiHandler
        {
            get { return m_ApiHandler; }
        }

        public static bool DoLogin(int language, out LoginResponse response, out string errorMsg)
        {
            // The anonymous object serializes as {"language":n}.
            return post("login", new { language }, out response, out errorMsg);
        }

        public static bool DoGetEmailClientAddinSettings(int language, out GetEmailClientAddinSettingsResponse response, out string errorMsg)
        {
            return post("settings", new { language }, out response, out errorMsg);
        }

        /// <summary>
        ///     True when the server answered: its error code (0, or 1012 for a request already made) is the outcome.
        /// </summary>
        public static bool DoSpamReportRequest(int language, out ReleaseSpamReportResponse response, out string errorMsg)
        {
            post("spamreport", new { language }, out response, out errorMsg);
            // post always leaves a non-null response with its response part set, so Status can be
            // read here whatever happened.
            return response.response.Status != Status.HttpError;
        }

        public static bool DoBlackWhiteList(string address, BlackWhiteListType type, int scope, out AddMailBlackWhiteListEntryResponse response, out string errorMsg)
        {
            return post("blackwhitelist", new { address, type = (int)type, scope }, out response, out errorMsg);
        }

        /// <summary>
        /// One request per address, in order; a failure is recorded and the loop goes on. The
        /// response list gets one entry per address, failed ones included, and errors are joined by
        /// newlines. An empty list returns true with an empty message.
        /// </summary>
        public static bool DoBlackWhiteList(List<string> addresses, BlackWhiteListType type, int scope, out List<AddMailBlackWhiteListEntryResponse> response, out string errorMsg)
        {
            response = new List<AddMailBlackWhiteListEntryResponse>();
            var errors = new List<string>();
            foreach (var address in addresses)
            {
                AddMailBlackWhiteListEntryResponse single;
                string singleError;
                if (!DoBlackWhiteList(address, type, scope, out single, out singleError))
                {
                    errors.Add(singleError);
                }
                response.Add(single);
            }
            errorMsg = string.Join(Environment.NewLine, errors);
            return errors.Count == 0;
        }

        public static bool DoGetArchiveYears(out GetArchiveYearsResponse response, out string errorMsg)
        {
            return post("archive/years", new { }, out response, out errorMsg);
        }

        /// <summary>
        ///     Searches the archive. The keys of <paramref name="search" /> are field names (From, To, Subject, Body;
        ///     case-insensitive) and "" for free text; <paramref name="year" /> 0 means every year.
        /// </summary>
        public static bool DoSearchArchive(Dictionary<string, string> search, int year, out SearchArchiveResponse response, out string errorMsg)
        {
            // A null search is sent as an empty JSON object.
            return post("archive/search", new { search = search ?? new Dictionary<string, string>(), year }, out response, out errorMsg);
        }

        public static bool DoSetArchiveMailPrivate(int id, out SetArchiveMailPrivateResponse response, out string errorMsg)
        {
            return post("archive/private", new { id }, out response, out errorMsg);
        }

        private static bool post<T>(string path, object request, out T response, out string errorMsg) where T : ApiResponse, new()
        {
            // Assigned first so the out parameter is set on every path; statusCode stays 0 until a
            // response is seen.
            response = new T();
            var statusCode = (HttpStatusCode)0;
            try
            {
                var api = ConfigWrapper.ConfigData.Api;
                // Resolved as a relative URI: a base whose path ends in "/api/" gives
                // ".../api/login", while "/api" without the slash has that segment replaced,
                // giving ".../login".
                var webRequest = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(api.Url), path));
                webRequest.Method = "POST";
                webRequest.ContentType = "application/json; charset=utf-8";
                webRequest.Timeout = ApiHandler.Timeout;
                // Timeout limits getting the stream and the response; ReadWriteTimeout limits each
                // read and write on them.
                webRequest.ReadWriteTimeout = ApiHandler.Timeout;
                // Sent on every request without waiting for a challenge: the Base64 of the UTF-8
                // "username:password".
                webRequest.Headers[HttpRequestHeader.Authorization] = "Basic " +
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(api.Username + ":" + api.Password));
                var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));
                using (var stream = webRequest.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
                using (var reader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
                {
                    statusCode = webResponse.StatusCode;
                    // An empty body or a JSON null gives a fresh T.
                    response = JsonConvert.DeserializeObject<T>(reader.ReadToEnd()) ?? new T();
                }
            }
            catch (Exception ex)
            {
                // An HTTP error status arrives as a WebException carrying the response, whose code
                // is kept and which is closed to free the connection. Any other failure, including
                // a body that does not parse, keeps the code seen so far, or 0 if there was none.
                var webResponse = ex is WebException ? ((WebException)ex).Response as HttpWebResponse : null;
                if (webResponse != null)
                {
                    statusCode = webResponse.StatusCode;
                    webResponse.Close();
                }
                response = new T();
                response.response.Status = Status.HttpError;
                response.response.StatusCode = statusCode;
                errorMsg = ex.Message;
                return false;
            }
            // Replaces any response part in the JSON, so Status reflects the transport, not the
            // body.
            response.response = new HttpResponse { Status = Status.Success, StatusCode = statusCode };
            // A missing or null error part counts as code 0, that is success.
            response.error = response.error ?? new Error();
            if (response.error.code != 0)
            {
                response.response.Status = Status.ApiError;
                errorMsg = response.error.message ?? string.Empty;
                return false;
            }
            errorMsg = string.Empty;
            return true;
        }
    }
}
