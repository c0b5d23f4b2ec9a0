/*
 * Encrypts and decrypts strings with Triple DES in ECB mode, deriving the key as the MD5 hash of
 * the UTF-8 key text. Encrypt returns Base64 of the UTF-8 plaintext and Decrypt reverses it, so
 * both sides must use the same key string; null or empty input returns null.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace WelveRio.Helpers
{
    public class SecureData
    {
        public static string Encrypt(string clearText, string encryptionKey)
        {
            try
            {
                if (string.IsNullOrEmpty(clearText)) return null;
                TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();
                MD5CryptoServiceProvider hashMD5 = new MD5CryptoServiceProvider();
                // MD5 yields 16 bytes, which TripleDES accepts as a two-part key.
                byte[] pwdhash = hashMD5.ComputeHash(Encoding.UTF8.GetBytes(encryptionKey));
                DES.Key = pwdhash;
                DES.Mode = CipherMode.ECB;
                byte[] buff = Encoding.UTF8.GetBytes(clearText);
                string encrypted = Convert.ToBase64String(DES.CreateEncryptor().TransformFinalBlock(buff, 0, buff.Length));
                return encrypted;
            }
            catch
            {
                throw;
            }
        }
        public static string Decrypt(string cipherText, string encryptionKey)
        {
            try
            {
                if (string.IsNullOrEmpty(cipherText)) return null;
                TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();
                MD5CryptoServiceProvider hashMD5 = new MD5CryptoServiceProvider();
                byte[] pwdhash = hashMD5.ComputeHash(Encoding.UTF8.GetBytes(encryptionKey));
                DES.Key = pwdhash;
                DES.Mode = CipherMode.ECB; 
                // Malformed Base64 throws FormatException and a wrong key usually fails on padding
                // with CryptographicException; both propagate unchanged.
                byte[] buff = Convert.FromBase64String(cipherText);
                string decrypted = Encoding.UTF8.GetString(DES.CreateDecryptor().TransformFinalBlock(buff, 0, buff.Length));
                return decrypted;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
