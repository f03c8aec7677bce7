/*
 * Builds the current user from the thread's current workflow context, looking up parent contexts
 * as well.
 */
using System.Collections.Generic;

using VALRELIO.Workflow.Common.Context;

namespace VALRELIO.Workflow.Orgs
{
    public static class OrgUtils
    {
        /// <summary>
        /// 当前用户：工作流上下文中的 userFID、userFName
        /// </summary>
        public static List<OrgObject> GetCurrentUsers()
        {
            List<OrgObject> users = new List<OrgObject>();
            IContext context = WorkflowContextManager.ManagedContext.CurrentContext;
            string fid = context.GetString("userFID", "", true);
            // Returns an empty list when userFID is missing, null or "". Otherwise the list has
            // exactly one entry.
            if (string.IsNullOrEmpty(fid)) return users;
            OrgObject user = new OrgObject();
            user.FullID = fid;
            // A missing userFName leaves FullName as "", but the user is still returned.
            user.FullName = context.GetString("userFName", "", true);
            users.Add(user);
            return users;
        }
    }
}
