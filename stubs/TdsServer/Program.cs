// Start of the stand-in database server (see TdsServer.cs): TdsServer.exe PORT [CATALOG.xml]
using System;
using System.IO;

namespace TdsServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            var catalog = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalog.xml");
            var server = new Server(catalog, int.Parse(args[0]));
            Console.WriteLine("Listening on 127.0.0.1:" + server.Port + " with " + catalog);
            server.Run();
        }
    }
}
