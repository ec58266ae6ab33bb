/*
 * Turns licence JSON into a token pair. Because the digest covers the upper-case hex ciphertext, a
 * checker must hash xkxy exactly as it was returned. Identical input always yields identical
 * output.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SMHelper
{
    /// <summary>
    /// 许可协议
    /// </summary>
    public static class licenseAgreement
    {
        /// <summary>许可信息加密为 xkxy（SM4，密钥_t4），stoken 为 xkxy 的SM3摘要</summary>
        public static JObject permitCreate(JObject info)
        {
            string xkxy = SMCore.Encrypt(SMCore._t4, info.ToString(Formatting.None));
            return new JObject
            {
                { "xkxy", xkxy },
                { "stoken", SMCore.Sm3(xkxy) }
            };
        }
    }
}
