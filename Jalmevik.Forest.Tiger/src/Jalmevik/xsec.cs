// The framework's reversible cipher: AES-256-CBC, key = SHA-256 of the key text, base64 of IV + cipher text.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Jalmevik
{
    public static class xsec
    {
        public static string v3decrypt(string text, string key)
        {
            try
            {
                byte[] lb_data = Convert.FromBase64String(text ?? string.Empty);
                if (lb_data.Length < 32) return string.Empty;
                using (Aes lo_aes = Create(key))
                {
                    byte[] lb_iv = new byte[16];
                    Array.Copy(lb_data, lb_iv, 16);
                    lo_aes.IV = lb_iv;
                    using (ICryptoTransform lo_dec = lo_aes.CreateDecryptor())
                        return Encoding.UTF8.GetString(lo_dec.TransformFinalBlock(lb_data, 16, lb_data.Length - 16));
                }
            }
            catch (FormatException) { return string.Empty; }
            catch (CryptographicException) { return string.Empty; }
        }

        public static string v3encrypt(string text, string key)
        {
            using (Aes lo_aes = Create(key))
            {
                lo_aes.GenerateIV();
                byte[] lb_plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
                using (MemoryStream lm_out = new MemoryStream())
                using (ICryptoTransform lo_enc = lo_aes.CreateEncryptor())
                {
                    lm_out.Write(lo_aes.IV, 0, 16);
                    byte[] lb_cipher = lo_enc.TransformFinalBlock(lb_plain, 0, lb_plain.Length);
                    lm_out.Write(lb_cipher, 0, lb_cipher.Length);
                    return Convert.ToBase64String(lm_out.ToArray());
                }
            }
        }

        static Aes Create(string key)
        {
            Aes lo_aes = Aes.Create();
            lo_aes.Mode = CipherMode.CBC;
            lo_aes.Padding = PaddingMode.PKCS7;
            using (SHA256 lo_sha = SHA256.Create()) lo_aes.Key = lo_sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty));
            return lo_aes;
        }
    }
}
