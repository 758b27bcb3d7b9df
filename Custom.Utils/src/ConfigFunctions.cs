/*
 * Static helpers for configuration screens: reading single INI values and the installed version
 * from the registry, validating user input, and building uniformly styled labels and text boxes.
 * Both lookups return an empty string instead of throwing when their value is absent.
 */
using Custom.Utils.Properties;
using IniParser;
using IniParser.Model;
using Microsoft.Win32;
using System;
using System.Drawing;
using System.Security.AccessControl;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Custom.Utils
{
    public static class ConfigFunctions
    {
        public static string GetIniItem(string path, string key, string section)
        {
            // GetPrivateProfileString copies at most size-1 characters plus a terminator, so
            // longer values come back truncated; a missing key yields the empty default.
            int size = 255;
            var str = new StringBuilder(size);
            WinApi.GetPrivateProfileString(section, key, "", str, size, path);
            return str.ToString();
        }
        public static string GetProductVersionFromRegistry(NLog.Logger logger)
        {
            var retVal = string.Empty;
            try
            {
                // Opens the key read-only under HKLM. A missing key gives null and leaves the
                // result empty, and access errors are logged rather than thrown.
                using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(String.Format(@"Software\Microsoft\Office\Outlook\Addins\{0}", Settings.Default.SetupName), RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.QueryValues))
                {
                    if (key != null)
                    {
                        var val = key.GetValue("Version");
                        if (val != null)
                        {
                            retVal = String.Format("Version: {0}", val);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            return retVal;
        }
        public static bool ValidatesPresenceOf(string data)
        {
            return (!String.IsNullOrEmpty(data));
        }
        public static bool ValidatesUrlOf(string url)
        {
            Uri parsedUri = null;
            Uri.TryCreate(url, UriKind.Absolute, out parsedUri);
            return (parsedUri != null);
        }
        public static bool ValidatesPhoneNrOf(string phoneNr)
        {
            // Allows an optional leading +, digit groups separated by -, . or space, and an
            // optional parenthesized group, and the input must end in a digit. "+1 (555) 123-4567"
            // matches, but a lone "7" fails because at least one character must precede the final
            // digit. A null input makes Regex.Match throw.
            var regex = new Regex(@"^\+?(\d[\d-. ]+)?(\([\d-. ]+\))?[\d-. ]+\d$");
            return regex.Match(phoneNr).Success;
        }
        public static bool ValidatesEmailOf(string email)
        {
            return Util.IsEmail(email);
        }
        public static Label CreateLabel(string text, string name)
        {
            var label = new Label();
            label.AutoSize = true;
            // Fill docking lets the label take its whole container cell, and the text aligns
            // top-right.
            label.Dock = DockStyle.Fill;
            label.Name = name;
            label.Text = text;
            label.BackColor = Color.Transparent;
            label.Padding = new Padding(5);
            label.TextAlign = ContentAlignment.TopRight;
            return label;
        }
        public static TextBox CreateTextbox(string name, bool bUseSystemPasswordChar = false)
        {
            var tb = new TextBox();
            tb.AutoSize = true;
            tb.Dock = DockStyle.Fill;
            tb.Name = name;
            // When true, the box masks its input with the system password character.
            tb.UseSystemPasswordChar = bUseSystemPasswordChar;
            return tb;
        }
    }
}
