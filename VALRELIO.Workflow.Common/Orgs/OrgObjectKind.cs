namespace VALRELIO.Workflow.Orgs
{
    /// <summary>
    /// 组织对象种类，由全ID最后一段的后缀决定：S 人员，O 单位，D 部门，R 角色，DR 动态角色，P 岗位
    /// </summary>
    public enum OrgObjectKind
    {
        Person,
        OrgUnit,
        Dept,
        Role,
        DynaRole,
        Post
    }
}
