/*
 * Integration tests for the UpdateOrInsert and InsertOrSave extensions on an NPoco database over
 * the real travel tables. Two nested classes map existing tables with key shapes the entity
 * classes lack: a string key and a nullable int key. Each test deletes the rows it adds.
 */
using NPoco;
using System;
using TravelDAL;
using TravelEntities;
using Xunit;

namespace TravelDAL.Tests
{
    public class NPocoExtersionsTests
    {
        [Fact]
        public void UpdateOrInsertInsertsUpdatesAndKeepsTheCallersKey()
        {
            using (var db = TravelDbContext.GetPocoDb())
            {
                var s = new TravelSceneryEntity { SceneryName = "new" };
                // SceneryId is 0, so the row is inserted and the generated id is expected back in
                // s.
                db.UpdateOrInsert(s);
                Assert.NotEqual(0, s.SceneryId);
                Assert.True(db.Exists<TravelSceneryEntity>("tbltravelscenery", "WHERE SceneryId=@0", s.SceneryId));

                s.SceneryName = "renamed";
                // The same entity saved again, now with the nonzero id of an existing row, must
                // update rather than add.
                db.UpdateOrInsert(s);
                Assert.Equal("renamed", TravelDbContext.ReadScenery(db, s.SceneryId).SceneryName);

                // A caller-chosen id with no row, as the Exists check confirms, must be inserted
                // under that id rather than a generated one.
                var own = new TravelSceneryEntity { SceneryId = s.SceneryId + 100000, SceneryName = "own key" };
                Assert.False(db.Exists<TravelSceneryEntity>("tbltravelscenery", "WHERE SceneryId=@0", own.SceneryId));
                db.UpdateOrInsert(own);
                Assert.Equal("own key", TravelDbContext.ReadScenery(db, own.SceneryId).SceneryName);

                TravelDbContext.DeleteScenery(db, s);
                TravelDbContext.DeleteScenery(db, own);
            }
        }

        /// <summary>
        /// Uses MetaKey as a non-generated string key, so a save finds the row by its key text.
        /// </summary>
        [TableName("tbltravelmeta")]
        [PrimaryKey("MetaKey", AutoIncrement = false)]
        public class MetaByKey { public string MetaKey { get; set; } public string MetaValue { get; set; } public int ObjectKind { get; set; } public int ObjectId { get; set; } }

        /// <summary>
        /// Has an int? key, so an unsaved entity has null rather than 0 as its key.
        /// </summary>
        [TableName("tbltravelscenery")]
        [PrimaryKey("SceneryId")]
        public class SceneryByNullableKey { public int? SceneryId { get; set; } public string SceneryName { get; set; } public double Longitude { get; set; } public double Latitude { get; set; } }

        [Fact]
        public void UpdateOrInsertTakesStringAndNullKeys()
        {
            using (var db = TravelDbContext.GetPocoDb())
            {
                var meta = new MetaByKey { MetaKey = "string key " + Guid.NewGuid(), MetaValue = "1" };
                db.UpdateOrInsert(meta);
                meta.MetaValue = "2";
                db.UpdateOrInsert(meta);
                // Single shows the second save changed the one row instead of adding another.
                Assert.Equal("2", Assert.Single(db.Fetch<TravelMetaEntity>("WHERE MetaKey=@0", meta.MetaKey)).MetaValue);
                db.Delete<TravelMetaEntity>("WHERE MetaKey=@0", meta.MetaKey);

                var s = new SceneryByNullableKey { SceneryName = "null key" };
                db.UpdateOrInsert(s);
                Assert.Equal("null key", TravelDbContext.ReadScenery(db, s.SceneryId.Value).SceneryName);
                db.Delete<TravelSceneryEntity>("WHERE SceneryId=@0", s.SceneryId);
            }
        }

        [Fact]
        public void InsertOrSaveSavesOverARepeatedRow()
        {
            using (var db = TravelDbContext.GetPocoDb())
            {
                // Same RouteId and SceneryId twice: the second call must overwrite SubSequence on
                // the one row, not add a duplicate.
                db.InsertOrSave(new TravelRouteSceneryEntity(900001, 5, 1));
                db.InsertOrSave(new TravelRouteSceneryEntity(900001, 5, 2));
                var rows = db.Fetch<TravelRouteSceneryEntity>("WHERE RouteId=@0", 900001);
                Assert.Equal(2, Assert.Single(rows).SubSequence);
                TravelDbContext.DeleteRoute(db, 900001);
            }
        }
    }
}
