using NPoco;
using System.Collections.Generic;

namespace TravelEntities
{
    /// <summary>
    /// 线路
    /// </summary>
    [TableName("tbltravelroute")]
    [PrimaryKey("RouteId")]
    public class TravelRouteEntity
    {
        /// <summary>
        /// 线路Id
        /// </summary>
        public int RouteId { get; set; }

        /// <summary>
        /// 线路名称
        /// </summary>
        public string RouteName { get; set; }

        /// <summary>
        /// 景点Id列表(按顺序); null keeps the stored links when the route is saved
        /// </summary>
        [Ignore]
        public List<int> SceneryIdList { get; set; } = new List<int>();

        /// <summary>
        /// 景点Id列表, comma-separated, for example "3,7,12"
        /// </summary>
        [Ignore]
        public string SceneryIdListString { get; set; }
    }
}
