/*
 * Tests the web API wrapper's calls against a local test server seeded with two users and four
 * archived mails, checking results, API error codes and HTTP failures. The constructor writes the
 * seed JSON into a fresh temp directory, starts the server on that file and points the API
 * configuration at alice's account. Dispose stops the server and deletes the directory, so each
 * test starts from the seed data again. Tests that need another account or a bad password change
 * the shared configured credentials through useCredentials.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Custom.Utils;
using Custom.WebApi;
using Custom.WebApi.AddMailBlackWhiteListEntry;
using Custom.WebApi.Archive;
using Custom.WebApi.Internal.GetEmailClientAddinSettings;
using Custom.WebApi.Login;
using Custom.WebApi.ReleaseSpamReport;
using Xunit;

namespace Custom.Tests
{
    /// <summary>
    /// xUnit runs tests in the same collection one at a time, which matters because these tests
    /// rewrite the shared static API credentials.
    /// </summary>
    [Collection("Config")]
    public class WebApiTests : IDisposable
    {
        /// <summary>
        /// Alice has all five flags and bob only archive and manualArchiving, and the settings test
        /// expects bob's missing flags to read as false. Mails 1 to 3 are alice's, spread over 2025
        /// and 2026, and mail 4 is bob's.
        /// </summary>
        private const string Data = @"{ ""users"": [
  { ""username"": ""alice@example.com"", ""password"": ""a-pw"", ""archive"": true, ""certificate"": true, ""encryption"": true, ""manualArchiving"": true, ""markPrivate"": true },
  { ""username"": ""bob@example.com"", ""password"": ""b-pw"", ""archive"": true, ""manualArchiving"": true } ],
  ""mails"": [
  { ""id"": 1, ""owner"": ""alice@example.com"", ""date"": ""2025-03-04T09:00:00"", ""from"": ""shop@example.net"", ""to"": ""alice@example.com"", ""subject"": ""Invoice"", ""body"": ""Pay now"" },
  { ""id"": 2, ""owner"": ""alice@example.com"", ""date"": ""2026-01-12T08:00:00"", ""from"": ""shop@example.net"", ""to"": ""alice@example.com"", ""subject"": ""Offer"", ""body"": ""Invoice follows"" },
  { ""id"": 3, ""owner"": ""alice@example.com"", ""date"": ""2026-02-01T10:00:00"", ""from"": ""dave@example.org"", ""to"": ""alice@example.com"", ""subject"": ""Lunch"", ""body"": ""Friday?"" },
  { ""id"": 4, ""owner"": ""bob@example.com"", ""date"": ""2026-03-01T10:00:00"", ""from"": ""shop@example.net"", ""to"": ""bob@example.com"", ""subject"": ""Invoice"", ""body"": ""Pay"" } ] }";

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, and a new Guid per test instance
        /// keeps each test's data file apart.
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "custom-webapi-" + Guid.NewGuid().ToString("N"));
        private readonly ApiServer.Server m_Server;

        public WebApiTests()
        {
            Directory.CreateDirectory(m_Dir);
            File.WriteAllText(Path.Combine(m_Dir, "data.json"), Data);
            string url;
            m_Server = TestEnv.StartServer(out url, Path.Combine(m_Dir, "data.json"));
            // Later wrapper calls log in as alice unless a test switches accounts.
            TestEnv.UseApi(m_Dir, url, "alice@example.com", "a-pw");
        }

        public void Dispose()
        {
            // The server is shut down before the directory holding its data file is removed.
            m_Server.Dispose();
            Directory.Delete(m_Dir, true);
        }

        private static void useCredentials(string username, string password)
        {
            // These assignments change the static configuration, so every later wrapper call in
            // the same test uses them.
            ConfigWrapper.ConfigData.Api.Username = username;
            ConfigWrapper.ConfigData.Api.Password = password;
        }

        [Fact]
        public void LoginChecksTheCredentials()
        {
            LoginResponse response;
            string errorMsg;
            Assert.True(WebApiWrapper.DoLogin((int)LoginRequestLanguage.German, out response, out errorMsg));
            Assert.Equal(1, response.result.type);
            Assert.Equal(Status.Success, response.response.Status);
            Assert.Equal("", errorMsg);

            // A wrong password is an API-level failure with code 1001, not an HTTP error, unlike
            // the settings call below.
            useCredentials("alice@example.com", "wrong");
            Assert.False(WebApiWrapper.DoLogin((int)LoginRequestLanguage.German, out response, out errorMsg));
            Assert.Equal(Status.ApiError, response.response.Status);
            Assert.Equal(1001, response.error.code);
            Assert.Equal("Invalid credentials", errorMsg);
        }

        [Fact]
        public void HttpFailuresGiveHttpError()
        {
            GetEmailClientAddinSettingsResponse settings;
            string errorMsg;
            useCredentials("alice@example.com", "wrong");
            // With the same wrong password, the settings call fails at the HTTP level with 401
            // instead.
            Assert.False(WebApiWrapper.DoGetEmailClientAddinSettings(2, out settings, out errorMsg));
            Assert.Equal(Status.HttpError, settings.response.Status);
            Assert.Equal(HttpStatusCode.Unauthorized, settings.response.StatusCode);

            // With the server stopped, no HTTP status arrives, so StatusCode stays 0, yet an error
            // object and a non-empty message are still expected.
            m_Server.Stop();
            LoginResponse response;
            Assert.False(WebApiWrapper.DoLogin((int)LoginRequestLanguage.German, out response, out errorMsg));
            Assert.Equal(Status.HttpError, response.response.Status);
            Assert.Equal((HttpStatusCode)0, response.response.StatusCode);
            Assert.NotNull(response.error);
            Assert.NotEmpty(errorMsg);
        }

        [Fact]
        public void ListEntriesNeedAnAddressAndAllAreSent()
        {
            List<AddMailBlackWhiteListEntryResponse> responses;
            string errorMsg;
            var addresses = new List<string> { "no address", "spam@example.net" };
            Assert.False(WebApiWrapper.DoBlackWhiteList(addresses, BlackWhiteListType.Blacklist, (int)BlackWhiteListScope.Domain, out responses, out errorMsg));
            Assert.Equal(2, responses.Count);
            Assert.Equal(1020, responses[0].error.code);
            Assert.Equal(Status.Success, responses[1].response.Status);
            Assert.Contains("no address", errorMsg);
            Assert.Equal(new[] { "Blacklist spam@example.net" }, m_Server.ListEntries["alice@example.com"]);
        }

        [Fact]
        public void SpamReportIsAcceptedOncePerDay()
        {
            ReleaseSpamReportResponse response;
            string errorMsg;
            Assert.True(WebApiWrapper.DoSpamReportRequest((int)ReleaseSpamReportLanguage.German, out response, out errorMsg));
            Assert.Equal(0, response.error.code);
            // The second request on the same day gets code 1012, yet the wrapper still returns
            // true, so callers must check the code.
            Assert.True(WebApiWrapper.DoSpamReportRequest(1, out response, out errorMsg));
            Assert.Equal(1012, response.error.code);
        }

        [Fact]
        public void ArchiveKnowsYearsAndFindsMatchingMails()
        {
            GetArchiveYearsResponse years;
            SearchArchiveResponse found;
            string errorMsg;
            Assert.True(WebApiWrapper.DoGetArchiveYears(out years, out errorMsg));
            // Years come newest first, one per distinct year among alice's mails.
            Assert.Equal(new[] { 2026, 2025 }, years.result);

            var search = new Dictionary<string, string> { { "from", "SHOP" }, { "", "invoice" } };
            Assert.True(WebApiWrapper.DoSearchArchive(search, 0, out found, out errorMsg));
            Assert.Equal(new[] { 1, 2 }, found.result.Select(m => m.id));
            // Restricting to 2026 leaves only mail 2, dated 2026-01-12 08:00.
            Assert.True(WebApiWrapper.DoSearchArchive(search, 2026, out found, out errorMsg));
            Assert.Equal(new DateTime(2026, 1, 12, 8, 0, 0), found.result.Single().date);

            SetArchiveMailPrivateResponse marked;
            Assert.True(WebApiWrapper.DoSetArchiveMailPrivate(2, out marked, out errorMsg));
            // Mail 4 belongs to bob, so alice cannot mark it private.
            Assert.False(WebApiWrapper.DoSetArchiveMailPrivate(4, out marked, out errorMsg));
            // The capitalised "Subject" key and lowercase "offer" must still find mail 2, now
            // flagged private.
            WebApiWrapper.DoSearchArchive(new Dictionary<string, string> { { "Subject", "offer" } }, 0, out found, out errorMsg);
            Assert.True(found.result.Single().isPrivate);
        }

        [Fact]
        public void SettingsAreTheUsersFlags()
        {
            GetEmailClientAddinSettingsResponse response;
            string errorMsg;
            Assert.True(WebApiWrapper.DoGetEmailClientAddinSettings(2, out response, out errorMsg));
            Assert.True(response.result.archive && response.result.certificate && response.result.encryption && response.result.markPrivate);

            useCredentials("bob@example.com", "b-pw");
            Assert.True(WebApiWrapper.DoGetEmailClientAddinSettings(2, out response, out errorMsg));
            var r = response.result;
            // Order is archive, certificate, encryption, manualArchiving, markPrivate, matching
            // bob's seed flags.
            Assert.Equal(new[] { true, false, false, true, false }, new[] { r.archive, r.certificate, r.encryption, r.manualArchiving, r.markPrivate });
        }
    }
}
