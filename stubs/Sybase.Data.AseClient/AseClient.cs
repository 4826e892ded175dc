// Stand-in for Sybase's ADO.NET provider (Sybase.Data.AseClient), which no package registry
// serves. It has only the members that the Sybase plug-in and the program call, and does the real
// work by handing on to System.Data.SqlClient: a connection opens a SqlConnection with the same
// connection string, commands run there, server errors come back as AseException and server
// messages through InfoMessage.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;

namespace Sybase.Data.AseClient
{
    public delegate void AseInfoMessageEventHandler(object sender, AseInfoMessageEventArgs e);

    public sealed class AseClientFactory : DbProviderFactory
    {
        /// <summary>
        /// Only CreateConnection is overridden here, so CreateCommand, CreateParameter and the
        /// other factory methods keep DbProviderFactory's defaults and return null, where the
        /// Sybase factory builds its own objects.
        /// </summary>
        public static readonly AseClientFactory Instance = new AseClientFactory();

        public override DbConnection CreateConnection()
        {
            return new AseConnection();
        }
    }

    public class AseError
    {
        internal AseError(SqlError error)
        {
            Message = error.Message;
            MessageNumber = error.Number;
            LineNum = error.LineNumber;
            State = error.State;
            ProcName = error.Procedure;
        }

        public string Message { get; }
        public int MessageNumber { get; }
        public int LineNum { get; }
        public int State { get; }
        public string ProcName { get; }

        internal static AseError[] From(SqlErrorCollection errors)
        {
            return errors.Cast<SqlError>().Select(e => new AseError(e)).ToArray();
        }
    }

    public class AseException : DbException
    {
        internal AseException(SqlException inner) : base(inner.Message, inner)
        {
            Errors = AseError.From(inner.Errors);
        }

        public AseError[] Errors { get; }

        /// <summary>
        /// Runs one call on SqlClient and turns its server errors into an AseException.
        /// </summary>
        internal static void Run(Action call)
        {
            Run(() => { call(); return 0; });
        }

