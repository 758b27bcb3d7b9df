/*
 * Keeps one process-wide copy of the configuration and converts between the INI file and
 * ConfigData. Init must run first: it records IniPath, parses the file into IniData and derives
 * ConfigData from it, filling defaults for missing or non-numeric values. Callers edit ConfigData
 * in place. Save then writes it back as a freshly built IniData and re-reads the file, while
 * ResetConfigData discards edits by rebuilding from the cached IniData. Encrypted fields pass
 * through as stored text, so the file never holds their plain values. Read and write failures are
 * logged when a logger is given and become null, empty or false results.
 */
using Custom.Utils.Properties;
using IniParser;
using IniParser.Model;
using NLog;
using System;
using System.Windows.Forms;

namespace Custom.Utils
{
    public static class ConfigWrapper
    {
        /// <summary>
        /// Last parsed file contents. It is null when the file could not be read, and only Init and
        /// a successful Save refresh it.
        /// </summary>
        public static IniData IniData { get; set; }
        /// <summary>
        /// The live settings object that Save serializes and ResetConfigData replaces.
        /// </summary>
        public static ConfigData ConfigData { get; set; }
        public static string IniPath { get; set; }
        
        /// <summary>
        /// Section and key names are shared by the reader and by CreateIniData, so renaming one
        /// changes both sides, and files written with the old name are no longer read.
        /// </summary>
        private static string API
        {
            get { return "Api"; }
        }
        private static string API_TIMEOUT
        {
            get { return "timeout"; }
        }
        private static string API_LOGINTIMEOUT
        {
            get { return "logintimeout"; }
        }
        private static string API_USERNAME
        {
            get { return "username"; }
        }
        private static string API_PASSWORD
        {
            get { return "password"; }
        }
        private static string API_URL
        {
            get { return "url"; }
        }
        private static string API_SHOWURL
        {
            get { return "showUrl"; }
        }
        private static string YEARS
        {
            get { return "Years"; }
        }
        private static string YEARS_DATA
        {
            get { return "data"; }
        }
        private static string LOGGER
        {
            get { return "Logger"; }
        }
        private static string LOGGER_LEVEL
        {
            get { return "level"; }
        }
        private static string LOGGER_SIZE
        {
            get { return "size"; }
        }
        private static string TIMER
        {
            get { return "Timer"; }
        }
        private static string TIMER_INTERVAL
        {
            get { return "interval"; }
        }
        private static string USER
        {
            get { return "User"; }
        }
        private static string USER_DATA
        {
            // Same key text as YEARS_DATA but in the User section, so the two do not collide.
            get { return "data"; }
        }

        private static string TASKPANE
        {
            get { return "Taskpane"; }
        }
        private static string TASKPANE_DOCKING
        {
            get { return "Docking"; }
        }

