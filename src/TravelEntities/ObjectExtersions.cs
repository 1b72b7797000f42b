using System;

namespace TravelEntities.Extersions
{
    /// <summary>
    /// 数据库值转换扩展
    /// </summary>
    public static class ObjectExtersions
    {
        /// <summary>
        /// 转为字符串, null or DBNull gives string.Empty
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToDbString(this object value)
        {
            return value == null || value is DBNull ? string.Empty : value.ToString();
        }

        /// <summary>
        /// 转为整数, null or DBNull gives 0
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int ToDbInt(this object value)
        {
            return value == null || value is DBNull ? 0 : Convert.ToInt32(value);
        }
    }
}
