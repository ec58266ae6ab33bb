/*
 * Sends HTTP requests through HttpWebRequest, with headers fixed per instance. HttpSend returns
 * the raw response even for error statuses. GetResponseString then reads that response as UTF-8
 * and disposes it, so a caller that skips it must dispose the response itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace HttpHelper
{
    /// <summary>
    /// HTTP请求（HttpWebRequest，经系统代理设置）
    /// </summary>
    public class CoreHepler
    {
        readonly string _contentType;
        readonly string _accept;
        readonly string _userAgent;
        /// <summary>
        /// The container is shared across calls, so cookies set by a response are sent again on
        /// later requests from this instance; null means no cookie handling.
        /// </summary>
        readonly CookieContainer _cookies;

        /// <summary>空值使用默认：application/json;charset=utf-8、application/json、dmglAPI</summary>
        public CoreHepler(string contentType, string accept, string userAgent, CookieContainer cookies)
        {
            _contentType = string.IsNullOrEmpty(contentType) ? "application/json;charset=utf-8" : contentType;
            _accept = string.IsNullOrEmpty(accept) ? "application/json" : accept;
            _userAgent = string.IsNullOrEmpty(userAgent) ? "dmglAPI" : userAgent;
            _cookies = cookies;
        }

        /// <summary>发送请求，body以UTF-8写入；服务端返回错误状态时仍返回其响应</summary>
        public HttpWebResponse HttpSend(string url, string method, Dictionary<string, string> headers, string body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // A null or empty method defaults to POST; any other method is upper-cased so that the
            // GET check below also matches "get".
            request.Method = string.IsNullOrEmpty(method) ? "POST" : method.ToUpperInvariant();
            request.ContentType = _contentType;
            request.Accept = _accept;
            request.UserAgent = _userAgent;
            if (_cookies != null)
            {
                request.CookieContainer = _cookies;
            }
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> h in headers)
                {
                    request.Headers[h.Key] = h.Value;
                }
            }
            // A body given with GET is dropped silently; ContentLength is the UTF-8 byte count, so
            // non-ASCII text is sized correctly.
            if (!string.IsNullOrEmpty(body) && request.Method != "GET")
            {
                byte[] data = Encoding.UTF8.GetBytes(body);
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                return (HttpWebResponse)ex.Response;
            }
        }

        /// <summary>响应正文（UTF-8）</summary>
        public static string GetResponseString(HttpWebResponse response)
        {
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
