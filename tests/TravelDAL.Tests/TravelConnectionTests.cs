/*
 * Checks that every way TravelConnection builds a connection opens it on the database named in its
 * own connection string, and that a wrong password makes Open throw.
 */
using System;
using System.Data.Common;
using TravelDAL;
using Xunit;

namespace TravelDAL.Tests
{
    public class TravelConnectionTests
    {
        [Fact]
        public void EachFormOpensOnTheNamedDatabase()
        {
            var pwd = TravelConnection.DefaultDbPwd;
            foreach (var conn in new DbConnection[] {
                TravelConnection.DbConnection,
                TravelConnection.CreateSlaveDbConnection("information_schema"),
                TravelConnection.CreateDbConnection("localhost", 3306, "root", pwd, "mysql"),
                TravelConnection.CreateDbConnection(TravelConnection.CreateDbConnectionString("travel")) })
            {
                using (conn)
                {
                    conn.Open();
                    // The expected name is parsed out of the connection string, so each form is
                    // checked against what it asked for.
                    Assert.Equal(new DbConnectionStringBuilder { ConnectionString = conn.ConnectionString }["Database"], conn.Database);
                }
            }
        }

        [Fact]
        public void WrongPasswordMakesOpenThrow()
        {
            using (var conn = TravelConnection.CreateSlaveDbConnection("travel", "root", "wrong-password"))
            {
                // ThrowsAny accepts whatever exception type the provider raises.
                Assert.ThrowsAny<Exception>(() => conn.Open());
            }
        }
    }
}
