// Stand-in for SQL Server (a test double replacing the real server): the command. It translates its T-SQL
// with TSqlTranslator and hands the result, with its @parameters, to SQLite. Not production code.
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    sealed class StandInCommand : DbCommand
    {
        StandInConnection _conn;
        readonly SqliteCommand _params = new SqliteCommand();

        public override string CommandText { get; set; }
        /// <summary>
        /// The timeout is only stored: the SQLite command that runs never gets it, whereas
        /// SqlCommand stops a command that runs past its timeout.
        /// </summary>
        public override int CommandTimeout { get; set; } = 30;
        /// <summary>
        /// This is never read, so StoredProcedure still runs the text as SQL, whereas SqlCommand
        /// calls the named procedure.
        /// </summary>
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbTransaction DbTransaction { get; set; }

        protected override DbConnection DbConnection
        {
            get { return _conn; }
            set { _conn = (StandInConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return _params.Parameters; }
        }

        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqliteParameter();
        }

        /// <summary>the SQLite command for the translated text, with this command's parameters</summary>
        SqliteCommand Inner(string sql)
        {
            SqliteCommand cmd = _conn.Command(sql);
            foreach (SqliteParameter p in _params.Parameters)
            {
                cmd.Parameters.AddWithValue(p.ParameterName, p.Value);
            }
            return cmd;
        }

        public override int ExecuteNonQuery()
        {
            string sql = new TSqlTranslator(_conn).Translate(CommandText ?? "");
            if (sql.Length == 0)
            {
                return -1;
            }
            using (SqliteCommand cmd = Inner(sql))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public override object ExecuteScalar()
        {
            using (DbDataReader r = ExecuteReader())
            {
                return r.Read() ? r.GetValue(0) : null;
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            TSqlTranslator t = new TSqlTranslator(_conn);
            string sql = t.Translate(CommandText ?? "");
            if (sql.Length == 0)
            {
                return new StandInDataReader(null, null, null);
            }
            SqliteCommand cmd = Inner(sql);
            try
            {
                return new StandInDataReader(cmd, cmd.ExecuteReader(), t.BitColumns);
            }
            catch
            {
                cmd.Dispose();
                throw;
            }
        }
    }
}
