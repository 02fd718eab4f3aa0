using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace peldavik.windows.dzfp.Common.Text
{
    public static class TextUtil
    {
        /// <summary>
        /// Base64 of the text's bytes in the given encoding (UTF-8 when none is given).
        /// </summary>
        public static string Base64Encode(string text, Encoding encoding = null)
        {
            return Convert.ToBase64String((encoding ?? Encoding.UTF8).GetBytes(text));
        }

        /// <summary>
        /// Encrypts a password for this Windows user (DPAPI), as Base64.
        /// </summary>
        public static string EncryptText(string text)
        {
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Decrypts what EncryptText gave; text it did not give (a password stored in plain by an
        /// older version) is returned as it is.
        /// </summary>
        public static string TryDecrypt(string text)
        {
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception)
            {
                return text;
            }
        }

        /// <summary>
        /// The value of key in [section] of an ini file, or def when the file, section or key is
        /// missing.
        /// </summary>
        public static string getIniString(string section, string key, string def, string file)
        {
            if (!File.Exists(file))
            {
                return def;
            }
            string current = null;
            foreach (var raw in File.ReadAllLines(file, Encoding.Default))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int i = line.IndexOf('=');
                if (i > 0 && string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, i).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(i + 1).Trim();
                }
            }
            return def;
        }
    }
}
