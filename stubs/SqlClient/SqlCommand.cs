// Stand-in for System.Data.SqlClient.SqlCommand: runs on MariaDB the SQL text that SQL Server reads,
// turning [bracketed] names into `quoted` names and dropping the space SQL Server allows before a function's parenthesis.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace System.Data.SqlClient;

public class SqlCommand : DbCommand
{
    private readonly MySqlCommand _command;

    public SqlCommand(MySqlCommand command)
    {
        _command = command;
    }

    public override string CommandText
    {
        get => _command.CommandText;
        set => _command.CommandText = Regex.Replace(Regex.Replace(value ?? "", @"\[([^\]]+)\]", "`$1`"), @"\b(\w+)\s+\(", "$1(");
    }

    public override int CommandTimeout { get => _command.CommandTimeout; set => _command.CommandTimeout = value; }
    public override CommandType CommandType { get => _command.CommandType; set => _command.CommandType = value; }
    public override UpdateRowSource UpdatedRowSource { get => _command.UpdatedRowSource; set => _command.UpdatedRowSource = value; }
    public override bool DesignTimeVisible { get => _command.DesignTimeVisible; set => _command.DesignTimeVisible = value; }
    /// <summary>
    /// Setting the connection does nothing here, so the wrapped MySqlCommand keeps its own
    /// connection, unlike SqlCommand, which takes the assigned one.
    /// </summary>
    protected override DbConnection DbConnection { get => _command.Connection; set { } }
    protected override DbParameterCollection DbParameterCollection => _command.Parameters;
    protected override DbTransaction DbTransaction { get => _command.Transaction; set => _command.Transaction = (MySqlTransaction)value; }
    public override void Cancel() => _command.Cancel();
    public override int ExecuteNonQuery() => _command.ExecuteNonQuery();
    public override object ExecuteScalar() => _command.ExecuteScalar();
    public override void Prepare() => _command.Prepare();
    protected override DbParameter CreateDbParameter() => _command.CreateParameter();
    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => _command.ExecuteReader(behavior);

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _command.Dispose();
        }
        base.Dispose(disposing);
    }
}
