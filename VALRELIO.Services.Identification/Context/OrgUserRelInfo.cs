/*
 * Serializable set of a user's organisation links: departments and role groups sit in dictionaries
 * keyed by string, roles sit in a list, and one department is marked primary; every collection is
 * null until assigned.
 */
namespace VALRELIO.Services.Identification.Context
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 用户的组织关系：部门、岗位、角色及角色组
    /// </summary>
    [Serializable]
    public class OrgUserRelInfo
    {
        public Dictionary<string, RoleGroupInfo> UserRelRoleGroupIdList { get; set; }

        public List<roleInfo> UserRelRoleIdList { get; set; }

        public Dictionary<string, RoleGroupInfo> PrimaryRoleGroups { get; set; }

        public DeptInfo PrimaryDept { get; set; }

        public Dictionary<string, DeptInfo> UserRelDeptIdList { get; set; }

        public Dictionary<string, DeptInfo> UserRelFullDept { get; set; }
    }
}
