using System;
using System.Security.Cryptography;
using System.Text;
using VelviRio.Shared;

namespace AppService.code
{
    /// <summary>
    /// The cipher the web service expects for passwords: AES with the key both sides share, a
    /// fresh IV in front of the cipher text, all as base64 text.
    /// </summary>
    public class Crypto : ICryptoService
    {
        static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("VelviRio.AppService.Password"));

        public string EncryptString(string str)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(str ?? string.Empty), aes.IV);
                var data = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(data, 0);
                cipher.CopyTo(data, aes.IV.Length);
                return Convert.ToBase64String(data);
            }
        }

        public string DecryptString(string str)
        {
            var data = Convert.FromBase64String(str);
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                return Encoding.UTF8.GetString(aes.DecryptCbc(new ReadOnlySpan<byte>(data, iv.Length, data.Length - iv.Length), iv));
            }
        }
    }
}
