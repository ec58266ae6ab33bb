/*
 * Reflection-based table access. The TableAttribute on the marker class TTable gives the database
 * alias, the table and the key columns. Each public TModel property is a column of the same name.
 * Both are read once per closed generic type into static fields. Reads run a select through
 * DbHelper.Query and map the first result table with ToList and ToType. Writes build literal SQL
 * with SqlValue, which turns the null-date sentinel into NULL, just as ToList turns NULL into the
 * sentinel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DBCore;
using OtherHelper;

namespace CoreDLL
{
    /// <summary>
    /// 数据表定义：所在库（_US/_EDU/_HT/_AU）、表名、主键（按 GetModel 的参数顺序）
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public string Db { get; }
        public string Name { get; }
        /// <summary>
        /// Order matters: KeyWhere pairs the i-th value with the i-th name, so bDmsjzdxm, declared
        /// as (zdxmid, yhid), is read with GetModel(zdxmid, yhid).
        /// </summary>
        public string[] Keys { get; }

        public TableAttribute(string db, string name, params string[] keys)
        {
            Db = db;
            Name = name;
            Keys = keys;
        }
    }

    /// <summary>
    /// 数据表的通用读写：模型的公共属性即表的列
    /// </summary>
    public class DbTable<TModel, TTable> where TModel : new()
    {
        static readonly TableAttribute Table = typeof(TTable).GetCustomAttribute<TableAttribute>();
        /// <summary>
        /// Any public property added to a model also becomes a column in inserts and updates.
        /// </summary>
        static readonly PropertyInfo[] Columns = typeof(TModel).GetProperties();

        /// <summary>库名.dbo.表名</summary>
        public static string TableName
        {
            get { return ConfigSetting.Db(Table.Db) + ".dbo." + Table.Name; }
        }

        /// <summary>按主键读取，未找到返回null</summary>
        public static TModel GetModel(params string[] keys)
        {
            // Key values go into the SQL as quoted literals, and a wrong count throws
            // ArgumentException before any query runs.
            List<TModel> list = ToList(DbHelper.Query("select * from " + TableName + " where " + KeyWhere(keys)).Tables[0]);
            return list.Count > 0 ? list[0] : default(TModel);
        }

        /// <summary>按用户组和附加条件读取列表（条件中的参数为 @p0、@p1…）</summary>
        public static List<TModel> GetModelFilter(string yhid, string where, params object[] args)
        {
            // where is appended as written, so it must be empty or start with and, e.g. "and
            // zt=@p0" with args {1}.
            return ToList(DbHelper.Query("select * from " + TableName + " where yhid=" + SqlValue(yhid) + " " + where, args).Tables[0]);
        }

        public static bool Add(TModel model)
        {
            return DbHelper.ExecuteSql(AddSql(model)) > 0;
        }

        public static bool Update(TModel model)
        {
            return DbHelper.ExecuteSql(UpdateSql(model)) > 0;
        }

        public static string AddSql(TModel model)
        {
            return "insert into " + TableName + " (" + string.Join(",", Columns.Select(c => "[" + c.Name + "]")) + ") values (" + string.Join(",", Columns.Select(c => SqlValue(c.GetValue(model)))) + ")";
        }

        public static string UpdateSql(TModel model)
        {
            // Keys appear only in the where clause, so an edited key property points the update at
            // another row or at none.
            IEnumerable<PropertyInfo> sets = Columns.Where(c => !Table.Keys.Contains(c.Name));
            string[] keys = Table.Keys.Select(k => Convert.ToString(typeof(TModel).GetProperty(k).GetValue(model), CultureInfo.InvariantCulture)).ToArray();
            return "update " + TableName + " set " + string.Join(",", sets.Select(c => "[" + c.Name + "]=" + SqlValue(c.GetValue(model)))) + " where " + KeyWhere(keys);
        }

        static string KeyWhere(string[] keys)
        {
            if (keys.Length != Table.Keys.Length)
            {
                throw new ArgumentException(Table.Name + "的主键为" + string.Join(",", Table.Keys));
            }
            // E.g. keys ("u1", "b2") for bz_dwbm give [yhid]='u1' and [bmid]='b2'.
            return string.Join(" and ", Table.Keys.Select((k, i) => "[" + k + "]=" + SqlValue(keys[i])));
        }

        /// <summary>SQL常量的书写</summary>
        public static string SqlValue(object value)
        {
            // DateTime is IFormattable, so both DateTime cases must stay above the IFormattable
            // case or dates would go out unquoted.
            switch (value)
            {
                case null: return "NULL";
                case bool b: return b ? "1" : "0";
                case DateTime d when d == DefaultValue.DefaultValueForNullDate: return "NULL";
                case DateTime d: return "'" + d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
                // Quotes are doubled, so it's becomes 'it''s'.
                case string s: return "'" + s.Replace("'", "''") + "'";
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return "'" + value.ToString().Replace("'", "''") + "'";
            }
        }

        /// <summary>数据行转为模型</summary>
        public static List<TModel> ToList(DataTable dt)
        {
            List<TModel> list = new List<TModel>();
            foreach (DataRow dr in dt.Rows)
            {
                TModel model = new TModel();
                foreach (PropertyInfo c in Columns)
                {
                    if (dt.Columns.Contains(c.Name) && dr[c.Name] != DBNull.Value)
                    {
                        c.SetValue(model, ToType(dr[c.Name], Nullable.GetUnderlyingType(c.PropertyType) ?? c.PropertyType));
                    }
                    else if (c.PropertyType == typeof(DateTime))
                    {
                        // Only a non-nullable DateTime gets the sentinel; other properties keep
                        // their defaults, and a DateTime? stays null.
                        c.SetValue(model, DefaultValue.DefaultValueForNullDate);
                    }
                }
                list.Add(model);
            }
            return list;
        }

        static object ToType(object value, Type type)
        {
            if (type == typeof(bool) && value is string s)
            {
                // Only "1" or "true" in any case gives true.
                return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            if (type == typeof(DateTime) && value is string d)
            {
                return DateTime.Parse(d, CultureInfo.InvariantCulture);
            }
            // Convert.ChangeType also narrows numbers; an int value put into the byte
            // dm_sjzd_xm.xh throws OverflowException above 255.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
