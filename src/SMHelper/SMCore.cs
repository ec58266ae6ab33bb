/*
 * SM4 encryption and SM3 hashing of UTF-8 text through BouncyCastle, with keys read from
 * configuration on every access. Encrypt and Decrypt share one private routine that differs only
 * in direction, and both convert to and from hex.
 */
using System;
using System.Text;
using DBCore;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace SMHelper
{
    /// <summary>
    /// 国密算法：SM4（ECB，PKCS7填充，密文为大写十六进制）与SM3
    /// </summary>
    public static class SMCore
    {
        /// <summary>密码加密密钥（32位十六进制）</summary>
        public static string _t2
        {
            // Reads ConfigSetting.Settings on each access, so Load must have run first or this
            // throws a NullReferenceException.
            get { return ConfigSetting.Settings["SM:t2"]; }
        }

        /// <summary>许可加密密钥（32位十六进制）</summary>
        public static string _t4
        {
            get { return ConfigSetting.Settings["SM:t4"]; }
        }

        static byte[] Sm4(string key, byte[] data, bool encrypt)
        {
            // No block mode is set, so the same key and the same plain text always give the same
            // hex, which makes permitCreate output repeatable.
            PaddedBufferedBlockCipher cipher = new PaddedBufferedBlockCipher(new SM4Engine(), new Pkcs7Padding());
            // The hex key must decode to 16 bytes, which means 32 hex characters.
            cipher.Init(encrypt, new KeyParameter(Convert.FromHexString(key)));
            return cipher.DoFinal(data);
        }

        public static string Encrypt(string key, string plain)
        {
            return Convert.ToHexString(Sm4(key, Encoding.UTF8.GetBytes(plain ?? string.Empty), true));
        }

        public static string Decrypt(string key, string cipher)
        {
            return Encoding.UTF8.GetString(Sm4(key, Convert.FromHexString(cipher), false));
        }

        /// <summary>SM3摘要（大写十六进制）</summary>
        public static string Sm3(string text)
        {
            SM3Digest digest = new SM3Digest();
            byte[] data = Encoding.UTF8.GetBytes(text);
            digest.BlockUpdate(data, 0, data.Length);
            byte[] hash = new byte[digest.GetDigestSize()];
            digest.DoFinal(hash, 0);
            return Convert.ToHexString(hash);
        }
    }
}
