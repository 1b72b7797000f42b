/*
 * Integration tests for TravelDbContext on the live travel database. They cover the ways of
 * opening it, routes saved with ordered scenery links, scenery search by name and position, meta
 * rows kept apart by object kind, and log writes into a table per month. Each test deletes what it
 * creates so later runs and other tests start from the same tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TravelDAL;
using TravelEntities;
using Xunit;

// The tests share the travel database's tables, so none runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TravelDAL.Tests
{
    public class TravelDbContextTests
    {
        [Fact]
        public void EveryWayOfOpeningReachesTravel()
        {
            // Both the default database and a new one opened with UseDbPostionConst.Local are
            // expected to name travel.
            using (var auto = TravelDbContext.GetPocoDb())
            using (var local = TravelDbContext.GetPocoNewDb(UseDbPostionConst.Local))
            {
                Assert.Equal("travel", auto.DatabaseName());
                Assert.Equal("travel", local.DatabaseName());
            }
            // ForceUseLocalDb is static, so it is reset in finally; left true, it would carry into
            // every later test in the process.
            TravelDbContext.ForceUseLocalDb = true;
            try
            {
                using (var forced = TravelDbContext.GetPocoNewDb())
                {
                    Assert.Equal("travel", forced.DatabaseName());
                }
            }
            finally
            {
                TravelDbContext.ForceUseLocalDb = false;
            }
        }

        [Fact]
        public void RouteWithTwoSceneriesReadsBackInOrder()
        {
            using (var db = TravelDbContext.GetPocoDb())
            {
                int a = TravelDbContext.UpdateOrInsertScenery(db, new TravelSceneryEntity { SceneryName = "West Lake" }).SceneryId;
                int b = TravelDbContext.UpdateOrInsertScenery(db, new TravelSceneryEntity { SceneryName = "Lingyin Temple" }).SceneryId;
                // Ids are listed b before a, so reading back b, a shows the stored order follows
                // the list, not creation order.
                var route = new TravelRouteEntity { RouteName = "Hangzhou", SceneryIdList = new List<int> { b, a } };
                TravelDbContext.UpdateOrInsertRoute(db, route);

                Assert.Equal(new[] { b, a }, TravelDbContext.ReadRoute(db, route.RouteId).SceneryIdList);
                var sceneries = TravelDbContext.ReadSceneryList(db, route.RouteId);
                Assert.Equal(new[] { "Lingyin Temple", "West Lake" }, sceneries.Select(x => x.SceneryName));
                // SubSequence numbers the sceneries from 1 in route order.
                Assert.Equal(new[] { 1, 2 }, sceneries.Select(x => x.SubSequence));
                TravelDbContext.DeleteRoute(db, route.RouteId);
                TravelDbContext.DeleteScenery(db, a);
                TravelDbContext.DeleteScenery(db, b);
            }
        }

        [Fact]
        public void RouteSceneryLinksFollowTheRules()
        {
            using (var db = TravelDbContext.GetPocoDb())
            {
                // The string is parsed into ids: x is not a number and is skipped, and the second
                // 3 is dropped, leaving 3,7.
                var route = new TravelRouteEntity { RouteName = "parsed", SceneryIdListString = "3,x,7,3" };
                TravelDbContext.UpdateOrInsertRoute(db, route);
                Assert.Equal(new[] { 3, 7 }, TravelDbContext.ReadRoute(db, route.RouteId).SceneryIdList);
                Assert.Contains(TravelDbContext.ReadRouteList(db), x => x.RouteId == route.RouteId && x.RouteName == "parsed");
                // ReadRouteWithSceneryList fills SceneryIdListString with the ids joined by
                // commas.
                Assert.Equal("3,7", TravelDbContext.ReadRouteWithSceneryList(db).Single(x => x.RouteId == route.RouteId).SceneryIdListString);

                // A null list keeps the links; an empty one clears them.
                TravelDbContext.UpdateOrInsertRoute(db, new TravelRouteEntity { RouteId = route.RouteId, RouteName = "kept", SceneryIdList = null });
                var kept = TravelDbContext.ReadRoute(db, route.RouteId);
                Assert.Equal("kept", kept.RouteName);
                Assert.Equal(new[] { 3, 7 }, kept.SceneryIdList);
                // With the list null but a string given, the string replaces the links, leaving
                // only 7.
                TravelDbContext.UpdateOrInsertRoute(db, new TravelRouteEntity { RouteId = route.RouteId, SceneryIdList = null, SceneryIdListString = "7" });
                Assert.Equal(new[] { 7 }, TravelDbContext.ReadRoute(db, route.RouteId).SceneryIdList);
                // A new entity starts with an empty list and no string, so saving it clears the
                // links.
                TravelDbContext.UpdateOrInsertRoute(db, new TravelRouteEntity { RouteId = route.RouteId });
                Assert.Empty(TravelDbContext.ReadRoute(db, route.RouteId).SceneryIdList);

                // An unused caller-chosen RouteId is inserted under that id.
                var own = new TravelRouteEntity { RouteId = route.RouteId + 100000, RouteName = "own key", SceneryIdList = new List<int> { 5 } };
                TravelDbContext.UpdateOrInsertRoute(db, own);
                Assert.Equal(new[] { 5 }, TravelDbContext.ReadRoute(db, own.RouteId).SceneryIdList);

                // Deleting a route also removes its link rows, which the Exists check confirms.
                Assert.True(TravelDbContext.DeleteRoute(db, own));
                Assert.Null(TravelDbContext.ReadRoute(db, own.RouteId));
                Assert.False(db.Exists<TravelRouteSceneryEntity>("tbltravelroutescenery", "WHERE RouteId=@0", own.RouteId));
                TravelDbContext.DeleteRoute(db, route);
            }
        }

        [Fact]
        public void SceneriesAreSavedFoundAndDeleted()
        {
            using (var db = TravelDbContext.GetPocoDb())
            {
                var s = TravelDbContext.UpdateOrInsertScenery(db, new TravelSceneryEntity { SceneryName = "Qxz Pagoda", Longitude = -170.5, Latitude = -80.5 });
                s.SceneryName = "Qxz Tower";
                TravelDbContext.UpdateOrInsertScenery(db, s);
                Assert.Equal("Qxz Tower", TravelDbContext.ReadScenery(db, s.SceneryId).SceneryName);

                // Name search matches text inside the name, so xz Tow finds the renamed row while
                // the old name no longer matches.
                Assert.Contains(TravelDbContext.ReadSceneryList(db, "xz Tow"), x => x.SceneryId == s.SceneryId);
                Assert.DoesNotContain(TravelDbContext.ReadSceneryList(db, "xz Pag"), x => x.SceneryId == s.SceneryId);
                // Arguments are latitude, longitude, radius. The first point is about 0.56 km from
                // the scenery and the second about 2.2 km, so a radius of 1000 must separate them
                // in the method's unit.
                Assert.Contains(TravelDbContext.ReadSceneryList(db, -80.505, -170.495, 1000), x => x.SceneryId == s.SceneryId);
                Assert.DoesNotContain(TravelDbContext.ReadSceneryList(db, -80.52, -170.5, 1000), x => x.SceneryId == s.SceneryId);
                Assert.Contains(TravelDbContext.ReadSceneryList(db), x => x.SceneryId == s.SceneryId);

                Assert.True(TravelDbContext.DeleteScenery(db, s));
                // The row is already gone, so deleting by id reports false.
                Assert.False(TravelDbContext.DeleteScenery(db, s.SceneryId));
            }
        }

        [Fact]
        public void MetaIsKeptApartByKindAndDeletedEachWay()
        {
            const int id = 987654;
            using (var db = TravelDbContext.GetPocoDb())
            {
                // Meta for this id is cleared first, so rows left by a failed run cannot break the
                // ordered and Single assertions.
                TravelDbContext.DeleteTravelMeta(db, TravelMetaKindConst.Route, id);
                TravelDbContext.DeleteTravelMeta(db, TravelMetaKindConst.Scenery, id);
                Func<TravelMetaKindConst, string, TravelMetaEntity> save = (kind, key) => TravelDbContext.UpdateOrInsertTravelMeta(db,
                    new TravelMetaEntity { ObjectKind = (int)kind, ObjectId = id, MetaKey = key, MetaValue = "v" });
                // Both kinds use the same keys, color and size, so every read must filter by kind
                // as well as id.
                TravelMetaEntity r1 = save(TravelMetaKindConst.Route, "color"), r2 = save(TravelMetaKindConst.Route, "size"),
                    s1 = save(TravelMetaKindConst.Scenery, "color"), s2 = save(TravelMetaKindConst.Scenery, "size");
                r1.MetaValue = "red";
                TravelDbContext.UpdateOrInsertTravelMeta(db, r1);
                Assert.Equal("red", TravelDbContext.ReadTravelMeta(db, r1.TravelMetaId).MetaValue);

                // Rows are expected in the order they were saved.
                Assert.Equal(new[] { r1.TravelMetaId, r2.TravelMetaId }, TravelDbContext.ReadTravelRouteMetaList(db, id).Select(x => x.TravelMetaId));
                Assert.Equal(new[] { s1.TravelMetaId, s2.TravelMetaId }, TravelDbContext.ReadTravelSceneryMetaList(db, id).Select(x => x.TravelMetaId));
                Assert.Equal("red", Assert.Single(TravelDbContext.ReadTravelRouteMetaList(db, id, "color")).MetaValue);
                Assert.Equal(s2.TravelMetaId, Assert.Single(TravelDbContext.ReadTravelSceneryMetaList(db, id, "size")).TravelMetaId);

                // There are four delete forms: by entity, by id, by kind, object and key, and by
                // kind and object. Each removes a row, so each returns true.
                Assert.True(TravelDbContext.DeleteTravelMeta(db, r1));
                Assert.True(TravelDbContext.DeleteTravelMeta(db, s1.TravelMetaId));
                Assert.True(TravelDbContext.DeleteTravelMeta(db, TravelMetaKindConst.Route, id, "size"));
                Assert.True(TravelDbContext.DeleteTravelMeta(db, TravelMetaKindConst.Scenery, id));
                Assert.Empty(TravelDbContext.ReadTravelRouteMetaList(db, id));
                Assert.Empty(TravelDbContext.ReadTravelSceneryMetaList(db, id));
            }
        }

        [Fact]
        public void WriteLogCreatesThisMonthsTableAndAddsToIt()
        {
            // The table name is tblweixinlog_ followed by the four-digit year and two-digit month.
            string table = string.Format("tblweixinlog_{0:yyyyMM}", DateTime.Today);
            using (var db = TravelDbContext.GetPocoDb())
            {
                // Dropping first makes WriteLog meet a missing table, which it must create.
                db.Execute("DROP TABLE IF EXISTS " + table);
                TravelDbContext.WriteLog(db, new WeixinLogEntity { Content = "first" });
                TravelDbContext.WriteLog(db, new WeixinLogEntity { Content = "second" });
                // Ordering by SequenceNo must give the write order.
                Assert.Equal(new[] { "first", "second" }, db.Fetch<string>("SELECT Content FROM " + table + " ORDER BY SequenceNo"));
                db.Execute("DROP TABLE " + table);
            }
        }
    }
}
