// String, hash and time helpers of the framework.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace g
{
    public static class xapi
    {
        static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// A length equal to or past the text's length returns the whole text, and null gives "". A
        /// negative length makes Substring throw.
        /// </summary>
        public static string left(string text, int length)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            return text.Length <= length ? text : text.Substring(0, length);
        }

        /// <summary>
        /// right("abcdef", 2) gives "ef". As in left, a length at or past the end returns the whole
        /// text, and a negative length throws.
        /// </summary>
        public static string right(string text, int length)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            return text.Length <= length ? text : text.Substring(text.Length - length);
        }

        /// <summary>
        /// Empty entries are kept, so "a,,b" split on "," gives three items. Null text gives one
        /// empty string.
        /// </summary>
        public static string[] split(string text, string[] separators)
        {
            return (text ?? string.Empty).Split(separators, StringSplitOptions.None);
        }

        public static string replace(string text, string oldValue, string newValue)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(oldValue)) return text ?? string.Empty;
            // This is a case-insensitive literal replace. The old value is escaped so that regex
            // characters in it match as themselves, and each $ in the new value is doubled so it
            // is not read as a group reference. For example, replace("A.a", "a", "x") gives "x.x".
            return Regex.Replace(text, Regex.Escape(oldValue), (newValue ?? string.Empty).Replace("$", "$$"), RegexOptions.IgnoreCase);
        }

        public static string md5(string text)
        {
            // The result is the lowercase hex MD5 of the UTF-8 bytes, 32 characters long. Null
            // hashes the same as empty text.
            using (MD5 lo_md5 = MD5.Create()) return Hex(lo_md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
        }

        public static string md5_file(string fileName)
        {
            using (MD5 lo_md5 = MD5.Create())
            using (FileStream lf_file = File.OpenRead(fileName))
                return Hex(lo_md5.ComputeHash(lf_file));
        }

        /// <summary>
        /// With a non-empty key, the result is HMAC-SHA1 keyed by the key's bytes in the same
        /// encoding. Otherwise it is plain SHA-1. Both give 40 lowercase hex characters.
        /// </summary>
        public static string sha1(string text, Encoding encoding = null, string key = null)
        {
            Encoding le_enc = encoding ?? Encoding.UTF8;
            byte[] lb_data = le_enc.GetBytes(text ?? string.Empty);
            if (!string.IsNullOrEmpty(key))
                using (HMACSHA1 lo_hmac = new HMACSHA1(le_enc.GetBytes(key))) return Hex(lo_hmac.ComputeHash(lb_data));
            using (SHA1 lo_sha = SHA1.Create()) return Hex(lo_sha.ComputeHash(lb_data));
        }

        public static string base64_encode(string text, Encoding encoding = null)
        {
            return Convert.ToBase64String((encoding ?? Encoding.UTF8).GetBytes(text ?? string.Empty));
        }

        /// <summary>
        /// The result is the first 16 of the 32 hex digits of a new GUID.
        /// </summary>
        public static string nonce()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 16);
        }

        public static long timestamp()
        {
            // The value is whole seconds since the Unix epoch; the cast drops any fraction.
            return (long)(DateTime.UtcNow - UnixEpoch).TotalSeconds;
        }

        public static int unixtime(DateTime time)
        {
            // ToUniversalTime treats a DateTime of Unspecified kind as local time, so such a value
            // is shifted by the machine's UTC offset before counting.
            return (int)(time.ToUniversalTime() - UnixEpoch).TotalSeconds;
        }

        static string Hex(byte[] bytes)
        {
            StringBuilder lsb_hex = new StringBuilder(bytes.Length * 2);
            // The x2 format gives two lowercase digits for each byte, so 0x0A becomes "0a".
            foreach (byte b in bytes) lsb_hex.Append(b.ToString("x2"));
            return lsb_hex.ToString();
        }
    }
}
