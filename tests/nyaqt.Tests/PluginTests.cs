/*
 * Checks the plug-in connection settings that need no server: how SybaseAse reads its aliases from
 * sql.ini under the SYBASE folder, how each plug-in compares server addresses, and how the
 * connection-string keyword maps are filled.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using nyaqt.Plugins;
using Xunit;

namespace nyaqt.Tests
{
    public class PluginTests
    {
        [Fact]
        public void SybaseAliasesAreReadFromSqlIni()
        {
            // CRLF and LF lines both parse, and BETA's second query line is ignored, as the
            // expected addresses show.
            Sybase.Ini("[ALPHA]\r\nquery=TCP,alphahost,5000\r\n\r\n[BETA]\nquery=TCP,betahost,4100\nquery=TCP,other,1\n");
            var aliases = Program.CreateInfo("SybaseAse", "").ConnectionProperties.GetServerList();
            // An alias prints as its name, so each item reads name=address.
            Assert.Equal(new[] { "ALPHA=alphahost,5000", "BETA=betahost,4100" }, aliases.Select(a => a + "=" + a.ServerAddress));

            Sybase.Ini(null);
            // Ini(null) leaves the INI folder empty, so reading the absent sql.ini throws.
            Assert.ThrowsAny<IOException>(() => Program.CreateInfo("SybaseAse", "").ConnectionProperties.GetServerList());
        }

        [Fact]
        public void ServerAddressesCompareWithTheDefaultPort()
        {
            var sybase = Program.CreateInfo("SybaseAse", "").ConnectionProperties;
            // SybaseAse fills in port 5000 only on a side that has no port. So host equals
            // host,5000, but host,4100 does not equal host, and case matters for both plug-ins.
            Assert.True(sybase.ServerAddressEqual("host", "host,5000"));
            Assert.True(sybase.ServerAddressEqual("host,4100", "host,4100"));
            Assert.False(sybase.ServerAddressEqual("host,4100", "host"));
            Assert.False(sybase.ServerAddressEqual("host", "HOST"));

            var msSql = Program.CreateInfo("MsSqlClient", "").ConnectionProperties;
            Assert.True(msSql.ServerAddressEqual("host\\one", "host\\one"));
            Assert.False(msSql.ServerAddressEqual("host", "HOST"));
        }

        [Theory]
        [InlineData("MsSqlClient", "server")]
        [InlineData("SybaseAse", "SERVER")]
        public void KeywordMapsAreReadThroughTheKnownKeys(string plugin, string serverSynonym)
        {
            var known = new Dictionary<KnownNyaqtConnectionKeys, string>();
            var map = new Dictionary<string, string>();
            Program.CreateInfo(plugin, "").ConnectionProperties.GetConnectionStringKeywordMap(known, map);
            Assert.Equal("Data Source", known[KnownNyaqtConnectionKeys.Server]);
            Assert.Equal("Initial Catalog", known[KnownNyaqtConnectionKeys.Database]);
            Assert.Equal("User ID", known[KnownNyaqtConnectionKeys.Username]);
            Assert.Equal("Password", known[KnownNyaqtConnectionKeys.Password]);
            // The map takes a synonym, spelled differently per plug-in, to the same name that the
            // DataSource known key maps to.
            Assert.Equal(known[KnownNyaqtConnectionKeys.DataSource], map[serverSynonym]);
        }
    }
}
