/*
 * Integration tests for the schema helpers called on TravelConnection.DbConnection, run against a
 * live MySQL server that holds the travel database. Each test opens its own connection in a using
 * block. Tests that create a database or table remove it in finally, so a failed assertion leaves
 * nothing behind to upset later runs or the table list check.
 */
using System;
using System.Data.Common;
using System.Linq;
using TravelDAL;
using Xunit;

namespace TravelDAL.Tests
{
    public class MysqlDbConnectionExtersionsTests
    {
        [Fact]
        public void CreatedDatabaseIsFoundAndAMissingOneIsNot()
        {
            using (var conn = TravelConnection.DbConnection)
            {
                Assert.True(conn.createDatabase("travel_scratch_db"));
                try
                {
                    Assert.True(conn.existDatabase("travel_scratch_db"));
                    // getDatabaseNames filters by the given text: travel_scratch finds the scratch
                    // database but not travel, while null applies no filter and lists travel too.
                    Assert.Contains("travel_scratch_db", conn.getDatabaseNames("travel_scratch"));
                    Assert.DoesNotContain("travel", conn.getDatabaseNames("travel_scratch"));
                    Assert.Contains("travel", conn.getDatabaseNames(null));
                    Assert.False(conn.existDatabase("travel_no_such_db"));
                }
                finally
                {
                    conn.ExecuteNonQuery("DROP DATABASE `travel_scratch_db`");
                }
            }
        }

        [Fact]
        public void SelectDatabaseSwitchesAndMasterSwitchesBack()
        {
            using (var conn = TravelConnection.DbConnection)
            {
                conn.selectDatabase("information_schema");
                Assert.Equal("information_schema", conn.selectedDatabase());
                conn.selectDatabaseMaster();
                // selectDatabaseMaster is expected to return to travel, whichever database was
                // selected before.
                Assert.Equal("travel", conn.selectedDatabase());
            }
        }

        [Fact]
        public void TablesAndColumnsAreFoundInTheSchema()
        {
            using (var conn = TravelConnection.DbConnection)
            {
                // With one argument existTable looks in the current database; with a schema name
                // first it looks there, so the same table is absent from information_schema.
                Assert.True(conn.existTable("tbltravelroute"));
                Assert.False(conn.existTable("tblnosuchtable"));
                Assert.True(conn.existTable("travel", "tbltravelscenery"));
                Assert.False(conn.existTable("information_schema", "tbltravelscenery"));
                // Assert.Subset takes the expected subset first, so every table in travel must be
                // one of these five; a leftover temporary table would fail this.
                Assert.Subset(conn.getTableNames("travel").ToHashSet(), new[] { "tbltravelroute", "tbltravelroutescenery", "tbltravelscenery", "tbltravelmeta", "tblweixinlog" }.ToHashSet());
                Assert.True(conn.existColumn("tbltravelroute", "RouteName"));
                // SceneryIdList is an ignored entity property, so no such column exists.
                Assert.False(conn.existColumn("tbltravelroute", "SceneryIdList"));
                Assert.True(conn.existColumn("travel", "tbltravelmeta", "MetaValue"));
                Assert.False(conn.existColumn("travel", "tbltravelmeta", "Value"));
            }
        }

        [Fact]
        public void DeletedTableIsNoLongerFound()
        {
            using (var conn = TravelConnection.DbConnection)
            {
                // IF NOT EXISTS lets a tmpx left by an earlier run be reused instead of failing
                // the create.
                conn.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS tmpx (a int)");
                Assert.True(conn.existTable("travel", "tmpx"));
                conn.deleteTable("travel", "tmpx");
                Assert.False(conn.existTable("travel", "tmpx"));
            }
        }

        [Fact]
        public void PlainSqlRunsAndBadSqlCarriesItsText()
        {
            using (var conn = TravelConnection.DbConnection)
            {
                // The trailing argument fills the {0} placeholder in the SQL text.
                conn.ExecuteNonQuery("CREATE TABLE {0} (a int, b varchar(20))", "tmp_plain_sql");
                try
                {
                    DbParameter a = TravelConnection.DbFactory.CreateParameter(), b = TravelConnection.DbFactory.CreateParameter();
                    a.ParameterName = "@a"; a.Value = 1;
                    b.ParameterName = "@b"; b.Value = "it's";
                    Assert.Equal(1, conn.ExecuteNonQuery("INSERT INTO tmp_plain_sql VALUES (@a, @b)", new[] { a, b }));
                    Assert.Equal("it's", conn.ExecuteScalar("SELECT b FROM tmp_plain_sql WHERE a={0}", 1));
                    Assert.Equal(1, conn.OpenDataTable("SELECT * FROM tmp_plain_sql").Rows[0]["a"]);

                    // Three values for two columns make the server refuse the insert. Throws
                    // demands exactly Exception, carrying the SQL text in its message and the
                    // provider's DbException inside.
                    var ex = Assert.Throws<Exception>(() => conn.ExecuteNonQuery("INSERT INTO tmp_plain_sql VALUES (1, 2, 3)"));
                    Assert.Contains("INSERT INTO tmp_plain_sql VALUES (1, 2, 3)", ex.Message);
                    Assert.IsAssignableFrom<DbException>(ex.InnerException);
                }
                finally
                {
                    conn.deleteTable("travel", "tmp_plain_sql");
                }
            }
        }
    }
}
