/*
 * Serializable record of four string properties, all null until set; the user's organisation
 * relations hold it as dictionary values.
 */
namespace VALRELIO.Services.Identification.Context
{
    using System;

    /// <summary>
    /// 角色组信息
    /// </summary>
    [Serializable]
    public class RoleGroupInfo
    {
        public string RoleGroupID { get; set; }

        public string RoleGroupName { get; set; }

        public string RoleGroupParentID { get; set; }

        public string RoleGroupFullID { get; set; }
    }
}
