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
        private static int newScenery(NPoco.Database db, string name, double lng = 0, double lat = 0)
        {
            return TravelDbContext.UpdateOrInsertScenery(db, new TravelSceneryEntity { SceneryName = name, Longitude = lng, Latitude = lat }).SceneryId;
        }

        [Fact]
        public void RouteWithTwoSceneriesReadsBackInOrder()
        {
            using (var db = TravelDbContext.GetPocoDb())
            {
                int a = newScenery(db, "West Lake"), b = newScenery(db, "Lingyin Temple");
                var route = new TravelRouteEntity { RouteName = "Hangzhou", SceneryIdList = new List<int> { b, a } };
                TravelDbContext.UpdateOrInsertRoute(db, route);

                Assert.Equal(new[] { b, a }, TravelDbContext.ReadRoute(db, route.RouteId).SceneryIdList);
                Assert.Equal(new[] { "Lingyin Temple", "West Lake" }, TravelDbContext.ReadSceneryList(db, route.RouteId).Select(x => x.SceneryName));
                TravelDbContext.DeleteRoute(db, route.RouteId);
                TravelDbContext.DeleteScenery(db, a);
                TravelDbContext.DeleteScenery(db, b);
            }
        }
    }
}
