// Stand-in for SQL Server (a test double replacing the real server): the data reader. It types each column
// as SQL Server's provider would from the column's declared T-SQL type; expression columns stay object.
// Not production code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    sealed class StandInDataReader : DbDataReader
    {
        // declared types as SQLite reports them (CREATE TABLE is written by TSqlTranslator in lower case;
        // upper-case INTEGER/REAL/TEXT/BLOB are SQLite's names for undeclared expression values)
        static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>
        {
            { "bit", typeof(bool) },
            { "datetime", typeof(DateTime) }, { "datetime2", typeof(DateTime) }, { "smalldatetime", typeof(DateTime) }, { "date", typeof(DateTime) },
            { "INT", typeof(int) }, { "int", typeof(int) }, { "tinyint", typeof(byte) }, { "smallint", typeof(short) }, { "bigint", typeof(long) },
            { "decimal", typeof(decimal) }, { "numeric", typeof(decimal) }, { "money", typeof(decimal) }, { "smallmoney", typeof(decimal) },
            { "float", typeof(double) }, { "real", typeof(float) },
            { "char", typeof(string) }, { "varchar", typeof(string) }, { "nchar", typeof(string) }, { "nvarchar", typeof(string) },
            { "text", typeof(string) }, { "ntext", typeof(string) }, { "uniqueidentifier", typeof(string) }
        };

        readonly SqliteCommand _cmd;
        readonly SqliteDataReader _r;
        readonly HashSet<string> _bits;
        Type[] _types;
        bool _closed;

        internal StandInDataReader(SqliteCommand cmd, SqliteDataReader r, HashSet<string> bits)
        {
            _cmd = cmd;
            _r = r;
            _bits = bits;
        }

        Type[] ColumnTypes
        {
            get
            {
                if (_types == null)
                {
                    _types = new Type[FieldCount];
                    for (int i = 0; i < _types.Length; i++)
                    {
                        // A uniqueidentifier column is typed string here, while SqlClient types it
                        // System.Guid; GetGuid below parses the text back into a Guid.
                        _types[i] = Types.TryGetValue(_r.GetDataTypeName(i), out Type t) ? t : _bits.Contains(_r.GetName(i)) ? typeof(bool) : typeof(object);
                    }
                }
                return _types;
            }
        }

        public override object GetValue(int ordinal)
        {
            object v = _r.GetValue(ordinal);
            Type t = ColumnTypes[ordinal];
            if (v is DBNull || t == typeof(object) || v.GetType() == t)
            {
                return v;
            }
            if (t == typeof(bool))
            {
                return v is string s ? s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToDouble(v, CultureInfo.InvariantCulture) != 0;
            }
            if (t == typeof(DateTime) && v is string d)
            {
                return DateTime.Parse(d, CultureInfo.InvariantCulture);
            }
            return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
        }

        public override DataTable GetSchemaTable()
        {
            DataTable dt = new DataTable("SchemaTable");
            dt.Columns.Add(SchemaTableColumn.ColumnName, typeof(string));
            dt.Columns.Add(SchemaTableColumn.ColumnOrdinal, typeof(int));
            dt.Columns.Add(SchemaTableColumn.DataType, typeof(Type));
            dt.Columns.Add(SchemaTableColumn.AllowDBNull, typeof(bool));
            dt.Columns.Add(SchemaTableColumn.ColumnSize, typeof(int));
            dt.Columns.Add(SchemaTableColumn.NumericPrecision, typeof(short));
            dt.Columns.Add(SchemaTableColumn.NumericScale, typeof(short));
            dt.Columns.Add(SchemaTableColumn.ProviderType, typeof(int));
            dt.Columns.Add(SchemaTableColumn.BaseColumnName, typeof(string));
            dt.Columns.Add(SchemaTableColumn.BaseSchemaName, typeof(string));
            dt.Columns.Add(SchemaTableColumn.BaseTableName, typeof(string));
            foreach (string flag in new[] { SchemaTableColumn.IsLong, SchemaTableColumn.IsUnique, SchemaTableColumn.IsKey, SchemaTableColumn.IsAliased, SchemaTableColumn.IsExpression,
                SchemaTableOptionalColumn.IsReadOnly, SchemaTableOptionalColumn.IsRowVersion, SchemaTableOptionalColumn.IsHidden, SchemaTableOptionalColumn.IsAutoIncrement })
            {
                dt.Columns.Add(flag, typeof(bool)).DefaultValue = false;
            }
            for (int i = 0; i < FieldCount; i++)
            {
                DataRow row = dt.NewRow();
                row[SchemaTableColumn.ColumnName] = GetName(i);
                row[SchemaTableColumn.ColumnOrdinal] = i;
                row[SchemaTableColumn.DataType] = ColumnTypes[i];
                // Each row states AllowDBNull true and ColumnSize -1 and leaves every flag false,
                // while SqlClient fills these, and precision, scale and base names, from the
                // column's real definition.
                row[SchemaTableColumn.AllowDBNull] = true;
                row[SchemaTableColumn.ColumnSize] = -1;
                dt.Rows.Add(row);
            }
            return dt;
        }

        public override bool NextResult()
        {
            _types = null;
            return _r != null && _r.NextResult();
        }

        public override void Close()
        {
            _r?.Dispose();
            _cmd?.Dispose();
            _closed = true;
        }

        public override bool Read() => _r != null && _r.Read();
        public override bool IsClosed => _closed;
        public override int FieldCount => _r == null ? 0 : _r.FieldCount;
        public override bool HasRows => _r != null && _r.HasRows;
        public override int RecordsAffected => _r == null ? -1 : _r.RecordsAffected;
        public override int Depth => 0;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override string GetName(int ordinal) => _r.GetName(ordinal);
        public override int GetOrdinal(string name) => _r.GetOrdinal(name);
        public override string GetDataTypeName(int ordinal) => _r.GetDataTypeName(ordinal);
        public override Type GetFieldType(int ordinal) => ColumnTypes[ordinal];
        public override bool IsDBNull(int ordinal) => _r.IsDBNull(ordinal);
        /// <summary>
        /// These getters convert whatever GetValue returns, so GetInt32 on a text column holding
        /// digits succeeds here; SqlClient performs no conversion and throws InvalidCastException
        /// when the column's type differs.
        /// </summary>
        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal));
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal));
        /// <summary>
        /// SqlClient's GetChar throws NotSupportedException; here a one-character string converts
        /// to a char.
        /// </summary>
        public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal));
        public override DateTime GetDateTime(int ordinal) => Convert.ToDateTime(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override Guid GetGuid(int ordinal) => Guid.Parse(GetString(ordinal));
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override string GetString(int ordinal) => Convert.ToString(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => _r.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => _r.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++)
            {
                values[i] = GetValue(i);
            }
            return n;
        }
    }
}
