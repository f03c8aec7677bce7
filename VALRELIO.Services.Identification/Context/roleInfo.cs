/*
 * Serializable record of four string properties, all null until set, held in a list by the user's
 * organisation relations.
 */
namespace VALRELIO.Services.Identification.Context
{
    using System;

    /// <summary>
    /// 角色信息
    /// </summary>
    [Serializable]
    public class roleInfo
    {
        public string RoleId { get; set; }

        public string RoleName { get; set; }

        public string UserRelId { get; set; }

        public string RolrGroupId { get; set; }
    }
}
