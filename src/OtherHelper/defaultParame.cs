/*
 * Bundles request data (the body text, the caller's identity and the HttpRequest) with the reply
 * fields code, msg and result, which HttpBackObj serialises to JSON through Tools.HttpBackObj.
 */
using System;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace OtherHelper
{
    /// <summary>
    /// 登录人身份：用户组、用户、单位
    /// </summary>
    public class authorInfo
    {
        public string yhid;
        public string userid;
        public string dwid;
    }

    /// <summary>
    /// 请求参数与返回信息
    /// </summary>
    public class defaultParame
    {
        /// <summary>
        /// Starts as the error code, so a reply stays "500" unless code is set to StatusCode._ok.
        /// </summary>
        public string code = StatusCode._error;
        public string msg = "";
        public JToken result;
        public string bodyinfo;
        public authorInfo author = new authorInfo();
        public HttpRequest _hr;

        public string HttpBackObj()
        {
            return Tools.HttpBackObj(this);
        }
    }

    public static class StatusCode
    {
        public const string _ok = "200";
        public const string _error = "500";
    }

    public static class DefaultValue
    {
        /// <summary>未填写的日期</summary>
        public static readonly DateTime DefaultValueForNullDate = new DateTime(1900, 1, 1);
        /// <summary>未填写的整数</summary>
        public const int DefaultValueForInt = int.MinValue;
    }
}