        public static void Init(string iniPath, Logger logger)
        {
            // The order matters: GetConfigData reads the IniData produced just before it, and Save
            // later relies on IniPath.
            IniPath = iniPath;
            IniData = GetIniData(IniPath, logger);
            ConfigData = GetConfigData(IniData, logger);
        }
        public static bool Save(Logger logger)
        {
            // SaveIniData builds a new IniData from ConfigData and writes it over the file, so
            // keys this class does not know are not written back.
            var bRetVal = SaveIniData(IniPath, ConfigData, logger);
            if (bRetVal)
            {
                // Re-reading keeps IniData equal to what is on disk, so a later ResetConfigData
                // restores the saved values rather than those loaded by Init.
                IniData = GetIniData(IniPath, logger);
            }
            return bRetVal;
        }
        public static void ResetConfigData(Logger logger)
        {
            // Uses the cached IniData rather than the file, so changes made to the file by other
            // means since the last Init or Save are not picked up.
            ConfigData = GetConfigData(IniData, logger);
        }
        public static IniData GetIniData(string iniPath, Logger logger)
        {
            // Stays null if parsing throws, which GetConfigData treats as a signal to use
            // defaults.
            IniData data = null;
            try
            {
                var parser = new FileIniDataParser();
                data = parser.ReadFile(iniPath, System.Text.Encoding.UTF8);
            }
            catch (Exception ex)
            {
                if(logger != null)
                {
                    logger.Error(ex);
                }
            }
            return data;
        }
        public static ConfigData GetConfigData(string iniPath, Logger logger)
        {
            var iniData = GetIniData(iniPath, logger);
            return GetConfigData(iniData, logger);
        }
        public static ConfigData GetConfigData(IniData iniData, Logger logger)
        {
            ConfigData retVal = new ConfigData();
            // With no file data, built-in defaults are used. Logger.Size, Years and User data keep
            // their type defaults here. Docking becomes "right", whereas an unrecognised value in
            // a file becomes "left".
            if(iniData == null)
            {
                retVal.TaskPaneData.Docking = "right";
                // Goes through the Url setter, so the default URL is stored encrypted like one
                // read from the file.
                retVal.Api.Url = Settings.Default.ApiUrl;
                retVal.Api.Timeout = 60000;
                retVal.Api.LoginTimeout = 5000;
                retVal.Api.ShowUrl = 0;
                retVal.Logger.Level = Settings.Default.LogLevelRelease;
                retVal.Timer.Interval = 1000;
            }
            else
            {
                // Each numeric key follows the same pattern: a missing or empty value uses the
                // default, a valid integer is taken as is, and anything else falls back. For
                // example, "30000" gives 30000, "30s" fails TryParse and gives 60000, and "-1" is
                // kept because there is no range check.
                var strApiTimeout = GetSectionData(iniData, API, API_TIMEOUT, logger);
                if (string.IsNullOrEmpty(strApiTimeout))
                {
                    retVal.Api.Timeout = 60000;
                }
                else
                {
                    var apiTimeout = 0;
                    if (int.TryParse(strApiTimeout, out apiTimeout))
                    {
                        retVal.Api.Timeout = apiTimeout;
                    }
                    else
                    {
                        retVal.Api.Timeout = 60000;
                    }
                }

                var strApiLoginTimeout = GetSectionData(iniData, API, API_LOGINTIMEOUT, logger);
                if (string.IsNullOrEmpty(strApiLoginTimeout))
                {
                    retVal.Api.LoginTimeout = 5000;
                }
                else
                {
                    var apiLoginTimeout = 0;
                    if (int.TryParse(strApiLoginTimeout, out apiLoginTimeout))
                    {
                        retVal.Api.LoginTimeout = apiLoginTimeout;
                    }
                    else
                    {
                        retVal.Api.LoginTimeout = 5000;
                    }
                }

                // Copied as stored, without decrypting; the plain properties decrypt only when
                // read.
                retVal.Api.UsernameEncrypted = GetSectionData(iniData, API, API_USERNAME, logger);
                retVal.Api.PasswordEncrypted = GetSectionData(iniData, API, API_PASSWORD, logger);
                retVal.Api.UrlEncrypted = GetSectionData(iniData, API, API_URL, logger);
                // Reading Url decrypts the stored text. A missing value, or one encrypted under
                // another Windows user, comes back empty and is replaced by the default URL, which
                // the setter re-encrypts for the current user.
                if (string.IsNullOrEmpty(retVal.Api.Url))
                {
                    retVal.Api.Url = Settings.Default.ApiUrl;
                }

                // Same parse-or-default pattern as the timeouts, with 0 as the default.
                var smShowUrl = GetSectionData(iniData, API, API_SHOWURL, logger);
                if (string.IsNullOrEmpty(smShowUrl))
                {
                    retVal.Api.ShowUrl = 0;
                }
                else
                {
                    var iSmShowUrl = 0;
                    if (int.TryParse(smShowUrl, out iSmShowUrl))
                    {
                        retVal.Api.ShowUrl = iSmShowUrl;
                    }
                    else
                    {
                        retVal.Api.ShowUrl = 0;
                    }
                }

                // The level is kept as text and is checked only for being non-empty.
                retVal.Logger.Level = GetSectionData(iniData, LOGGER, LOGGER_LEVEL, logger);
                if (string.IsNullOrEmpty(retVal.Logger.Level))
                {
                    retVal.Logger.Level = Settings.Default.LogLevelRelease;
                }

                // The log size defaults to 100 when missing or not an integer.
                var strlogSize = GetSectionData(iniData, LOGGER, LOGGER_SIZE, logger);
                if (string.IsNullOrEmpty(strlogSize))
                {
                    retVal.Logger.Size = 100;
                }
                else
                {
                    var logSize = 0;
                    if (int.TryParse(strlogSize, out logSize))
                    {
                        retVal.Logger.Size = logSize;
                    }
                    else
                    {
                        retVal.Logger.Size = 100;
                    }
                }

                // Years and user data stay encrypted; decryption happens only when their Data
                // property is read.
                retVal.Years.DataEncrypted = GetSectionData(iniData, YEARS, YEARS_DATA, logger);

                // The timer interval defaults to 1000 when missing or not an integer.
                var strTimerInterval = GetSectionData(iniData, TIMER, TIMER_INTERVAL, logger);
                if(string.IsNullOrEmpty(strTimerInterval))
                {
                    retVal.Timer.Interval = 1000;
                }
                else
                {
                    var timerInterval = 0;
                    if(int.TryParse(strTimerInterval, out timerInterval))
                    {
                        retVal.Timer.Interval = timerInterval;
                    }
                    else
                    {
                        retVal.Timer.Interval = 1000;
                    }
                }
                retVal.UserDataSerialized.DataEncrypted = GetSectionData(iniData, USER, USER_DATA, logger);
                retVal.TaskPaneData.Docking = GetSectionData(iniData, TASKPANE, TASKPANE_DOCKING, logger);
                // Only an exact, case-sensitive "left" or "right" survives; "Right", an empty
                // value or a missing key all become "left".
                if(!"left".Equals(retVal.TaskPaneData.Docking) && !"right".Equals(retVal.TaskPaneData.Docking))
                {
                    retVal.TaskPaneData.Docking = "left";
                }
            }
            return retVal;
        }
        /// <summary>
        /// Any exception during the lookup is logged and turns into an empty string; callers still
        /// test each result with IsNullOrEmpty before use.
        /// </summary>
        public static string GetSectionData(IniData iniData, string section, string key, Logger logger)
        {
            var retVal = string.Empty;
            try
            {
                retVal = iniData[section][key];
            }
            catch (Exception ex)
            {
                if(logger != null)
                {
                    logger.Error(ex);
                }
            }
            return retVal;
        }
        public static IniData CreateIniData(ConfigData configData)
        {
            // Builds the file image from scratch with the same section and key names that
            // GetConfigData reads, so saved values are found again on the next load.
            IniData data = new IniData();
            //API
            data.Sections.AddSection(API);
            // Writes the encrypted forms, never the plain values.
            data[API][API_USERNAME] = configData.Api.UsernameEncrypted;
            data[API][API_PASSWORD] = configData.Api.PasswordEncrypted;
            data[API][API_URL] = configData.Api.UrlEncrypted;
            // Numbers are written with ToString and read back with int.TryParse.
            data[API][API_TIMEOUT] = configData.Api.Timeout.ToString();
            data[API][API_LOGINTIMEOUT] = configData.Api.LoginTimeout.ToString();
            data[API][API_SHOWURL] = configData.Api.ShowUrl.ToString();
            //LOGGER
            data.Sections.AddSection(LOGGER);
            data[LOGGER][LOGGER_LEVEL] = configData.Logger.Level;
            data[LOGGER][LOGGER_SIZE] = configData.Logger.Size.ToString();
            //YEARS
            data.Sections.AddSection(YEARS);
            data[YEARS][YEARS_DATA] = configData.Years.DataEncrypted;
            //TIMER
            data.Sections.AddSection(TIMER);
            data[TIMER][TIMER_INTERVAL] = configData.Timer.Interval.ToString();
            //USER
            data.Sections.AddSection(USER);
            data[USER][USER_DATA] = configData.UserDataSerialized.DataEncrypted;
            //TASKPANE
            data.Sections.AddSection(TASKPANE);
            data[TASKPANE][TASKPANE_DOCKING] = configData.TaskPaneData.Docking;
            return data;
        }
        public static bool SaveIniData(string iniPath, ConfigData configData, Logger logger)
        {
            // This overload converts ConfigData first, and the result replaces the whole file
            // content.
            IniData data = CreateIniData(configData);
            return SaveIniData(iniPath, data, logger);
        }
        public static bool SaveIniData(string iniPath, IniData iniData, Logger logger)
        {
            var parser = new FileIniDataParser();
            try
            {
                // Writes UTF-8 to match the encoding GetIniData reads with. Any I/O or parser
                // error is logged and reported as false, and Save then keeps its cached IniData.
                parser.WriteFile(iniPath, iniData, System.Text.Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                if(logger != null)
                {
                    logger.Error(ex);
                }
                return false;
            }
        }
    }
}
