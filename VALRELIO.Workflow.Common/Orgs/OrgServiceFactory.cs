/*
 * One OrgService instance is created when the type is first initialized and is returned for every
 * orgKind value, so all callers share it.
 */
namespace VALRELIO.Workflow.Orgs
{
    public static class OrgServiceFactory
    {
        private static readonly IOrgService _orgService = new OrgService();

        /// <summary>
        /// 组织服务；只有一种组织（valrelio_org 的组织表），orgKind 不区分
        /// </summary>
        public static IOrgService GetOrgService(string orgKind)
        {
            return _orgService;
        }
    }
}
