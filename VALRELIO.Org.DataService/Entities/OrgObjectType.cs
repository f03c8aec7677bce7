namespace VALRELIO.Org.DataService.Entities
{
    /// <summary>
    /// Values are explicit, so renumbering would change what stored or serialized numbers mean.
    /// </summary>
    public enum OrgObjectType
    {
        /// <summary>
        /// 部门
        /// </summary>
        Dept=0,
        /// <summary>
        /// 用户
        /// </summary>
        User=1,
        /// <summary>
        /// 角色
        /// </summary>
        Role = 2,
        /// <summary>
        /// 角色组
        /// </summary>
        RoleGroup = 3,
        /// <summary>
        /// 岗位
        /// </summary>
        Post = 4,
    }
}
