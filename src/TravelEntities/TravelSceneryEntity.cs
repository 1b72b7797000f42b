using NPoco;

namespace TravelEntities
{
    /// <summary>
    /// 景点
    /// </summary>
    [TableName("tbltravelscenery")]
    [PrimaryKey("SceneryId")]
    public class TravelSceneryEntity
    {
        /// <summary>
        /// 景点Id
        /// </summary>
        public int SceneryId { get; set; }

        /// <summary>
        /// 景点名称
        /// </summary>
        public string SceneryName { get; set; }

        /// <summary>
        /// 经度
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// 纬度
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// 景点在线路中的顺序, read only from the route join
        /// </summary>
        [ResultColumn]
        public int SubSequence { get; set; }
    }
}
