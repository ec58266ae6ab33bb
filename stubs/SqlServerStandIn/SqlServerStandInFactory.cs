// Stand-in for SQL Server (a test double replacing the real server): an ADO.NET provider that rewrites
// the T-SQL it is given into SQLite's dialect and runs it on Microsoft.Data.Sqlite. Not production code.
using System.Data.Common;

namespace SqlServerStandIn
{
    /// <summary>
    /// ADO.NET factory of the SQL Server stand-in; connection string "Data Source=&lt;folder&gt;" (one SQLite file per database)
    /// </summary>
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        public override DbConnection CreateConnection()
        {
            return new StandInConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new StandInCommand();
        }
    }
}
