/*
 * Holds configuration values as plain objects, one class per INI section, grouped under
 * ConfigData. The sensitive strings (API username, password and URL, years data and user data) are
 * kept only in encrypted form in private fields. The plain properties encrypt on set and decrypt
 * on get through Util. The matching ...Encrypted properties expose the stored text unchanged, so
 * ConfigWrapper can copy it to and from the file without decrypting. Because Util uses per-user
 * DPAPI, a value encrypted under one Windows account decrypts to an empty string under another.
 */
using NLog;
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Security.Cryptography;
using Microsoft.Win32;
using IniParser;
using IniParser.Model;
using Custom.Utils.Properties;
using System.Security.AccessControl;

namespace Custom.Utils
{
    public class ConfigData
    {
        /// <summary>
        /// Creates every section object up front, so ConfigWrapper.GetConfigData can assign
        /// straight into retVal.Api, retVal.Logger and the others without null checks.
        /// </summary>
        public ConfigData()
        {
            this.Api = new ApiData();
            this.Logger = new LoggerData();
            this.Years = new YearsData();
            this.Timer = new Timer();
            this.UserDataSerialized = new UserDataSerialized();
            this.TaskPaneData = new TaskPaneData();
        }
        public ApiData Api { get; set; }
        public LoggerData Logger { get; set; }
        public YearsData Years { get; set; }
        public Timer Timer { get; set; }
        public UserDataSerialized UserDataSerialized { get; set; }
        public TaskPaneData TaskPaneData { get; set; }
    }
    public class ApiData
    {
        /// <summary>
        /// Base64 ciphertext as read from or written to the INI file; the plain text is never
        /// stored.
        /// </summary>
        private string m_UsernameEncrypted;
        private string m_PasswordEncrypted;
        private string m_UrlEncrypted;
        public string Username
        {
            get
            {
                // Missing or empty stored text yields an empty string without calling DecryptData.
                if (m_UsernameEncrypted != null && !String.IsNullOrEmpty(m_UsernameEncrypted))
                {
                    return Util.DecryptData(m_UsernameEncrypted);
                }
                return string.Empty;
            }
            set
            {
                // Assigning null or empty stores an empty string, because EncryptData returns
                // empty for such input.
                m_UsernameEncrypted = Util.EncryptData(value);
            }
        }
        /// <summary>
        /// Raw access used for INI round-tripping; assigning here skips encryption, so the value
        /// must already come from EncryptData.
        /// </summary>
        public string UsernameEncrypted
        {
            get { return m_UsernameEncrypted; }
            set { m_UsernameEncrypted = value; }
        }
        public string Password
        {
            get
            {
                if (m_PasswordEncrypted != null && !String.IsNullOrEmpty(m_PasswordEncrypted))
                {
                    return Util.DecryptData(m_PasswordEncrypted);
                }
                return string.Empty;
            }
            set
            {
                m_PasswordEncrypted = Util.EncryptData(value);
            }
        }
        public string PasswordEncrypted
        {
            get { return m_PasswordEncrypted; }
            set { m_PasswordEncrypted = value; }
        }
        public string Url
        {
            get
            {
                if(m_UrlEncrypted != null && !String.IsNullOrEmpty(m_UrlEncrypted))
                {
                    return Util.DecryptData(m_UrlEncrypted);
                }
                return string.Empty;
            }
            set
            {
                m_UrlEncrypted = Util.EncryptData(value);
            }
        }
        public string UrlEncrypted
        {
            get { return m_UrlEncrypted; }
            set { m_UrlEncrypted = value; }
        }
        /// <summary>
        /// ConfigWrapper sets this to 60000 when the key is missing or not an integer, and
        /// LoginTimeout to 5000.
        /// </summary>
        public int Timeout { get; set; }
        public int LoginTimeout { get; set; }
        public int ShowUrl { get; set; }
    }
    public class LoggerData
    {
        public string Level { get; set; }
        public int Size { get; set; }
    }
    public class YearsData
    {
        private string m_DataEncrypted;
        public string Data
        {
            get
            {
                // There is no empty check here, because DecryptData itself returns empty for null,
                // empty or unreadable text.
                return Util.DecryptData(m_DataEncrypted);
            }
            set
            {
                m_DataEncrypted = Util.EncryptData(value);
            }
        }
        public string DataEncrypted
        {
            get { return m_DataEncrypted; }
            set { m_DataEncrypted = value; }
        }
    }
    public class Timer
    {
        public int Interval { get; set; }
    }
    public class UserDataSerialized
    {
        private string m_UserDataEncrypted;
        public string Data
        {
            get
            {
                return Util.DecryptData(m_UserDataEncrypted);
            }
            set
            {
                m_UserDataEncrypted = Util.EncryptData(value);
            }
        }
        public string DataEncrypted
        {
            get
            {
                return m_UserDataEncrypted;
            }
            set { m_UserDataEncrypted = value; }
        }
    }
    public class TaskPaneData
    {
        public string Docking { get; set; }
    }
}
