using NPoco;

namespace TravelEntities
{
    /// <summary>
    /// 微信日志
    /// </summary>
    [TableName("tblweixinlog")]
    [PrimaryKey("SequenceNo")]
    public class WeixinLogEntity
    {
        /// <summary>
        /// 序号
        /// </summary>
        public int SequenceNo { get; set; }

        /// <summary>
        /// 日志内容
        /// </summary>
        public string Content { get; set; }
    }
}
