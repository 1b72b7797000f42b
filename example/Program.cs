/*
 * Saves each command-line argument as a scenery and links them in argument order into one route
 * named after them. It then reads the route back and prints its sceneries in order. The route is
 * saved after the sceneries because its SceneryIdList is built from the ids their saves return.
 */
using System;
using System.Linq;
using TravelDAL;
using TravelEntities;

namespace TravelDAL.Example
{
    /// <summary>
    /// 示例: saves the named sceneries and a route through them, then reads the route back
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: dotnet run --project example -- \"West Lake\" \"Lingyin Temple\" ...");
                return 1;
            }
            using (var db = TravelDbContext.GetPocoDb())
            {
                // For the arguments West Lake and Lingyin Temple the name is "West Lake - Lingyin
                // Temple".
                var route = new TravelRouteEntity { RouteName = string.Join(" - ", args) };
                foreach (var name in args)
                {
                    var scenery = TravelDbContext.UpdateOrInsertScenery(db, new TravelSceneryEntity { SceneryName = name });
                    route.SceneryIdList.Add(scenery.SceneryId);
                }
                TravelDbContext.UpdateOrInsertRoute(db, route);

                var saved = TravelDbContext.ReadRoute(db, route.RouteId);
                var sceneries = TravelDbContext.ReadSceneryList(db, saved.RouteId);
                Console.WriteLine("route {0}: {1}", saved.RouteId, string.Join(" -> ", sceneries.Select(x => x.SceneryName)));
            }
            return 0;
        }
    }
}
