// Stand-in for System.Data.SqlClient.SqlConnection: SQL Server cannot run here, so the connection opens the
// configured MariaDB database (through MySqlConnector) and its commands read SQL the way SQL Server does.
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace System.Data.SqlClient;

public class SqlConnection : DbConnection
{
    private readonly MySqlConnection _connection;

    public SqlConnection(string connectionString)
    {
        _connection = new MySqlConnection(connectionString);
    }

    public override string ConnectionString { get => _connection.ConnectionString; set => _connection.ConnectionString = value; }
    public override string Database => _connection.Database;
    public override string DataSource => _connection.DataSource;
    public override string ServerVersion => _connection.ServerVersion;
    public override ConnectionState State => _connection.State;
    public override void ChangeDatabase(string databaseName) => _connection.ChangeDatabase(databaseName);
    public override void Close() => _connection.Close();
    public override void Open() => _connection.Open();
    /// <summary>
    /// Unlike the real SqlConnection, which returns a SqlTransaction, this stub returns the
    /// transaction MySqlConnector begins on the wrapped connection.
    /// </summary>
    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => _connection.BeginTransaction(isolationLevel);
    protected override DbCommand CreateDbCommand() => new SqlCommand(_connection.CreateCommand());

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _connection.Dispose();
        }
        base.Dispose(disposing);
    }
}
