/*
 * Process-wide configuration kept in static fields. Load copies the database names, the provider
 * and the connection string from an IConfiguration. Until Load runs, Provider, ConnectionString
 * and Settings are null, and RedisHelper and SMCore read Settings directly.
 */
using Microsoft.Extensions.Configuration;

namespace DBCore
{
    /// <summary>
    /// 数据库及系统配置项（appsettings.json）
    /// </summary>
    public static class ConfigSetting
    {
        /// <summary>用户/平台库</summary>
        public static string _US = "dmgl_us";
        /// <summary>教育业务库</summary>
        public static string _EDU = "dmgl_edu";
        /// <summary>知识库（后台）</summary>
        public static string _HT = "dmgl_ht";
        /// <summary>注册认证库</summary>
        public static string _AU = "dmgl_au";
        /// <summary>ADO.NET 提供程序名称</summary>
        public static string Provider;
        /// <summary>数据库连接字符串</summary>
        public static string ConnectionString;
        /// <summary>全部配置</summary>
        public static IConfiguration Settings;

        public static void Load(IConfiguration settings)
        {
            Settings = settings;
            // A missing key keeps the built-in default name, while Provider and ConnectionString
            // below become null when their keys are absent.
            _US = settings["Database:US"] ?? _US;
            _EDU = settings["Database:EDU"] ?? _EDU;
            _HT = settings["Database:HT"] ?? _HT;
            _AU = settings["Database:AU"] ?? _AU;
            Provider = settings["Database:Provider"];
            ConnectionString = settings["Database:ConnectionString"];
        }

        /// <summary>
        /// 按名称（_US/_EDU/_HT/_AU）取数据库名
        /// </summary>
        public static string Db(string name)
        {
            // The argument is the field name, not the database name: Db("_EDU") returns the
            // current _EDU value, and null or any unknown name falls back to _US.
            switch (name)
            {
                case "_EDU": return _EDU;
                case "_HT": return _HT;
                case "_AU": return _AU;
                default: return _US;
            }
        }
    }
}
