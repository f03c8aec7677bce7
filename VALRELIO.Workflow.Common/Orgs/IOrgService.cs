/*
 * Queries over the organisation structure; each returns OrgObject items whose kind is read from
 * the suffix of the full ID.
 */
using System.Collections.Generic;

namespace VALRELIO.Workflow.Orgs
{
    /// <summary>
    /// 组织服务，多个ID以 ';' 分隔
    /// </summary>
    public interface IOrgService
    {
        List<OrgObject> GetPersonByID(string ids, bool mainOnly);

        List<OrgObject> GetPersonInOrg(string org, string person);

        List<OrgObject> GetPersonByOrg(string org, bool includeSub);

        List<OrgObject> GetOrgParent(string ids, string value, string kind);

        List<OrgObject> GetPersonOwnerOrg(string person);

        List<OrgObject> GetOrgByID(string ids);

        List<OrgObject> GetOrgRelationOrgUnit(string org, string relation);

        List<OrgObject> GetPersonRelationOrgUnit(string person, string relation);

        List<OrgObject> GetOrgUnitByOwner(string range, string owner, string treeKind);

        List<OrgObject> GetOrgObjectByID(string id, string treeKind);
    }
}
