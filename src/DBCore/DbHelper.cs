/*
 * Each call opens its own connection from the provider name and connection string in
 * ConfigSetting, builds a command with positional parameters @p0, @p1… and disposes everything
 * when done. Query gathers every result set and feeds QueryArr and PagerSearch. GetSingle and
 * ExecuteSql are single-command shortcuts, and ExecuteSqlTran runs a list of statements under one
 * transaction. Program loads ConfigSetting and registers the provider before the first call.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DBCore
{
    /// <summary>
    /// 数据库访问（ADO.NET，提供程序与连接串来自配置）
    /// </summary>
    public static class DbHelper
    {
        static DbConnection Open()
        {
            // GetFactory finds only registered provider names, so a call made before registration
            // throws.
            DbConnection conn = DbProviderFactories.GetFactory(ConfigSetting.Provider).CreateConnection();
            conn.ConnectionString = ConfigSetting.ConnectionString;
            conn.Open();
            return conn;
        }

        /// <summary>参数依次为 @p0、@p1…</summary>
        static DbCommand Command(DbConnection conn, string sql, object[] args)
        {
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
            {
                DbParameter p = cmd.CreateParameter();
                p.ParameterName = "@p" + i;
                // Null args become DBNull so that they bind as SQL NULL.
                p.Value = args[i] ?? DBNull.Value;
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        /// <summary>查询，返回全部结果集</summary>
        public static DataSet Query(string sql, params object[] args)
        {
            using (DbConnection conn = Open())
            using (DbCommand cmd = Command(conn, sql, args))
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                DataSet ds = new DataSet();
                // DataTable.Load moves the reader on to the next result set and closes it after
                // the last one, which ends this loop.
                while (!reader.IsClosed)
                {
                    DataTable dt = new DataTable();
                    dt.Load(reader);
                    ds.Tables.Add(dt);
                }
                return ds;
            }
        }

        /// <summary>查询，首个结果集转为JSON数组</summary>
        public static JArray QueryArr(string sql, params object[] args)
        {
            DataSet ds = Query(sql, args);
            return ds.Tables.Count == 0 ? new JArray() : JArray.FromObject(ds.Tables[0]);
        }

        /// <summary>首行首列，无数据或为NULL时返回null</summary>
        public static object GetSingle(string sql, params object[] args)
        {
            using (DbConnection conn = Open())
            using (DbCommand cmd = Command(conn, sql, args))
            {
                object obj = cmd.ExecuteScalar();
                // No row and a NULL value both give null; Program relies on this when checking
                // DB_ID.
                return obj == null || obj == DBNull.Value ? null : obj;
            }
        }

        /// <summary>执行SQL，返回影响行数</summary>
        public static int ExecuteSql(string sql, params object[] args)
        {
            using (DbConnection conn = Open())
            using (DbCommand cmd = Command(conn, sql, args))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>多条SQL在一个事务中执行；带参数的一条为 object[] { sql, @p0的值, … }</summary>
        public static int ExecuteSqlTran(IEnumerable sqlList)
        {
            using (DbConnection conn = Open())
            using (DbTransaction tran = conn.BeginTransaction())
            {
                int rows = 0;
                foreach (object sql in sqlList)
                {
                    // A plain string is one statement without parameters; an array such as {
                    // "update t set a=@p0", 5 } carries its own arguments.
                    object[] item = sql as object[] ?? new object[] { sql };
                    using (DbCommand cmd = Command(conn, item[0].ToString(), item.Skip(1).ToArray()))
                    {
                        cmd.Transaction = tran;
                        rows += cmd.ExecuteNonQuery();
                    }
                }
                // An exception skips Commit, and disposing the uncommitted transaction rolls back
                // every statement in the list.
                tran.Commit();
                return rows;
            }
        }

        /// <summary>
        /// 分页查询：字段、表与条件按分页存储过程的字符串参数书写（单引号成对），返回当前页数据(list)与总数(total)
        /// </summary>
        public static JObject PagerSearch(int current, int pageSize, string key, string fields, string from, string where, string order)
        {
            // Doubled quotes are halved, so zt=''1'' becomes zt='1'.
            fields = fields.Replace("''", "'");
            from = from.Replace("''", "'");
            where = where.Replace("''", "'");
            // The where text follows where 1=1, so it must be empty or start with and.
            int total = Convert.ToInt32(GetSingle("select count(1) from " + from + " where 1=1 " + where));
            // Pages count from 1, and lower values act as 1; e.g. current 3 with pageSize 20 gives
            // rows 41 to 60.
            int start = (Math.Max(current, 1) - 1) * pageSize;
            // order must be a whole order by clause, because it goes inside over(...).
            DataTable dt = Query("select * from (select row_number() over(" + order + ") as pager_rownum," + fields + " from " + from + " where 1=1 " + where + ") pager where pager_rownum between " + (start + 1) + " and " + (start + pageSize) + " order by pager_rownum").Tables[0];
            dt.Columns.Remove("pager_rownum");
            return new JObject
            {
                { "list", JArray.FromObject(dt) },
                { "total", total }
            };
        }
    }
}
