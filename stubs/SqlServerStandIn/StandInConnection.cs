// Stand-in for SQL Server (a test double replacing the real server): the connection. The SQLite connection
// behind it has "main" = the database chosen by USE (in-memory before any USE) and every other <name>.db of
// the folder attached under its own name. Not production code.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    sealed class StandInConnection : DbConnection
    {
        string _cs = "";
        string _folder = ".";
        string _current;
        readonly HashSet<string> _attached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        internal SqliteConnection Inner;
        internal StandInTransaction Tx;

        public override string ConnectionString
        {
            get { return _cs; }
            set
            {
                _cs = value ?? "";
                DbConnectionStringBuilder b = new DbConnectionStringBuilder { ConnectionString = _cs };
                // Only Data Source is read here, as a folder. Unlike SqlConnection, this stub
                // ignores Initial Catalog, and the connection opens to an in-memory database until
                // USE or ChangeDatabase runs.
                _folder = b.TryGetValue("Data Source", out object f) ? Convert.ToString(f) : ".";
            }
        }

        public override string Database => _current ?? "master";
        public override string DataSource => _folder;
        /// <summary>
        /// This stub returns fixed text, whereas SqlConnection reports the version of the server it
        /// is connected to.
        /// </summary>
        public override string ServerVersion => "16.00 (SQLite stand-in)";
        public override ConnectionState State => Inner == null ? ConnectionState.Closed : ConnectionState.Open;

        public override void Open()
        {
            Directory.CreateDirectory(_folder);
            OpenInner(null);
        }

        public override void Close()
        {
            Tx = null;
            Inner?.Dispose();
            Inner = null;
        }

        public override void ChangeDatabase(string databaseName)
        {
            Use(databaseName);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            Tx = new StandInTransaction(this, Inner.BeginTransaction());
            return Tx;
        }

        protected override DbCommand CreateDbCommand()
        {
            return new StandInCommand { Connection = this };
        }

        internal string DbFile(string db)
        {
            return Path.Combine(_folder, db + ".db");
        }

        /// <summary>SQLite schema name for a database name: main for the current one, attached otherwise</summary>
        internal string Schema(string db)
        {
            if (string.Equals(db, _current, StringComparison.OrdinalIgnoreCase))
            {
                return "main";
            }
            if (!_attached.Contains(db))
            {
                if (!File.Exists(DbFile(db)))
                {
                    throw new InvalidOperationException("Database '" + db + "' does not exist. Make sure that the name is entered correctly.");
                }
                Attach(db);
            }
            return "\"" + db + "\"";
        }

        internal void CreateDatabase(string db)
        {
            if (File.Exists(DbFile(db)))
            {
                throw new InvalidOperationException("Database '" + db + "' already exists. Choose a different database name.");
            }
            Attach(db);
        }

        internal void Use(string db)
        {
            if (!File.Exists(DbFile(db)))
            {
                throw new InvalidOperationException("Database '" + db + "' does not exist. Make sure that the name is entered correctly.");
            }
            if (Tx != null)
            {
                throw new InvalidOperationException("USE is not supported inside a transaction by the SQL Server stand-in.");
            }
            OpenInner(db);
        }

        void OpenInner(string db)
        {
            Inner?.Dispose();
            _attached.Clear();
            SqliteConnectionStringBuilder b = new SqliteConnectionStringBuilder { DataSource = db == null ? ":memory:" : DbFile(db), Pooling = false, DefaultTimeout = 60 };
            Inner = new SqliteConnection(b.ToString());
            Inner.Open();
            StandInFunctions.Register(Inner);
            Run("pragma busy_timeout=60000");
            _current = db;
            foreach (string f in Directory.GetFiles(_folder, "*.db"))
            {
                string name = Path.GetFileNameWithoutExtension(f);
                if (!name.Equals(db, StringComparison.OrdinalIgnoreCase))
                {
                    Attach(name);
                }
            }
        }

        void Attach(string db)
        {
            Run("attach database '" + DbFile(db).Replace("'", "''") + "' as \"" + db + "\"");
            _attached.Add(db);
        }

        internal SqliteCommand Command(string sql)
        {
            SqliteCommand c = Inner.CreateCommand();
            c.CommandText = sql;
            c.Transaction = Tx?.Inner;
            return c;
        }

        internal int Run(string sql)
        {
            using (SqliteCommand c = Command(sql))
            {
                return c.ExecuteNonQuery();
            }
        }

        internal object[] Row(string sql)
        {
            using (SqliteCommand c = Command(sql))
            using (SqliteDataReader r = c.ExecuteReader())
            {
                if (!r.Read())
                {
                    return null;
                }
                object[] v = new object[r.FieldCount];
                r.GetValues(v);
                return v;
            }
        }
    }

    sealed class StandInTransaction : DbTransaction
    {
        readonly StandInConnection _conn;
        internal readonly SqliteTransaction Inner;

        internal StandInTransaction(StandInConnection conn, SqliteTransaction inner)
        {
            _conn = conn;
            Inner = inner;
        }

        protected override DbConnection DbConnection => _conn;
        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

        public override void Commit()
        {
            Inner.Commit();
            _conn.Tx = null;
        }

        public override void Rollback()
        {
            Inner.Rollback();
            _conn.Tx = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
                if (_conn.Tx == this)
                {
                    _conn.Tx = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
