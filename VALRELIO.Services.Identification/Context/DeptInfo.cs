/*
 * Serializable department record; DeptPost nests further DeptInfo objects and RoleList holds role
 * strings, both null until assigned, so posts use the same shape as departments.
 */
namespace VALRELIO.Services.Identification.Context
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 部门（或岗位）信息
    /// </summary>
    [Serializable]
    public class DeptInfo
    {
        public string DeptId { get; set; }

        public string DeptFullId { get; set; }

        public string DeptName { get; set; }

        public string DeptCode { get; set; }

        public string DeptFullName { get; set; }

        public string DeptParentId { get; set; }

        public List<string> RoleList { get; set; }

        public List<DeptInfo> DeptPost { get; set; }
    }
}
