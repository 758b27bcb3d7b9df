/*
 * Static helpers: per-user DPAPI encryption of strings stored as base64, which the configuration
 * classes use for their secrets, plus email checking. It also provides XML serialization and
 * deserialization that log and return an empty or default result instead of throwing, and it
 * centres a form over a given rectangle.
 */
using NLog;
using System;
using System.Drawing;
using System.IO;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Custom.Utils
{
    public static class Util
    {
        /// <summary>
        /// Encrypts a value for the current user and returns it as base64 text.
        /// </summary>
        public static string EncryptData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return string.Empty;
            }
            // CurrentUser scope ties the ciphertext to the Windows user; no additional entropy is
            // used, so DecryptData must also pass null.
            var bytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(data), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(bytes);
        }
        /// <summary>
        /// Decrypts a value made by EncryptData; empty when there is nothing or it can't be read.
        /// </summary>
        public static string DecryptData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return string.Empty;
            }
            try
            {
                // Base64 is decoded first, so non-base64 text raises FormatException, and text
                // that is damaged or was encrypted by another user raises CryptographicException.
                // Both map to an empty string, while other exceptions propagate.
                var bytes = ProtectedData.Unprotect(Convert.FromBase64String(data), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(bytes);
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return string.Empty;
            }
        }
        public static bool IsEmail(string email)
        {
            try
            {
                return new MailAddress(email).Address == email;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static string Serialize(object data, Logger logger)
        {
            try
            {
                using (var writer = new StringWriter())
                {
                    // Uses the runtime type so derived objects serialize with their own members; a
                    // null data throws inside the try and yields an empty string.
                    new XmlSerializer(data.GetType()).Serialize(writer, data);
                    return writer.ToString();
                }
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.Error(ex);
                }
                return string.Empty;
            }
        }
        public static T Deserialize<T>(string data, Logger logger)
        {
            try
            {
                using (var reader = new StringReader(data))
                {
                    // Invalid XML, a root that does not fit T, or null data is logged and returns
                    // default(T), which is null for reference types.
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.Error(ex);
                }
                return default(T);
            }
        }
        /// <summary>
        /// Places the form in the middle of the given window rectangle.
        /// </summary>
        public static void SetLocation(Form frm, int left, int top, int width, int height)
        {
            frm.StartPosition = FormStartPosition.Manual;
            // For example, left 100, width 800 and form width 400 give x = 100 + 200 = 300. If the
            // form is wider than the rectangle, Math.Max keeps it at the left or top edge instead
            // of shifting it outward.
            frm.Location = new Point(left + Math.Max(0, (width - frm.Width) / 2), top + Math.Max(0, (height - frm.Height) / 2));
        }
    }
}
