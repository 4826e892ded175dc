using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace nyaqt.Plugins
{
    public delegate void ConnectionMessageDelegate(string message);

    /// <summary>
    /// The SQL Server plug-in names the keys Server, Database and Username, the Sybase one
    /// DataSource, InitialCatalog and UserID; each pair is one key, so a map filled by either
    /// plug-in is read alike.
    /// </summary>
    public enum KnownNyaqtConnectionKeys
    {
        Server,
        Database,
        Username,
        Password,
        DataSource = Server,
        InitialCatalog = Database,
        UserID = Username,
    }

    /// <summary>
    /// What the program browses through one plug-in, over the connection that it hands in.
    /// </summary>
    public interface IConnectionProperties
    {
        IDbConnection Connection { get; set; }
        IConnectionInfo ConnectionInfo { get; set; }
        event ConnectionMessageDelegate ConnectionMessage;
        string Server { get; }
        string ServerBrowseKey { get; }
        List<DatabaseEntityInfo> GetDatabases();
        List<DatabaseEntityInfo> GetDatabaseTables(string database);
        List<DatabaseEntityInfo> GetDatabaseViews(string database);
        List<DatabaseEntityInfo> GetDatabaseSystemTables(string database);
        List<DatabaseEntityInfo> GetDatabaseStoredProcedures(string database);
        List<DatabaseEntityInfo> GetDatabaseTableColumns(string database, string tableNamespace, string table);
        List<DatabaseEntityInfo> GetDatabaseTableRelations(string database, string tableNamespace, string table);
        List<DatabaseEntityInfo> GetDatabaseTableRelationColumns(string database, string tableNamespace, string table, string relatedTableNamespace, string relatedTable);
        List<DatabaseEntityInfo> GetDatabaseStoredProcedureParameters(string database, string tableNamespace, string table);
        void GetConnectionStringKeywordMap(Dictionary<KnownNyaqtConnectionKeys, string> knownKeywords, Dictionary<string, string> keywordMap);
        List<ServerInfo> GetServerList();
        bool ServerAddressEqual(string addr1, string addr2);
        string FormatOwnException(int lineoffset, Exception ex);
    }

    /// <summary>
    /// One connection as the editor sees it: the builder holds the string without the password,
    /// which is kept apart.
    /// </summary>
    public interface IConnectionInfo
    {
        NyaqtConnectionStringBuilder ConnectionStringBuilder { get; }
        string ConnectionString { get; set; }
        string ConnectionStringWithPwd { get; }
        string Password { get; set; }
        IConnectionProperties ConnectionProperties { get; }
        IDbConnection CreateConnection();
    }

    public interface ISimpleConnectionEdit
    {
        void EditConnection(DbProviderFactory factory, IConnectionInfo cninfo, List<NyaqtConnectionStringBuilder> recent);
    }
}
