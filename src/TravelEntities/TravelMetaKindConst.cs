namespace TravelEntities
{
    /// <summary>
    /// Meta所属对象的类型
    /// </summary>
    public enum TravelMetaKindConst : int
    {
        /// <summary>
        /// 线路
        /// </summary>
        Route = 0,

        /// <summary>
        /// 景点
        /// </summary>
        Scenery = 1,
    }
}
