using VALRELIO.Workflow.Common;

namespace VALRELIO.Workflow.Orgs
{
    public static class OrgServiceFactory
    {
        public static IOrgService GetOrgService(string orgKind)
        {
            throw new VALRELIOWorkflowException("000002$ORG_SERVICE_NOT_FOUND", orgKind);
        }
    }
}
