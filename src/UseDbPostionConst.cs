namespace TravelDAL
{
    /// <summary>
    /// 使用数据库的位置
    /// </summary>
    public enum UseDbPostionConst : int
    {
        /// <summary>
        /// 自动
        /// </summary>
        Auto = 0,

        /// <summary>
        /// 本地
        /// </summary>
        Local = 1,

        /// <summary>
        /// 默认
        /// </summary>
        Default = 2,
    }
}