        internal static T Run<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (SqlException e)
            {
                throw new AseException(e);
            }
        }
    }

    public class AseInfoMessageEventArgs : EventArgs
    {
        internal AseInfoMessageEventArgs(AseError[] errors)
        {
            Errors = errors;
        }

        public AseError[] Errors { get; }
    }

    /// <summary>
    /// Unlike the Sybase class, this one is not a DbParameter or IDbDataParameter and carries only
    /// Scale and Precision.
    /// </summary>
    public class AseParameter
    {
        public byte Scale { get; set; }
        public byte Precision { get; set; }
    }

    public class AseConnection : DbConnection
    {
        internal readonly SqlConnection SqlConnection = new SqlConnection();

        public AseConnection()
        {
            SqlConnection.InfoMessage += (sender, e) =>
            {
                if (InfoMessage != null)
                    InfoMessage(this, new AseInfoMessageEventArgs(AseError.From(e.Errors)));
            };
        }

        public event AseInfoMessageEventHandler InfoMessage;

        public override string ConnectionString
        {
            get { return SqlConnection.ConnectionString; }
            set { SqlConnection.ConnectionString = value; }
        }

        public override string Database { get { return SqlConnection.Database; } }
        public override string DataSource { get { return SqlConnection.DataSource; } }
        public override string ServerVersion { get { return SqlConnection.ServerVersion; } }
        public override ConnectionState State { get { return SqlConnection.State; } }

        public override void ChangeDatabase(string databaseName)
        {
            AseException.Run(() => SqlConnection.ChangeDatabase(databaseName));
        }

        public override void Open()
        {
            AseException.Run(SqlConnection.Open);
        }

        public override void Close()
        {
            SqlConnection.Close();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return AseException.Run(() => SqlConnection.BeginTransaction(isolationLevel));
        }

        protected override DbCommand CreateDbCommand()
        {
            return new AseCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                SqlConnection.Dispose();
            base.Dispose(disposing);
        }
    }

    public class AseCommand : DbCommand
    {
        readonly SqlCommand _command = new SqlCommand();
        AseConnection _connection;

        public override string CommandText
        {
            get { return _command.CommandText; }
            set { _command.CommandText = value; }
        }

        public override int CommandTimeout
        {
            get { return _command.CommandTimeout; }
            set { _command.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return _command.CommandType; }
            set { _command.CommandType = value; }
        }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return _command.UpdatedRowSource; }
            set { _command.UpdatedRowSource = value; }
        }

        public override bool DesignTimeVisible { get; set; }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set
            {
                _connection = (AseConnection)value;
                _command.Connection = _connection == null ? null : _connection.SqlConnection;
            }
        }

        protected override DbParameterCollection DbParameterCollection { get { return _command.Parameters; } }

        protected override DbTransaction DbTransaction
        {
            get { return _command.Transaction; }
            set { _command.Transaction = (SqlTransaction)value; }
        }

        public override void Cancel()
        {
            _command.Cancel();
        }

        /// <summary>
        /// Gives a SqlParameter, not an AseParameter as the Sybase command does.
        /// </summary>
        protected override DbParameter CreateDbParameter()
        {
            return _command.CreateParameter();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return AseException.Run(() => new AseDataReader(_command.ExecuteReader(behavior)));
        }

        public override int ExecuteNonQuery()
        {
            return AseException.Run(_command.ExecuteNonQuery);
        }

        public override object ExecuteScalar()
        {
            return AseException.Run(_command.ExecuteScalar);
        }

        public override void Prepare()
        {
            _command.Prepare();
        }
    }

    /// <summary>
    /// SqlClient's reader, with the server errors that arrive while it reads on turned into
    /// AseException.
    /// </summary>
    class AseDataReader : DbDataReader
    {
        readonly SqlDataReader _reader;

        internal AseDataReader(SqlDataReader reader)
        {
            _reader = reader;
        }

        public override bool Read() { return AseException.Run(_reader.Read); }
        public override bool NextResult() { return AseException.Run(_reader.NextResult); }
        public override void Close() { AseException.Run(_reader.Close); }
        public override object this[int ordinal] { get { return _reader[ordinal]; } }
        public override object this[string name] { get { return _reader[name]; } }
        public override int Depth { get { return _reader.Depth; } }
        public override int FieldCount { get { return _reader.FieldCount; } }
        public override bool HasRows { get { return _reader.HasRows; } }
        public override bool IsClosed { get { return _reader.IsClosed; } }
        public override int RecordsAffected { get { return _reader.RecordsAffected; } }
        public override bool GetBoolean(int ordinal) { return _reader.GetBoolean(ordinal); }
        public override byte GetByte(int ordinal) { return _reader.GetByte(ordinal); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return _reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return _reader.GetChar(ordinal); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return _reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override string GetDataTypeName(int ordinal) { return _reader.GetDataTypeName(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return _reader.GetDateTime(ordinal); }
        public override decimal GetDecimal(int ordinal) { return _reader.GetDecimal(ordinal); }
        public override double GetDouble(int ordinal) { return _reader.GetDouble(ordinal); }
        public override IEnumerator GetEnumerator() { return _reader.GetEnumerator(); }
        public override Type GetFieldType(int ordinal) { return _reader.GetFieldType(ordinal); }
        public override float GetFloat(int ordinal) { return _reader.GetFloat(ordinal); }
        public override Guid GetGuid(int ordinal) { return _reader.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return _reader.GetInt16(ordinal); }
        public override int GetInt32(int ordinal) { return _reader.GetInt32(ordinal); }
        public override long GetInt64(int ordinal) { return _reader.GetInt64(ordinal); }
        public override string GetName(int ordinal) { return _reader.GetName(ordinal); }
        public override int GetOrdinal(string name) { return _reader.GetOrdinal(name); }
        public override string GetString(int ordinal) { return _reader.GetString(ordinal); }
        public override object GetValue(int ordinal) { return _reader.GetValue(ordinal); }
        public override int GetValues(object[] values) { return _reader.GetValues(values); }
        public override bool IsDBNull(int ordinal) { return _reader.IsDBNull(ordinal); }
    }
}
