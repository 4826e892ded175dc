using System.Data;

namespace nyaqt.Plugins
{
    /// <summary>
    /// Base of the plug-ins' ConnectionProperties: the connection they browse, the connection
    /// info that the program hands in, and the message event.
    /// </summary>
    public class Type1ConnectionProperties
    {
        protected IDbConnection _cn;

        public IConnectionInfo ConnectionInfo { get; set; }

        /// <summary>
        /// The login of the connection info's builder.
        /// </summary>
        public string UserName
        {
            get { return ConnectionInfo.ConnectionStringBuilder.Login; }
        }

        public event ConnectionMessageDelegate ConnectionMessage;

        protected void FireConnectionMessage(string message)
        {
            if (ConnectionMessage != null)
                ConnectionMessage(message);
        }

        protected virtual void GetScaleAndPrecision(out int scale, out int precision, IDataParameter param)
        {
            var p = (IDbDataParameter)param;
            scale = p.Scale;
            precision = p.Precision;
        }
    }
}
