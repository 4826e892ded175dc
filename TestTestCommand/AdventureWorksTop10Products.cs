/*
 * Builds, without opening it, a SQL Server command that selects ten Production.Product rows from
 * the local AdventureWorks database using Windows authentication.
 */
using nyaqt.Plugins;
using System.Data;
using System.Data.SqlClient;

namespace TestTestCommand
{

    public class AdventureWorksTop10Products : TestCommand
    {

        protected override void BuildCommand(out IDbCommand command)
        {
            // The caller can reach this connection only through the returned command's Connection
            // property.
            var cn = new SqlConnection("Data Source=(local);Initial Catalog=AdventureWorks;Integrated Security=True");
            command = new SqlCommand($"SELECT TOP 10 * FROM [AdventureWorks].[Production].[Product]", cn);
        }

    }
}
