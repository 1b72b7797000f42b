using NPoco;

namespace TravelEntities
{
    /// <summary>
    /// 旅行Meta(线路或景点的键值)
    /// </summary>
    [TableName("tbltravelmeta")]
    [PrimaryKey("TravelMetaId")]
    public class TravelMetaEntity
    {
        /// <summary>
        /// Meta Id
        /// </summary>
        public int TravelMetaId { get; set; }

        /// <summary>
        /// 所属对象类型, a TravelMetaKindConst value
        /// </summary>
        public int ObjectKind { get; set; }

        /// <summary>
        /// 所属对象Id
        /// </summary>
        public int ObjectId { get; set; }

        /// <summary>
        /// Key
        /// </summary>
        public string MetaKey { get; set; }

        /// <summary>
        /// Value
        /// </summary>
        public string MetaValue { get; set; }
    }
}
