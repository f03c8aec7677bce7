namespace VALRELIO.Runtime.EntityService.Conditions
{
    /// <summary>
    /// Only Raw leaves the string unchanged; the other modes add '%' at one or both ends.
    /// </summary>
    public enum DsMatchMode
    {
        /// <summary>
        /// 不处理
        /// </summary>
        Raw = 0,
        /// <summary>
        /// 为字符串添加 '%' 前缀
        /// </summary>
        RightLike = 1,
        /// <summary>
        /// 为字符串添加 '%' 后缀
        /// </summary>
        LeftLike = 2,
        /// <summary>
        /// 为字符串添加 '%' 前后缀
        /// </summary>
        Like = 3
    }
}
