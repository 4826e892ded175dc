using System.Data;
using System.Data.Common;
using nyaqt.Plugins;

namespace nyaqt
{
    /// <summary>
    /// One connection: the plug-in's ConnectionProperties, the provider factory, the builder,
    /// which holds the string without the password, and the password.
    /// </summary>
    class ConnectionInfo : IConnectionInfo
    {
        public ConnectionInfo(IConnectionProperties properties, DbProviderFactory factory, NyaqtConnectionStringBuilder builder)
        {
            ConnectionProperties = properties;
            properties.ConnectionInfo = this;
            Factory = factory;
            ConnectionStringBuilder = builder;
            Password = builder.Password;
            builder.Password = null;
        }

        public DbProviderFactory Factory { get; }

        public NyaqtConnectionStringBuilder ConnectionStringBuilder { get; }

        public IConnectionProperties ConnectionProperties { get; }

        public string Password { get; set; }

        public string ConnectionString
        {
            get { return ConnectionStringBuilder.ConnectionString; }
            set
            {
                ConnectionStringBuilder.ConnectionString = value;
                ConnectionStringBuilder.Password = null;
            }
        }

        public string ConnectionStringWithPwd
        {
            get
            {
                var builder = ConnectionStringBuilder.Copy();
                builder.Password = Password;
                return builder.ConnectionString;
            }
        }

        /// <summary>
        /// The connection takes the string, with the password, when it is created.
        /// </summary>
        public IDbConnection CreateConnection()
        {
            var connection = Factory.CreateConnection();
            connection.ConnectionString = ConnectionStringWithPwd;
            return connection;
        }
    }
}
