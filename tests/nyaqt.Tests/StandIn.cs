using System;
using System.IO;
using System.Threading;
using nyaqt;
using nyaqt.Plugins;
using TdsServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace nyaqt.Tests
{
    /// <summary>
    /// The stand-in database server on a free loopback port, with its sample catalog.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        readonly Server _server = new Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalog.xml"), 0);

        public StandIn()
        {
            new Thread(_server.Run) { IsBackground = true }.Start();
        }

        public string Address { get { return "127.0.0.1," + _server.Port; } }

        internal ConnectionInfo Info(string plugin)
        {
            return Program.CreateInfo(plugin, "Data Source=" + Address + ";Initial Catalog=Shop;User ID=sample;Password=sample");
        }

        /// <summary>
        /// The plug-in's ConnectionProperties, connected as the program connects; their messages
        /// go to the writer.
        /// </summary>
        internal IConnectionProperties Connect(string plugin, TextWriter messages)
        {
            var info = Info(plugin);
            Program.Connect(info, messages);
            return info.ConnectionProperties;
        }

        public void Dispose()
        {
            _server.Stop();
        }
    }

    [CollectionDefinition("stand-in")]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }

    static class Sybase
    {
        /// <summary>
        /// Points SYBASE at a new folder, with INI/sql.ini holding the text given, if any.
        /// </summary>
        public static void Ini(string sqlIni)
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(folder, "INI"));
            if (sqlIni != null)
                File.WriteAllText(Path.Combine(folder, "INI", "sql.ini"), sqlIni);
            Environment.SetEnvironmentVariable("SYBASE", folder);
        }
    }
}
