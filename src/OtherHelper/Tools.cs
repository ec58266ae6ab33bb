/*
 * Stateless helpers for request handling. They build the {code,msg,result} reply from a
 * defaultParame, make 32-character ids, convert to Unix time, take pinyin initials, check credit
 * codes and read request bodies. They also shorten region codes (GetDqid_xq builds on ShorDqid),
 * list files and format percentages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OtherHelper
{
    /// <summary>
    /// 通用工具
    /// </summary>
    public static class Tools
    {
        /// <summary>返回信息转为JSON：{code,msg,result}</summary>
        public static string HttpBackObj(defaultParame p)
        {
            JObject jo = new JObject
            {
                { "code", p.code },
                { "msg", p.msg },
                { "result", p.result }
            };
            return jo.ToString(Formatting.None);
        }

        /// <summary>新的表主键（32位）</summary>
        public static string GetTableid()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>新的表主键（32位），key仅作调用区分</summary>
        public static string GetTableid(string key)
        {
            return GetTableid();
        }

        /// <summary>时间转为Unix毫秒数</summary>
        public static long ConvertDateTimeLong(DateTime time)
        {
            // DateTimeOffset applies the local offset to Local or Unspecified times and zero to
            // Utc times, so an unspecified time is read as local time.
            return new DateTimeOffset(time).ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Sorted lower bounds, one per letter from A to Z, plus a closing bound; the lookup below
        /// tests each pair at i and i+1.
        /// </summary>
        static readonly int[] SpellArea = { 45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 48119, 49062, 49324, 49896, 50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52698, 52698, 52980, 53689, 54481, 55290 };

        /// <summary>拼音首字母（大写）</summary>
        public static string GetChineseSpell(string text)
        {
            return GetChineseSpell(text, false);
        }

        /// <summary>拼音首字母：GB2312一级汉字取首字母，字母数字原样保留，其余字符略去；lower为true时返回小写</summary>
        public static string GetChineseSpell(string text, bool lower)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            // The code-pages provider must be registered on .NET Core before GB2312 can be
            // obtained.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Encoding gb = Encoding.GetEncoding("GB2312");
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c < 128)
                {
                    if (char.IsLetterOrDigit(c))
                    {
                        sb.Append(c);
                    }
                    continue;
                }
                byte[] b = gb.GetBytes(c.ToString());
                // A character GB2312 cannot map is replaced by a single fallback byte, so this
                // length test drops it.
                if (b.Length != 2)
                {
                    continue;
                }
                // The two bytes are read big-endian. A value that falls in no range adds nothing,
                // and where two neighbouring bounds are equal, that letter is never produced.
                int code = (b[0] << 8) + b[1];
                for (int i = 0; i < 26; i++)
                {
                    if (code >= SpellArea[i] && code < SpellArea[i + 1])
                    {
                        sb.Append((char)('A' + i));
                        break;
                    }
                }
            }
            return lower ? sb.ToString().ToLowerInvariant() : sb.ToString().ToUpperInvariant();
        }

        /// <summary>统一社会信用代码校验（GB 32100-2015）</summary>
        public static bool ValidateUnifiedSocialCreditIdentifier(string code)
        {
            const string chars = "0123456789ABCDEFGHJKLMNPQRTUWXY";
            int[] weights = { 1, 3, 9, 27, 19, 26, 16, 17, 20, 29, 25, 13, 8, 24, 10, 30, 28 };
            if (code == null || code.Length != 18)
            {
                return false;
            }
            int sum = 0;
            for (int i = 0; i < 17; i++)
            {
                // IndexOf is case-sensitive, so lower-case letters fail, and so do I, O, S, V and
                // Z, which are absent from chars.
                int v = chars.IndexOf(code[i]);
                if (v < 0)
                {
                    return false;
                }
                sum += v * weights[i];
            }
            // Example: a sum % 31 of 5 gives check 26, so the last character must be chars[26],
            // which is 'T'; a remainder of 0 gives 31, which wraps to '0'.
            int check = 31 - sum % 31;
            return code[17] == chars[check == 31 ? 0 : check];
        }

        /// <summary>请求体文本，无内容时为"{}"</summary>
        public static string BodyInfoLoad(HttpRequest hr)
        {
            if (hr == null || hr.Body == null)
            {
                return "{}";
            }
            // Rewinding lets the body be read again after earlier code consumed it; a non-seekable
            // stream that was already read yields "{}". leaveOpen true keeps the request stream
            // usable afterwards.
            if (hr.Body.CanSeek)
            {
                hr.Body.Position = 0;
            }
            using (StreamReader reader = new StreamReader(hr.Body, Encoding.UTF8, true, 1024, true))
            {
                string body = reader.ReadToEnd();
                return string.IsNullOrWhiteSpace(body) ? "{}" : body;
            }
        }

        /// <summary>
        /// 行政区划代码去掉末尾为0的级别段（省2、市2、县2、乡3、村3位），得到下级代码的前缀；"000000"为全国，返回空
        /// </summary>
        public static string ShorDqid(string dqid)
        {
            if (string.IsNullOrEmpty(dqid))
            {
                // Null and empty input come back unchanged, so a null reaches GetDqid_xq as null.
                return dqid;
            }
            dqid = dqid.Trim();
            // The segments end at 2, 4, 6, 9 and 12, then at the full length, and len becomes the
            // end of the last segment with a non-zero digit. Example: "110101000000" keeps "11",
            // "01" and "01", skips the two "000" segments and returns "110101"; "1100" returns
            // "11".
            int[] ends = { 2, 4, 6, 9, 12, dqid.Length };
            int start = 0;
            int len = 0;
            foreach (int e in ends)
            {
                int end = Math.Min(e, dqid.Length);
                if (end <= start)
                {
                    break;
                }
                if (dqid.Substring(start, end - start).Trim('0').Length > 0)
                {
                    len = end;
                }
                start = end;
            }
            return dqid.Substring(0, len);
        }

        /// <summary>操作员辖区的行政区划前缀：超级管理员（级别0）不限，返回空</summary>
        public static string GetDqid_xq(int czyjb, string dqid)
        {
            // Any nonzero level, including a negative one, gets the prefix; a null dqid becomes
            // empty, which gives the same result as level 0.
            return czyjb == 0 ? string.Empty : (ShorDqid(dqid) ?? string.Empty);
        }

        /// <summary>目录及子目录下的全部文件</summary>
        public static List<FileInfo> GetFilesByDir(string path)
        {
            return new DirectoryInfo(path).GetFiles("*", SearchOption.AllDirectories).ToList();
        }

        /// <summary>百分比文本，如"33.33%"</summary>
        public static string GetPercent(string num, string total)
        {
            // A null string converts to 0, so a null total returns "0%"; text that is not an
            // invariant-culture number throws. Example: "1" of "3" gives "33.33%".
            decimal n = Convert.ToDecimal(num, CultureInfo.InvariantCulture);
            decimal t = Convert.ToDecimal(total, CultureInfo.InvariantCulture);
            if (t == 0)
            {
                return "0%";
            }
            return (n * 100 / t).ToString("0.##", CultureInfo.InvariantCulture) + "%";
        }
    }
}
