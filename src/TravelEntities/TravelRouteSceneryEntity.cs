/*
 * Maps one link row between a route and a scenery. The key is the pair RouteId, SceneryId and is
 * not generated, so the caller sets both. SubSequence gives the scenery's place in the route,
 * counting from 1.
 */
using NPoco;

namespace TravelEntities
{
    /// <summary>
    /// 线路景点
    /// </summary>
    [TableName("tbltravelroutescenery")]
    [PrimaryKey("RouteId,SceneryId", AutoIncrement = false)]
    public class TravelRouteSceneryEntity
    {
        public TravelRouteSceneryEntity()
        {
        }

        public TravelRouteSceneryEntity(int routeId, int sceneryId, int subSequence)
        {
            RouteId = routeId;
            SceneryId = sceneryId;
            SubSequence = subSequence;
        }

        /// <summary>
        /// 线路Id
        /// </summary>
        public int RouteId { get; set; }

        /// <summary>
        /// 景点Id
        /// </summary>
        public int SceneryId { get; set; }

        /// <summary>
        /// 景点在线路中的顺序(从1开始)
        /// </summary>
        public int SubSequence { get; set; }
    }
}
