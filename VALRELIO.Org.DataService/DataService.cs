/*
 * Reads organization data (departments, users and their department relations, role groups, roles
 * and role members) from the valrelio_org database and returns it as an OrgUserRelInfo for one
 * user or as XML text. Each querying method takes its own GSqlDataAccess, opens it when closed,
 * runs SQL built as text and disposes the connection before returning, so calls share no query
 * state. Tree methods load one flat result, link its rows through a DataRelation over prefixed key
 * columns and recurse from the root rows. Change feeds select rows by timestamp and pass them to
 * helpers that tag each row with a FLAG, and composite methods wrap two feeds in one root.
 */
namespace VALRELIO.Org.DataService
{
    using VALRELIO.Runtime.Common.Logging;
    using VALRELIO.Runtime.DataService;
    using VALRELIO.Services.Identification.Context;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// Callers reach the class through Instance. It has no instance fields, so the one shared
    /// object keeps all per-call data in locals and concurrent calls do not touch each other's
    /// documents or connections.
    /// </summary>
    public sealed class DataService
    {
        /// <summary>
        /// Only GetUserRels uses the logger. It brackets that method with a begin/end trace pair
        /// linked by the id that BeginWriteTraceLog returns.
        /// </summary>
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<DataService>();
        /// <summary>
        /// Marked volatile so that a thread reading it outside the lock sees either null or a fully
        /// constructed instance, which the unlocked first check in Instance depends on.
        /// </summary>
        private static volatile DataService _Instance = null;
        /// <summary>
        /// Serves only as the lock target while the singleton is created. After that it is never
        /// locked again, because the first null check in Instance succeeds.
        /// </summary>
        private static object syncRoot = new Object();

        public static DataService Instance
        {
            get
            {
                // This unlocked check lets every call after the first return without taking the
                // lock.
                if (_Instance == null)
                {
                    lock (syncRoot)
                    {
                        // This second check inside the lock handles two threads that both saw null
                        // before: the first one to enter creates the instance, and the second
                        // finds it set and leaves it alone.
                        if (_Instance == null)
                            _Instance = new DataService();
                    }
                }

                return _Instance;
            }
        }

        /// <summary>
        /// 转义拼入SQL文本中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value stays one SQL string literal when it is
            // placed between quotes; for example, ab'c becomes ab''c. A null input returns null.
            // Every date string that the change feeds splice into SQL passes through this method
            // first.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Runs three queries for one user on a single connection and fills orgUserRel section by
        /// section: parent role groups, then role assignments, then departments and posts. The
        /// second section builds userRelRoleIdList and the third section reads it, so the two must
        /// keep this order. When a query returns no table, the matching properties keep whatever
        /// default OrgUserRelInfo gives them.
        /// </summary>
        public OrgUserRelInfo GetUserRels(long userId)
        {
            // The returned id ties this begin entry to the EndWriteTraceLog call just before the
            // return.
            long lNid = logger.BeginWriteTraceLog(LogLevel.Info, "开始获取用户组织信息");

            OrgUserRelInfo orgUserRel = new OrgUserRelInfo();
            // The using block disposes the connection even when a query or row conversion throws
            // partway through.
            using (GSqlDataAccess dataService = GSqlDataAccessFactory.GetDataAccess("valrelio_org"))
            {
                // open database if needed
                if (dataService.ConnState == DataBaseConnState.CLOSED)
                    dataService.OpenDatabase();

                StringBuilder sql = new StringBuilder();

                // Maps each F_USER_REL_ID to the role ids assigned under that relation. The role
                // section fills it, and the department section reads it to give departments and
                // posts their RoleList.
                Dictionary<string, List<string>> userRelRoleIdList = new Dictionary<string, List<string>>();

                #region 获取用户角色
                sql.Append(" SELECT DISTINCT F_ROLE_GROUP_ID,F_NAME,F_FULL_ROLE_GROUP_ID,F_PARENT_ROLE_GROUP_ID ");
                // Reading from the inside out: the user's rows in T_ORG_ROLE_CACHE_USER give
                // active roles, the roles give their role groups, T_ORG_ROLE_GROUP_REL maps those
                // groups to F_PARENT_ID, and the outer select returns the active groups with those
                // parent ids.
                sql.Append(" FROM T_ORG_ROLE_GROUP where F_STATE=0 and F_ROLE_GROUP_ID in (select F_PARENT_ID from T_ORG_ROLE_GROUP_REL where  F_ROLE_GROUP_ID in(" +
                                " SELECT T2.F_ROLE_GROUP_ID FROM T_ORG_ROLE_CACHE_USER T1");
                sql.Append(" inner join T_ORG_ROLE T2");
                sql.Append(" on T1.F_Role_ID=T2.F_ROLE_ID ");
                // userId is a long, so it is appended as plain digits with no quoting. For
                // example, 42 yields WHERE T1.F_USER_ID =42.
                sql.Append(" WHERE T1.F_USER_ID =").Append(userId).Append(" and T2.F_STATE =0))");

                DataSet ds = dataService.SelectDataSet(sql.ToString());

                // If the query returns no table, UserRelRoleGroupIdList is left unassigned instead
                // of being set to an empty dictionary.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0] != null)
                {
                    Dictionary<string, RoleGroupInfo> dicRlg = new Dictionary<string, RoleGroupInfo>();
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        RoleGroupInfo rlg = new RoleGroupInfo();
                        rlg.RoleGroupID = row["F_ROLE_GROUP_ID"].ToString();
                        rlg.RoleGroupName = row["F_NAME"].ToString();
                        rlg.RoleGroupParentID = row["F_PARENT_ROLE_GROUP_ID"].ToString();
                        rlg.RoleGroupFullID = row["F_FULL_ROLE_GROUP_ID"].ToString();
                        if (row["F_PARENT_ROLE_GROUP_ID"] != null)
                            rlg.RoleGroupParentID = row["F_PARENT_ROLE_GROUP_ID"].ToString();

                        // DISTINCT works across all four columns, so the same group id could still
                        // appear on more than one row. The first row for a group id is kept and
                        // later rows are ignored, which avoids the exception that Dictionary.Add
                        // throws on a duplicate key.
                        if (!dicRlg.ContainsKey(rlg.RoleGroupID))
                            dicRlg.Add(rlg.RoleGroupID, rlg);
                    }

                    orgUserRel.UserRelRoleGroupIdList = dicRlg;
                }

                #endregion

                #region 获取用户岗位

                //获取用户角色关系以及角色组
                sql = new StringBuilder();
                // Returns one row per assignment of an active role in an active group, with both
                // role and group columns. The rows are sorted by F_USER_REL_ID, and that sort
                // decides which relation each role is reported under in the dedup step below.
                sql.AppendFormat(@"select distinct a.F_USER_REL_ID,a.F_ROLE_ID,b.F_NAME,b.F_ROLE_GROUP_ID,c.F_PARENT_ROLE_GROUP_ID,c.F_NAME as GROUPNAME,c.F_FULL_ROLE_GROUP_ID 
                                            from T_ORG_ROLE_CACHE_USER a 
                                                inner join T_ORG_ROLE b 
                                                    on a.F_ROLE_ID=b.F_ROLE_ID 
                                                inner join T_ORG_ROLE_GROUP c 
                                                    on b.F_ROLE_GROUP_ID=c.F_ROLE_GROUP_ID
                                                where a.F_USER_ID={0} and b.F_STATE=0 and c.F_STATE=0 order by F_USER_REL_ID", userId);

                ds = dataService.SelectDataSet(sql.ToString());

                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0] != null)
                {
                    List<string> relIdList = new List<string>();
                    List<roleInfo> roleIdList = new List<roleInfo>();
                    List<string> roleParentIdList = new List<string>();
                    Dictionary<string, RoleGroupInfo> rolegroup = new Dictionary<string, RoleGroupInfo>();

                    // Each row feeds three collections: the distinct role groups, the distinct
                    // roles, and the relation-to-roles map.
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        #region 父角色组

                        RoleGroupInfo parentRoleGroupInfo = new RoleGroupInfo();
                        // roleParentIdList and the rolegroup keys hold the same ids, so each role
                        // group is built once from its first row. For example, two roles in group
                        // 5 give one RoleGroupInfo for 5.
                        if (!roleParentIdList.Contains(row["F_ROLE_GROUP_ID"].ToString()))
                        {
                            parentRoleGroupInfo.RoleGroupID = row["F_ROLE_GROUP_ID"].ToString();
                            parentRoleGroupInfo.RoleGroupParentID = row["F_PARENT_ROLE_GROUP_ID"].ToString();
                            parentRoleGroupInfo.RoleGroupFullID = row["F_FULL_ROLE_GROUP_ID"].ToString();
                            parentRoleGroupInfo.RoleGroupName = row["GROUPNAME"].ToString();
                            roleParentIdList.Add(parentRoleGroupInfo.RoleGroupID);

                            if (!rolegroup.ContainsKey(parentRoleGroupInfo.RoleGroupID))
                                rolegroup.Add(parentRoleGroupInfo.RoleGroupID, parentRoleGroupInfo);
                        }
                        #endregion

                        #region 岗位
                        // relIdList holds role ids, so each role is added once. A role held under
                        // relations 100 and 105 gets UserRelId 100, because rows arrive sorted by
                        // F_USER_REL_ID and the first one wins.
                        if (!relIdList.Contains(row["F_ROLE_ID"].ToString()))
                        {
                            relIdList.Add(row["F_ROLE_ID"].ToString());
                            roleIdList.Add(new roleInfo
                            {
                                RoleId = row["F_ROLE_ID"].ToString(),
                                RoleName = row["F_NAME"].ToString(),
                                UserRelId = row["F_USER_REL_ID"].ToString(),
                                RolrGroupId = row["F_ROLE_GROUP_ID"].ToString()
                            });
                        }
                        #endregion

                        #region 用户角色关系

                        // Groups role ids by relation without removing duplicates. Rows (100,7),
                        // (100,9) and (105,7) produce {"100":[7,9], "105":[7]}.
                        if (!userRelRoleIdList.Keys.Contains(row["F_USER_REL_ID"].ToString()))
                        {
                            List<string> list = new List<string>();
                            list.Add(row["F_ROLE_ID"].ToString());
                            userRelRoleIdList.Add(row["F_USER_REL_ID"].ToString(), list);
                        }
                        else
                        {
                            userRelRoleIdList[row["F_USER_REL_ID"].ToString()].Add(row["F_ROLE_ID"].ToString());
                        }
                        #endregion
                    }

                    // Both values are assigned only when the query returns a table; an empty table
                    // yields an empty list and an empty dictionary.
                    orgUserRel.UserRelRoleIdList = roleIdList;
                    orgUserRel.PrimaryRoleGroups = rolegroup;
                }

                #endregion

                #region 用户岗位

                sql = new StringBuilder();
                // The inner union collects the parent departments (through T_ORG_DEPT_REL) of
                // every department the user belongs to, plus those departments themselves. The
                // left join then attaches this user's relation columns wherever a relation exists;
                // parent departments with no relation keep null relation columns. All three {0}
                // placeholders take the same userId. Rows are sorted by F_REL_TYPE, so type 0 rows
                // come before type 1 rows.
                String deptSqlFormat = "select TD.*, TU.F_USER_REL_ID, TU.F_REL_TYPE, TU.F_IS_MAIN_REL "
                        + "from (select T0.F_NAME, T0.F_DEPT_ID,T0.F_CODE,T0.F_FULL_DEPT_ID,T0.F_FULL_DEPT_NAME, T0.F_PARENT_DEPT_ID, T0.F_PARENT_NODE_ID "
                        + "FROM T_ORG_DEPT_REL T1 "
                            + "inner join T_ORG_DEPT T0 on T0.F_DEPT_ID = T1.F_PARENT_ID "
                            + "inner join T_ORG_USER_REL T2 on T2.F_DEPT_ID = T1.F_DEPT_ID and T2.F_STATE =0 and T2.F_USER_ID ={0} "
                    + "union " +
                    "select " +
                        "T4.F_NAME, T4.F_DEPT_ID,T4.F_CODE, T4.F_FULL_DEPT_ID, T4.F_FULL_DEPT_NAME, T4.F_PARENT_DEPT_ID, T4.F_PARENT_NODE_ID "
                        + "FROM T_ORG_USER_REL T3 "
                            + "inner join T_ORG_DEPT T4 on T3.F_DEPT_ID = T4.F_DEPT_ID and T3.F_STATE =0 and T3.F_USER_ID = {0} "
                        + ") TD left outer join T_ORG_USER_REL TU on TU.F_DEPT_ID  = TD.F_DEPT_ID" + " and TU.F_STATE = 0" + " and F_USER_ID ={0}" + " order by F_REL_TYPE";
                sql.AppendFormat(deptSqlFormat, userId);

                ds = dataService.SelectDataSet(sql.ToString());

                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0] != null)
                {
                    // orgDeptId holds departments where the user has a relation, keyed by dept id,
                    // with their posts attached. fullDeptId holds every department or post row
                    // seen, keyed by dept id, with the first row kept.
                    Dictionary<string, DeptInfo> orgDeptId = new Dictionary<string, DeptInfo>();
                    Dictionary<string, DeptInfo> fullDeptId = new Dictionary<string, DeptInfo>();

                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        DeptInfo deptInfo = new DeptInfo();
                        deptInfo.DeptId = row["F_DEPT_ID"].ToString();
                        deptInfo.DeptFullId = row["F_FULL_DEPT_ID"].ToString();
                        deptInfo.DeptName = row["F_NAME"].ToString();
                        deptInfo.DeptCode = row["F_CODE"].ToString();
                        deptInfo.DeptFullName = row["F_FULL_DEPT_NAME"].ToString();
                        // A department with an empty F_PARENT_NODE_ID is left without
                        // DeptParentId; DBNull.ToString() returns an empty string, so null parents
                        // take this path.
                        if (row["F_PARENT_NODE_ID"] != null && !string.IsNullOrEmpty(row["F_PARENT_NODE_ID"].ToString()))
                        {
                            deptInfo.DeptParentId = row["F_PARENT_NODE_ID"].ToString();
                        }
                        // Relation type "0" together with F_IS_MAIN_REL "1" marks the primary
                        // department. If several rows qualify, the last one read is kept.
                        if (row["F_REL_TYPE"] != null && (row["F_REL_TYPE"].ToString().Equals("0") && row["F_IS_MAIN_REL"] != null && row["F_IS_MAIN_REL"].ToString().Equals("1")))
                        {
                            orgUserRel.PrimaryDept = deptInfo;
                        }
                        // A type "1" row counts as a post only when its parent department is
                        // already in orgDeptId. The sort on F_REL_TYPE normally puts parent
                        // departments first; a post whose parent has not been registered falls
                        // through to the else branch and is handled like an ordinary department.
                        if (row["F_REL_TYPE"] != null && (row["F_REL_TYPE"].ToString().Equals("1")) && orgDeptId.ContainsKey(row["F_PARENT_NODE_ID"].ToString()))
                        {
                            // this department is post. Query the role and assigned roles.
                            List<string> roles = null;
                            // These are the roles the user holds through this post's relation,
                            // collected by the role section above. The lookup yields null when the
                            // relation has no active roles.
                            if (userRelRoleIdList.Keys.Contains(row["F_USER_REL_ID"].ToString()))
                            {
                                roles = userRelRoleIdList[row["F_USER_REL_ID"].ToString()];
                            }

                            if (roles != null)
                            {
                                // On the first post, the parent takes the role list by reference;
                                // later posts build a merged copy.
                                if (orgDeptId[row["F_PARENT_NODE_ID"].ToString()].RoleList == null)
                                {
                                    orgDeptId[row["F_PARENT_NODE_ID"].ToString()].RoleList = roles;
                                }
                                else
                                {
                                    // Merges the lists and drops duplicates while keeping
                                    // first-seen order. A parent holding [7,9] that receives a
                                    // post with [9,12] ends with [7,9,12].
                                    orgDeptId[row["F_PARENT_NODE_ID"].ToString()].RoleList = orgDeptId[row["F_PARENT_NODE_ID"].ToString()].RoleList.Concat(roles).Distinct().ToList();
                                }
                            }

                            // Reuses the parent's existing post list or starts a new one, then
                            // writes it back, so every post under a parent builds up in one list.
                            List<DeptInfo> listDeptInfo = orgDeptId[row["F_PARENT_NODE_ID"].ToString()].DeptPost == null ? new List<DeptInfo>() : orgDeptId[row["F_PARENT_NODE_ID"].ToString()].DeptPost;
                            listDeptInfo.Add(deptInfo);

                            orgDeptId[row["F_PARENT_NODE_ID"].ToString()].DeptPost = listDeptInfo;
                            // When the parent is the primary department, PrimaryDept points at the
                            // same post list. If PrimaryDept is the same object as the orgDeptId
                            // entry, this assigns the same list again.
                            if (orgUserRel.PrimaryDept != null && row["F_PARENT_NODE_ID"].ToString() == orgUserRel.PrimaryDept.DeptId)
                            {
                                orgUserRel.PrimaryDept.DeptPost = listDeptInfo;
                            }

                            // The check reads the row's F_DEPT_ID and the add uses
                            // deptInfo.DeptId, which hold the same value, so a post already seen
                            // is not added twice.
                            if (!fullDeptId.Keys.Contains(row["F_DEPT_ID"].ToString()))
                            {
                                fullDeptId.Add(deptInfo.DeptId, deptInfo);
                            }
                        }
                        else
                        {
                            //添加到部门信息列表中。
                            if (!fullDeptId.Keys.Contains(row["F_DEPT_ID"].ToString()))
                            {
                                // Non-post rows, and posts whose parent is not yet in orgDeptId,
                                // go into fullDeptId on first sight.
                                fullDeptId.Add(deptInfo.DeptId, deptInfo);
                            }
                            // Only rows with a relation id (departments the user belongs to
                            // directly) enter orgDeptId. Parent departments from the first half of
                            // the union have a null relation id and stay only in fullDeptId.
                            if (row["F_USER_REL_ID"] != null && !string.IsNullOrEmpty(row["F_USER_REL_ID"].ToString()))
                            {
                                // 加载部门岗位
                                if (!orgDeptId.Keys.Contains(row["F_DEPT_ID"].ToString()))
                                {
                                    // RoleList stays null when the relation holds no active roles,
                                    // which the post branch above relies on when it chooses
                                    // between assigning and merging.
                                    List<string> roles = null;
                                    if (userRelRoleIdList.Keys.Contains(row["F_USER_REL_ID"].ToString()))
                                    {
                                        roles = userRelRoleIdList[row["F_USER_REL_ID"].ToString()];
                                    }
                                    deptInfo.RoleList = roles;
                                    // This same deptInfo object may also have become PrimaryDept
                                    // above, in which case both references share one object.
                                    orgDeptId.Add(deptInfo.DeptId, deptInfo);
                                }
                            }
                        }
                    }

                    // Both dictionaries are assigned only when the department query returns a
                    // table.
                    orgUserRel.UserRelDeptIdList = orgDeptId;
                    orgUserRel.UserRelFullDept = fullDeptId;
                }
                #endregion
            }



            // Closes the trace opened at the start with the same id. An exception thrown earlier
            // leaves the method before this line runs.
            logger.EndWriteTraceLog(lNid, LogLevel.Info, "加载用户组织信息信息结束");
            return orgUserRel;
        }

        /// <summary>
        /// Add the node to the tree.
        /// </summary>
        private void AddOrgTreeNode(DataRow dr, XmlNode xnParentNode)
        {
            // The tree query produces F_Type 0 for department rows and 1 for user-relation rows,
            // so anything other than "0" is treated as a user.
            bool isDept = dr["F_Type"].ToString() == "0";

            XmlDocument xdDoc = xnParentNode.OwnerDocument;

            // The new element is attached to its parent before its attributes are set; XmlNode
            // allows changes after insertion, so the order does not affect the output.
            XmlNode xnNewNode = xdDoc.CreateElement(isDept ? "Dept" : "User");
            xnParentNode.AppendChild(xnNewNode);

            XmlAttribute xaTemp = xdDoc.CreateAttribute("id");
            xaTemp.Value = dr["F_ID"].ToString();
            xnNewNode.Attributes.Append(xaTemp);

            //为人员增加是否主岗属性
            if (!isDept)
            {
                xaTemp = xdDoc.CreateAttribute("IsMainRel");
                // For users this carries to_char(F_REL_TYPE) from the relation row. Department
                // rows carry an empty value in this column, but they never reach this branch.
                xaTemp.Value = dr["IsMainRel"].ToString();
                xnNewNode.Attributes.Append(xaTemp);
            }

            if (isDept)
            {
                XmlAttribute xaType = xdDoc.CreateAttribute("type");
                // type and NodeType below both receive F_DeptType, so a department element carries
                // the node type twice under two names.
                xaType.Value = dr["F_DeptType"].ToString();
                xnNewNode.Attributes.Append(xaType);

                XmlAttribute xaName = xdDoc.CreateAttribute("name");
                xaName.Value = dr["F_Name"].ToString();
                xnNewNode.Attributes.Append(xaName);

                xaName = xdDoc.CreateAttribute("Order");
                xaName.Value = (string.IsNullOrEmpty(dr["F_ORDER_NUM"].ToString())) ? "" : dr["F_ORDER_NUM"].ToString();
                xnNewNode.Attributes.Append(xaName);


                xaName = xdDoc.CreateAttribute("NodeType");
                xaName.Value = dr["F_DeptType"].ToString();
                xnNewNode.Attributes.Append(xaName);

                xaName = xdDoc.CreateAttribute("PinYin");
                xaName.Value = (string.IsNullOrEmpty(dr["F_PINYIN"].ToString())) ? "" : dr["F_PINYIN"].ToString();
                xnNewNode.Attributes.Append(xaName);

                xaName = xdDoc.CreateAttribute("JianPin");
                xaName.Value = (string.IsNullOrEmpty(dr["F_JIANPIN"].ToString())) ? "" : dr["F_JIANPIN"].ToString();
                xnNewNode.Attributes.Append(xaName);
                xaName = xdDoc.CreateAttribute("OrgId");
                // OrgId is the department's F_DEPT_GROUP_ID; the user half of the query fills this
                // column with 0, but user elements never read it.
                xaName.Value = dr["OrgId"].ToString();
                xnNewNode.Attributes.Append(xaName);
                // Both containers are created for every department, even one with no children, so
                // consumers can rely on ChildDepts and ChildUsers being present.
                XmlNode xnChildDept = xdDoc.CreateElement("ChildDepts");
                xnNewNode.AppendChild(xnChildDept);

                XmlNode xnChildUser = xdDoc.CreateElement("ChildUsers");
                xnNewNode.AppendChild(xnChildUser);

                // Needs the relOrgTree relation that GetOrgTreeXml adds to the DataSet; calling
                // this method on rows from any other DataSet fails because no relation has that
                // name.
                DataRow[] drsChild = dr.GetChildRows("relOrgTree");
                foreach (DataRow drChild in drsChild)
                {
                    // Each child goes into the container for its own kind. Sub-departments recurse
                    // further, and users end the recursion because the user branch adds no
                    // children.
                    bool isChildDept = drChild["F_Type"].ToString() == "0";
                    if (isChildDept)
                    {
                        AddOrgTreeNode(drChild, xnChildDept);
                    }
                    else
                    {
                        AddOrgTreeNode(drChild, xnChildUser);
                    }
                }
            }
        }
        /// <summary>
        /// 获取界面显示数据
        /// </summary>
        public string GetOrgTreeXml()
        {
            // Formatted with the server's current culture before the query runs, and stored as the
            // root's Time attribute once the tree is built.
            string currtime = System.DateTime.Now.ToString();

            XmlDocument xmlDoc = new XmlDocument();
            XmlNode orgTreeNode = xmlDoc.CreateElement("OrgTree");
            xmlDoc.AppendChild(orgTreeNode);

            GSqlDataAccess dataService = GSqlDataAccessFactory.GetDataAccess("valrelio_org");
            try
            {
                if (dataService.ConnState == DataBaseConnState.CLOSED)
                    dataService.OpenDatabase();

                // Department rows get key '0'+dept id and parent '0'+parent node id; user-relation
                // rows get key '1'+relation id and parent '0'+dept id. For example, dept 15 under
                // dept 3 becomes F_RID 015 and F_PID 03, while relation 15 in dept 15 becomes
                // F_RID 115 and F_PID 015. The prefixes keep both kinds of row in one key column
                // without collisions. Departments come first, sorted by F_ORDER_NUM.
                string sql = "select * from(select CONCAT('0', TO_CHAR(F_DEPT_ID)) as F_RID, F_DEPT_ID as F_ID, CONCAT('0', TO_CHAR(F_Parent_Node_ID)) as F_PID, F_Name, 0 as F_Type, F_Node_Type as F_DeptType, F_ORDER_NUM, F_State,'' as IsMainRel,F_PINYIN,F_JIANPIN,F_DEPT_GROUP_ID as OrgId from T_Org_Dept " +
                             "union select CONCAT('1', TO_CHAR(a.F_USER_REL_ID)) as F_RID, a.F_USER_ID as F_ID, CONCAT('0', TO_CHAR(a.F_Dept_ID)) as F_PID, null as F_Name, 1 as F_Type, null as F_DeptType, b.F_ORDER_NUM, a.F_State,to_char(F_REL_TYPE) as IsMainRel,b.F_PINYIN,b.F_JIANPIN,0 as OrgId from T_Org_User_Rel a inner join T_Org_User b on a.F_User_ID = b.F_User_ID) t where F_State = 0 order by f_type, F_ORDER_NUM";
                DataSet ds = dataService.SelectDataSet(sql);
                // With this overload the relation also adds a unique constraint on F_RID and a
                // foreign key on F_PID, so duplicate keys or a parent value with no matching row
                // make this call throw.
                ds.Relations.Add("relOrgTree", ds.Tables[0].Columns["F_RID"], ds.Tables[0].Columns["F_PID"]);

                // Roots are department rows with no parent key. Children are added recursively
                // from each root, so only rows reachable from a root appear in the XML.
                DataRow[] drs = ds.Tables[0].Select("(F_PID is NULL) and (F_TYPE=0)");
                foreach (DataRow dr in drs)
                {
                    AddOrgTreeNode(dr, orgTreeNode);
                }

                XmlElement root = xmlDoc.DocumentElement;
                // Setting the attribute after the tree is built does not change node order,
                // because attributes are kept apart from child elements.
                root.SetAttribute("Time", currtime);
            }
            finally
            {
                // Disposal happens in finally, so the connection is released even when the query
                // or relation setup throws; the exception still propagates to the caller.
                if (dataService != null)
                {
                    dataService.Dispose();
                }
            }

            // The document has no XML declaration, so InnerXml is just the OrgTree element, which
            // lets the result be concatenated into larger documents.
            return xmlDoc.InnerXml;
        }

        /// <summary>
        /// 获取全部人员
        /// </summary>
        public string GetAllUsers()
        {
            string currtime = System.DateTime.Now.ToString();

            XmlDocument xmlDoc = new XmlDocument();
            XmlNode userNodes = xmlDoc.CreateElement("Users");
            xmlDoc.AppendChild(userNodes);

            GSqlDataAccess dataService = GSqlDataAccessFactory.GetDataAccess("valrelio_org");
            try
            {
                if (dataService.ConnState == DataBaseConnState.CLOSED)
                    dataService.OpenDatabase();

                // Returns one row per active user that has an active relation with F_REL_TYPE 0
                // and F_IS_MAIN_REL 1. A user with more than one such relation appears more than
                // once.
                string sql = "select a.F_USER_ID as UserId,a.F_NAME as Name,a.F_CODE as Code,a.F_SEX as Sex,to_char(F_IS_MAP_USER) as IsMap,a.F_SOURCE_PLATFORM_ID as SPlantId,a.F_SOURCE_USER_ID as SUserId,a.F_ORDER_EXT as POrder,to_char(b.F_IS_LEADER) as IsLeader,a.F_DEPT_ID as DeptId,a.F_ORDER_NUM as Forder,a.F_PINYIN as PinYin,a.F_JIANPIN as JianPin from T_ORG_USER_REL b inner join T_ORG_USER a on b.F_USER_ID=a.F_USER_ID  where a.F_State = 0 and b.F_State = 0 and b.F_REL_TYPE=0 and b.F_IS_MAIN_REL=1";
                DataSet ds = dataService.SelectDataSet(sql);

                // With no rows, the result is an empty Users element that carries only the Time
                // attribute.
                if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        XmlNode userNode = xmlDoc.CreateElement("User");
                        xmlDoc.DocumentElement.AppendChild(userNode);
                        //创建特性 并赋值        
                        XmlAttribute attr = xmlDoc.CreateAttribute("UserId");
                        attr.Value = dr["UserId"].ToString();
                        userNode.Attributes.Append(attr);

                        attr = xmlDoc.CreateAttribute("Code");
                        attr.Value = dr["Code"].ToString();
                        userNode.Attributes.Append(attr);

                        attr = xmlDoc.CreateAttribute("Name");
                        attr.Value = dr["Name"].ToString();
                        userNode.Attributes.Append(attr);

                        attr = xmlDoc.CreateAttribute("Sex");
                        attr.Value = dr["Sex"].ToString();
                        userNode.Attributes.Append(attr);

                        attr = xmlDoc.CreateAttribute("IsMap");
                        attr.Value = dr["IsMap"].ToString();
                        userNode.Attributes.Append(attr);

                        attr = xmlDoc.CreateAttribute("SPlantId");
                        // A database null comes back from the DataRow indexer as DBNull, whose
                        // ToString() is empty, so a null column becomes an empty attribute value.
                        attr.Value = dr["SPlantId"] == null ? "" : dr["SPlantId"].ToString();
                        userNode.Attributes.Append(attr);

                        attr = xmlDoc.CreateAttribute("SUserId");
                        attr.Value = dr["SUserId"] == null ? "" : dr["SUserId"].ToString();
                        userNode.Attributes.Append(attr);

                        attr = xmlDoc.CreateAttribute("POrder");
                        attr.Value = dr["POrder"] == null ? "" : dr["POrder"].ToString();
                        userNode.Attributes.Append(attr);

                        attr = xmlDoc.CreateAttribute("IsLeader");
                        attr.Value = dr["IsLeader"].ToString();
                        userNode.Attributes.Append(attr);

                        attr = xmlDoc.CreateAttribute("DeptId");
                        attr.Value = dr["DeptId"].ToString();
                        userNode.Attributes.Append(attr);

                        attr = xmlDoc.CreateAttribute("Forder");
                        attr.Value = dr["Forder"] == null ? "" : dr["Forder"].ToString();
                        userNode.Attributes.Append(attr);

                        attr = xmlDoc.CreateAttribute("PinYin");
                        attr.Value = dr["PinYin"] == null ? "" : dr["PinYin"].ToString();
                        userNode.Attributes.Append(attr);

                        attr = xmlDoc.CreateAttribute("JianPin");
                        attr.Value = dr["JianPin"] == null ? "" : dr["JianPin"].ToString();
                        userNode.Attributes.Append(attr);
                    }
                }

                XmlElement root = xmlDoc.DocumentElement;
                root.SetAttribute("Time", currtime);
            }
            finally
            {
                if (dataService != null)
                {
                    dataService.Dispose();
                }
            }
            return xmlDoc.InnerXml;
        }

        /// <summary>
        /// 获取有变化的部门
        /// </summary>
        public string GetChangeDepts(string StrDate)
        {
            string currtime = System.DateTime.Now.ToString();
            // DateTime.Parse uses the current culture and throws FormatException on text it cannot
            // read, before any connection is taken. The parsed value is the threshold that
            // changeDeptXml compares creation times against.
            DateTime dtPara = System.DateTime.Parse(StrDate);

            XmlDocument xmlDoc = new XmlDocument();
            XmlNode deptNodes = xmlDoc.CreateElement("Depts");
            xmlDoc.AppendChild(deptNodes);

            GSqlDataAccess dataService = GSqlDataAccessFactory.GetDataAccess("valrelio_org");

            try
            {
                if (dataService.ConnState == DataBaseConnState.CLOSED)
                    dataService.OpenDatabase();

                // Selects departments updated after the given time, including logically deleted
                // ones, so the helper can report deletions. The raw string goes into to_date with
                // the 'ts' format, while the C# comparison uses the DateTime parsed from the same
                // string.
                string sql = "select  F_DEPT_ID AS F_ID, F_Parent_Node_ID AS F_PID, F_Name, F_Node_Type as F_DeptType, F_ORDER_NUM, F_State ,F_CREATE_TIME,F_PINYIN,F_JIANPIN,  F_DEPT_GROUP_ID as OrgId FROM T_Org_Dept where F_LAST_UPDATE_TIME>to_date('" + EscapeSql(StrDate) + "','ts')";
                DataSet ds = dataService.SelectDataSet(sql);
                if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                {

                    // An empty result leaves Depts with only the Time attribute.
                    changeDeptXml(dtPara, xmlDoc, ds);

                }

                XmlElement root = xmlDoc.DocumentElement;
                root.SetAttribute("Time", currtime);
            }
            finally
            {
                if (dataService != null)
                {
                    dataService.Dispose();
                }
            }
            return xmlDoc.InnerXml;
        }


        public string GetChangeDeptsByTime(string StrBeginTime, string StrEndTime)
        {
            // The begin time becomes the threshold for FLAG; the end time only limits the SQL
            // window.
            DateTime dtPara = System.DateTime.Parse(StrBeginTime);

            XmlDocument xmlDoc = new XmlDocument();
            XmlNode deptNodes = xmlDoc.CreateElement("Depts");
            xmlDoc.AppendChild(deptNodes);

            GSqlDataAccess dataService = GSqlDataAccessFactory.GetDataAccess("valrelio_org");
            try
            {
                // open database if needed
                if (dataService.ConnState == DataBaseConnState.CLOSED)
                    dataService.OpenDatabase();

                // Each window is half-open, including the begin time and excluding the end time. A
                // department matches if either its creation or its last update falls inside the
                // window.
                string sql="select  F_DEPT_ID AS F_ID, F_Parent_Node_ID AS F_PID, F_Name, F_Node_Type as F_DeptType, F_ORDER_NUM, F_State ,F_CREATE_TIME,F_LAST_UPDATE_TIME,F_PINYIN,F_JIANPIN,F_DEPT_GROUP_ID  as OrgId FROM T_Org_Dept where (F_CREATE_TIME>=to_date('"+EscapeSql(StrBeginTime)+"','ts') and F_CREATE_TIME<to_date('"+ EscapeSql(StrEndTime) + "','ts')) or (F_LAST_UPDATE_TIME>=to_date('" + EscapeSql(StrBeginTime) + "','ts') and F_LAST_UPDATE_TIME<to_date('" + EscapeSql(StrEndTime) + "','ts'))";
                DataSet ds = dataService.SelectDataSet(sql);
                if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                {

                    changeDeptXml(dtPara, xmlDoc, ds);

                }

            }
            finally
            {
                if (dataService != null)
                {
                    dataService.Dispose();
                }
            }
            return xmlDoc.InnerXml;
        }

        /// <summary>
        /// Adds one Dept element per row with a FLAG. Deleted and created after comdt: skipped.
        /// Deleted and created at or before comdt: "2". Active and created at or before comdt: "0".
        /// Active and created after comdt: "1". With comdt at T, an active row created at T plus
        /// one hour gets "1", and a deleted one created then is left out.
        /// </summary>
        private void changeDeptXml(DateTime comdt, XmlDocument xmlDoc, DataSet ds)
        {
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                //flag 0:无变化 1:新建 2：被逻辑删除
                string strFlag = string.Empty;
                // Convert.ToDateTime throws on DBNull, so every row passed in needs a creation
                // time.
                DateTime dt = Convert.ToDateTime(dr["F_CREATE_TIME"]);

                if (!dr["F_State"].ToString().Equals("0"))//被逻辑删除
                {
                    // A row both created and deleted after the threshold never existed from the
                    // caller's point of view, so it is left out entirely.
                    if (dt > comdt)
                    {
                        continue;
                    }
                    else
                    {
                        strFlag = "2";
                    }
                }
                else
                {
                    // A creation time exactly equal to comdt counts as existing already and gives
                    // "0".
                    if (dt <= comdt)
                    {
                        strFlag = "0";
                    }
                    else
                    {
                        strFlag = "1";
                    }
                }
                XmlNode xmlNode = xmlDoc.CreateElement("Dept");
                xmlDoc.DocumentElement.AppendChild(xmlNode);
                //创建特性 并赋值        
                XmlAttribute attr = xmlDoc.CreateAttribute("F_ID");
                attr.Value = dr["F_ID"].ToString();
                xmlNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("F_PID");
                attr.Value = dr["F_PID"].ToString();
                xmlNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("F_NAME");
                attr.Value = dr["F_Name"].ToString();
                xmlNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("F_TYPE");
                attr.Value = dr["F_DeptType"].ToString();
                xmlNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("F_ORDER");
                attr.Value = dr["F_ORDER_NUM"].ToString();
                xmlNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("FLAG");
                attr.Value = strFlag;
                xmlNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("PinYin");
                attr.Value = dr["F_PINYIN"] == null ? "" : dr["F_PINYIN"].ToString();
                xmlNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("JianPin");
                attr.Value = dr["F_JIANPIN"] == null ? "" : dr["F_JIANPIN"].ToString();
                xmlNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("OrgId");
                attr.Value = dr["OrgId"].ToString();
                xmlNode.Attributes.Append(attr);
            }

        }
        /// <summary>
        /// 获取有变化的人员
        /// </summary>
        public string GetChangeUsers(string StrDate)
        {
            string currtime = System.DateTime.Now.ToString();
            DateTime dtPara = System.DateTime.Parse(StrDate);

            XmlDocument xmlDoc = new XmlDocument();
            XmlNode userNodes = xmlDoc.CreateElement("Users");
            xmlDoc.AppendChild(userNodes);

            GSqlDataAccess dataService = GSqlDataAccessFactory.GetDataAccess("valrelio_org");
            try
            {
                if (dataService.ConnState == DataBaseConnState.CLOSED)
                    dataService.OpenDatabase();

                // One row per user-department relation updated after the given time, joined to the
                // user's own columns. A user with two relations produces two elements. The
                // embedded \r\n and spaces are just whitespace inside the SQL text.
                string sql = "select  a.F_USER_ID AS F_ID, a.F_DEPT_ID AS F_PID,to_char(a.F_REL_TYPE) as F_REL_TYPE,a.F_CREATE_TIME,b.F_SOURCE_PLATFORM_ID as SPlantId,b.F_SOURCE_USER_ID as SUserId,b.F_ORDER_EXT as POrder, b.F_Name,b.F_CODE,b.F_SEX, b.F_ORDER_NUM,a.F_State,to_char(a.F_IS_LEADER) as IsLeader,b.F_PINYIN as PinYin,b.F_JIANPIN as JianPin FROM T_ORG_USER_REL a \r\n                                inner join T_ORG_USER b on a.F_USER_ID=b.F_USER_ID where  a.F_LAST_UPDATE_TIME>to_date('" + EscapeSql(StrDate) + "','ts')";

                DataSet ds = dataService.SelectDataSet(sql);
                if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                {
                    changeUserXml(dtPara, xmlDoc, ds);

                }

                XmlElement root = xmlDoc.DocumentElement;
                root.SetAttribute("Time", currtime);
            }
            finally
            {
                if (dataService != null)
                {
                    dataService.Dispose();
                }
            }
            return xmlDoc.InnerXml;
        }

        public string GetChangeUsersByTime(string StrBeginTime, string StrEndTime)
        {

            DateTime dtPara = System.DateTime.Parse(StrBeginTime);

            XmlDocument xmlDoc = new XmlDocument();
            XmlNode userNodes = xmlDoc.CreateElement("Users");
            xmlDoc.AppendChild(userNodes);

            using (GSqlDataAccess dataService = GSqlDataAccessFactory.GetDataAccess("valrelio_org"))
            {
                // open database if needed
                if (dataService.ConnState == DataBaseConnState.CLOSED)
                    dataService.OpenDatabase();

                // Uses the same half-open windows on the relation's creation and update times as
                // the department version, with a using block in place of try/finally; both dispose
                // the connection on every exit.
                string sql = "select  a.F_USER_ID AS F_ID, a.F_DEPT_ID AS F_PID,to_char(a.F_REL_TYPE) as F_REL_TYPE,a.F_CREATE_TIME,b.F_SOURCE_PLATFORM_ID as SPlantId,b.F_SOURCE_USER_ID as SUserId,b.F_ORDER_EXT as POrder, b.F_Name,b.F_CODE,b.F_SEX, b.F_ORDER_NUM,a.F_State,to_char(a.F_IS_LEADER) as IsLeader,b.F_PINYIN as PinYin,b.F_JIANPIN as JianPin FROM T_ORG_USER_REL a \r\n                                inner join T_ORG_USER b on a.F_USER_ID=b.F_USER_ID where ((a.F_CREATE_TIME>=to_date('" + EscapeSql(StrBeginTime) + "','ts') and  a.F_CREATE_TIME<to_date('" + EscapeSql(StrEndTime) + "','ts'))or (a.F_LAST_UPDATE_TIME>=to_date('" + EscapeSql(StrBeginTime) + "','ts') and  a.F_LAST_UPDATE_TIME<to_date('" + EscapeSql(StrEndTime) + "','ts')))";

                DataSet ds = dataService.SelectDataSet(sql);
                if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                {
                    changeUserXml(dtPara, xmlDoc, ds);
                }
            }
            return xmlDoc.InnerXml;
        }





        /// <summary>
        /// Applies the same FLAG rules as changeDeptXml, but to the relation row's F_State and
        /// F_CREATE_TIME, so the flag describes the user's membership in that department.
        /// </summary>
        private void changeUserXml(DateTime comdt, XmlDocument xmlDoc, DataSet ds)
        {
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                //flag 0:无变化 1:新建 2：被逻辑删除
                string strFlag = string.Empty;
                DateTime dt = Convert.ToDateTime(dr["F_CREATE_TIME"]);

                if (!dr["F_State"].ToString().Equals("0"))//被逻辑删除
                {
                    if (dt > comdt)
                    {
                        continue;
                    }
                    else
                    {
                        strFlag = "2";
                    }
                }
                else
                {
                    if (dt <= comdt)
                    {
                        strFlag = "0";
                    }
                    else
                    {
                        strFlag = "1";
                    }
                }
                XmlNode userNode = xmlDoc.CreateElement("User");
                xmlDoc.DocumentElement.AppendChild(userNode);
                //创建特性 并赋值        
                XmlAttribute attr = xmlDoc.CreateAttribute("F_ID");
                attr.Value = dr["F_ID"].ToString();
                userNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("F_PID");
                attr.Value = dr["F_PID"].ToString();
                userNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("F_NAME");
                attr.Value = dr["F_Name"].ToString();
                userNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("F_ORDER");
                attr.Value = dr["F_ORDER_NUM"].ToString();
                userNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("FLAG");
                attr.Value = strFlag;
                userNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("F_CODE");
                attr.Value = dr["F_CODE"].ToString();
                userNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("F_SEX");
                attr.Value = dr["F_SEX"].ToString();
                userNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("IsMainRel");
                // IsMainRel carries the F_REL_TYPE text, the same source the org tree uses for its
                // IsMainRel attribute.
                attr.Value = dr["F_REL_TYPE"].ToString();
                userNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("IsLeader");
                attr.Value = dr["IsLeader"].ToString();
                userNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("PinYin");
                attr.Value = dr["PinYin"] == null ? "" : dr["PinYin"].ToString();
                userNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("JianPin");
                attr.Value = dr["JianPin"] == null ? "" : dr["JianPin"].ToString();
                userNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("SPlantId");
                attr.Value = dr["SPlantId"] == null ? "" : dr["SPlantId"].ToString();
                userNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("SUserId");
                attr.Value = dr["SUserId"] == null ? "" : dr["SUserId"].ToString();
                userNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("POrder");
                attr.Value = dr["POrder"] == null ? "" : dr["POrder"].ToString();
                userNode.Attributes.Append(attr);
            }

        }
        /// <summary>
        ///  获取有变化的人员和部门
        /// </summary>
        public string GetChangeDeptsAndUsers(string StrDeptDate, string StrUserDate)
        {
            XmlDocument m_Doc = new XmlDocument();
            // Neither inner result has an XML declaration, so the concatenation parses as one root
            // holding a Depts element and then a Users element. Each feed uses its own date, and
            // LoadXml also checks that the combined text is well formed.
            m_Doc.LoadXml("<DeptsAndUsers>" + GetChangeDepts(StrDeptDate) + GetChangeUsers(StrUserDate) + "</DeptsAndUsers>");
            return m_Doc.InnerXml;
        }

        /// <summary>
        /// Add the node to the tree.
        /// </summary>
        private void AddRoleTreeNode(DataRow dr, XmlNode xnParentNode)
        {
            // type 0 is a role group, 1 a role, and anything else a user, matching the 0/1/2
            // values in the role tree query.
            string strType = dr["type"].ToString();
            string strNodeName = string.Empty;

            if (strType.Equals("0"))
            {
                strNodeName = "RoleGroup";
            }
            else if (strType.Equals("1"))
            {
                strNodeName = "Role";
            }
            else
            {
                strNodeName = "User";
            }

            XmlDocument xdDoc = xnParentNode.OwnerDocument;

            XmlNode xnNewNode = xdDoc.CreateElement(strNodeName);
            xnParentNode.AppendChild(xnNewNode);

            XmlAttribute xaTemp = xdDoc.CreateAttribute("Id");
            xaTemp.Value = dr["FID"].ToString();
            xnNewNode.Attributes.Append(xaTemp);

            // A role group gets separate containers for subgroups and for roles, and both are
            // created even when empty.
            if (strType.Equals("0"))
            {
                XmlAttribute xaName = xdDoc.CreateAttribute("Name");
                xaName.Value = dr["NAME"].ToString();
                xnNewNode.Attributes.Append(xaName);

                XmlNode xnChildGroup = xdDoc.CreateElement("ChildGroups");
                xnNewNode.AppendChild(xnChildGroup);

                XmlNode xnChildRole = xdDoc.CreateElement("ChildRoles");
                xnNewNode.AppendChild(xnChildRole);

                DataRow[] drsChild = dr.GetChildRows("relRoleTree");
                foreach (DataRow drChild in drsChild)
                {
                    // Subgroups go to ChildGroups. Everything else under a group goes to
                    // ChildRoles, including any user row that might point at a group.
                    string strChildType = drChild["type"].ToString();

                    if (strChildType.Equals("0"))
                    {
                        AddRoleTreeNode(drChild, xnChildGroup);
                    }
                    else
                    {
                        AddRoleTreeNode(drChild, xnChildRole);
                    }
                }
            }
            else
            {
                // Roles and users share this branch. Users have no child rows, so they end with an
                // empty ChildUsers element, and their Name is the empty string from the query.
                XmlAttribute xaName = xdDoc.CreateAttribute("Name");
                xaName.Value = dr["NAME"].ToString();
                xnNewNode.Attributes.Append(xaName);

                XmlNode xnChildUser = xdDoc.CreateElement("ChildUsers");
                xnNewNode.AppendChild(xnChildUser);
                DataRow[] drsChild = dr.GetChildRows("relRoleTree");
                foreach (DataRow drChild in drsChild)
                {
                    AddRoleTreeNode(drChild, xnChildUser);
                }
            }

        }
        public string GetRoleTreeXml()
        {
            string currtime = System.DateTime.Now.ToString();

            XmlDocument xmlDoc = new XmlDocument();
            XmlNode orgTreeNode = xmlDoc.CreateElement("OrgTree");
            xmlDoc.AppendChild(orgTreeNode);

            GSqlDataAccess dataService = GSqlDataAccessFactory.GetDataAccess("valrelio_org");
            try
            {
                if (dataService.ConnState == DataBaseConnState.CLOSED)
                    dataService.OpenDatabase();

                string sql;
                // Keys are prefixed 'a' for groups, 'b' for roles and 'c' for member rows. Members
                // point at 'b'+role id, and roles point at 'a'+group id. Only roles with
                // F_AUTH_VALID_ONLY 0 are included, and max(F_ID) per (role, user) keeps one
                // member row per pair, so each user appears at most once under a role.
                sql = "select  CONCAT('a', TO_CHAR(F_ROLE_GROUP_ID)) as RID, F_ROLE_GROUP_ID as FID,CONCAT('a', TO_CHAR(F_PARENT_ROLE_GROUP_ID)) as PID,F_NAME as NAME,0 as type  from T_ORG_ROLE_GROUP where F_STATE=0  union  select CONCAT('b', TO_CHAR(F_ROLE_ID)) as RID, F_ROLE_ID as FID,CONCAT('a', TO_CHAR(F_ROLE_GROUP_ID)) as PID,F_NAME as NAME,1 as type from T_ORG_ROLE  where  F_STATE=0 and  F_AUTH_VALID_ONLY=0 union select CONCAT('c', TO_CHAR(F_ID)) as RID, F_USER_ID as FID,CONCAT('b', TO_CHAR(a.F_ROLE_ID)) as PID,'' as NAME,2 as type from T_ORG_ROLE_CACHE_USER a  inner join T_ORG_ROLE b on a.F_ROLE_ID=b.F_ROLE_ID and  b.F_AUTH_VALID_ONLY=0 and  b.F_STATE=0 and F_ID in (select max(F_ID) from  T_ORG_ROLE_CACHE_USER group by F_ROLE_ID,F_USER_ID)";

                DataSet ds = dataService.SelectDataSet(sql);
                // The relation adds a unique constraint on RID and a foreign key on PID, so a role
                // whose group is inactive (and therefore absent) makes this call throw.
                ds.Relations.Add("relRoleTree", ds.Tables[0].Columns["RID"], ds.Tables[0].Columns["PID"]);

                // Root groups are those whose PID is null. The result sits under an element named
                // OrgTree, the same name GetOrgTreeXml uses.
                DataRow[] drs = ds.Tables[0].Select("(PID is NULL) and (type=0)");
                foreach (DataRow dr in drs)
                {
                    AddRoleTreeNode(dr, orgTreeNode);
                }

                XmlElement root = xmlDoc.DocumentElement;
                root.SetAttribute("RoleGroupTime", currtime);
                // Both attributes hold the same time string, so a caller can track group and role
                // freshness from one snapshot.
                root.SetAttribute("RoleTime", currtime);
            }
            finally
            {
                if (dataService != null)
                {
                    dataService.Dispose();
                }
            }

            return xmlDoc.InnerXml;
        }
        /// <summary>
        /// 获取修改的角色组
        /// </summary>
        public string GetChangeRoleGroups(string StrDate)
        {
            string currtime = System.DateTime.Now.ToString();
            // Parse throws on text it cannot read. The parsed value is the FLAG threshold for
            // changeGroupXml.
            DateTime dtPara = System.DateTime.Parse(StrDate);

            XmlDocument xmlDoc = new XmlDocument();
            XmlNode RoleGroupsNode = xmlDoc.CreateElement("RoleGroups");
            xmlDoc.AppendChild(RoleGroupsNode);

            GSqlDataAccess dataService = GSqlDataAccessFactory.GetDataAccess("valrelio_org");

            try
            {
                if (dataService.ConnState == DataBaseConnState.CLOSED)
                    dataService.OpenDatabase();

                // Includes logically deleted groups updated after the given time, so that
                // deletions can be reported as FLAG "2".
                string sql = "select F_ROLE_GROUP_ID as FID,F_PARENT_ROLE_GROUP_ID as PID,F_NAME as NAME,0 as type, F_STATE,F_CREATE_TIME from T_ORG_ROLE_GROUP  where F_LAST_UPDATE_TIME>to_date('" + EscapeSql(StrDate) + "','ts') ";

                DataSet ds = dataService.SelectDataSet(sql);

                if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                {
                    changeGroupXml(dtPara, xmlDoc, ds);
                }

                XmlElement root = xmlDoc.DocumentElement;
                root.SetAttribute("RoleGroupTime", currtime);
            }
            finally
            {
                if (dataService != null)
                {
                    dataService.Dispose();
                }
            }
            return xmlDoc.InnerXml;
        }


        public string GetChangeRoleGroupsByTime(string StrBeginTime, string StrEndTime)
        {
            DateTime dtPara = System.DateTime.Parse(StrBeginTime);

            XmlDocument xmlDoc = new XmlDocument();
            XmlNode RoleGroupsNode = xmlDoc.CreateElement("RoleGroups");
            xmlDoc.AppendChild(RoleGroupsNode);

            GSqlDataAccess dataService = GSqlDataAccessFactory.GetDataAccess("valrelio_org");
            try
            {
                // open database if needed
                if (dataService.ConnState == DataBaseConnState.CLOSED)
                    dataService.OpenDatabase();

                // Uses the same half-open creation and update windows as the other ByTime feeds,
                // applied to T_ORG_ROLE_GROUP.
                string sql = "select F_ROLE_GROUP_ID as FID,F_PARENT_ROLE_GROUP_ID as PID,F_NAME as NAME,0 as type, F_STATE,F_CREATE_TIME from T_ORG_ROLE_GROUP where  (F_CREATE_TIME>=to_date('" + EscapeSql(StrBeginTime) + "','ts') and  F_CREATE_TIME<to_date('" + EscapeSql(StrEndTime) + "','ts'))or  (F_LAST_UPDATE_TIME>=to_date('" + EscapeSql(StrBeginTime) + "','ts') and  F_LAST_UPDATE_TIME<to_date('" + EscapeSql(StrEndTime) + "','ts')) ";

                DataSet ds = dataService.SelectDataSet(sql);

                if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                {
                    changeGroupXml(dtPara, xmlDoc, ds);
                }


            }
            finally
            {
                if (dataService != null)
                {
                    dataService.Dispose();
                }
            }
            return xmlDoc.InnerXml;
        }




        /// <summary>
        /// Applies the same FLAG rules as the department and user helpers, with RoleGroup elements
        /// carrying only id, parent id, name and flag.
        /// </summary>
        private void changeGroupXml(DateTime comdt, XmlDocument xmlDoc, DataSet ds)
        {
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                //flag 0:无变化 1:新建 2：被逻辑删除
                string strFlag = string.Empty;
                DateTime dt = Convert.ToDateTime(dr["F_CREATE_TIME"]);
                if (!dr["F_State"].ToString().Equals("0"))//被逻辑删除
                {
                    if (dt > comdt)
                    {
                        continue;
                    }
                    else
                    {
                        strFlag = "2";
                    }
                }
                else if (dt <= comdt)
                {
                    strFlag = "0";//无变化
                }
                else
                {
                    strFlag = "1";//新建
                }


                XmlNode xmlNode = xmlDoc.CreateElement("RoleGroup");
                xmlDoc.DocumentElement.AppendChild(xmlNode);
                //创建特性 并赋值        
                XmlAttribute attr = xmlDoc.CreateAttribute("F_ID");
                // The query names these columns FID, PID, NAME and F_STATE. DataRow lookups by
                // name fall back to a case-insensitive match, so "Name" and "F_State" still find
                // them.
                attr.Value = dr["FID"].ToString();
                xmlNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("F_PID");
                attr.Value = dr["PID"].ToString();
                xmlNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("F_NAME");
                attr.Value = dr["Name"].ToString();
                xmlNode.Attributes.Append(attr);

                attr = xmlDoc.CreateAttribute("FLAG");
                attr.Value = strFlag;
                xmlNode.Attributes.Append(attr);


            }

        }

        /// <summary>
        /// Add the node to the tree.
        /// </summary>
        private void AddRoleChangeTreeNode(DataRow dr, XmlNode xnParentNode, DateTime comdt)
        {
            // The callers pass only role rows (type 1), and AddRoleTreeNode handles their member
            // rows, so the User path here is not reached from those callers.
            bool isRole = dr["type"].ToString() == "1";

            XmlDocument xdDoc = xnParentNode.OwnerDocument;

            XmlNode xnNewNode = xdDoc.CreateElement(isRole ? "Role" : "User");
            xnParentNode.AppendChild(xnNewNode);

            //创建特性 并赋值        
            XmlAttribute xaTemp = xdDoc.CreateAttribute("Id");
            xaTemp.Value = dr["FID"].ToString();
            xnNewNode.Attributes.Append(xaTemp);
            //为Role添加F_ID 和FLAG
            if (isRole)
            {
                XmlAttribute xaName = xdDoc.CreateAttribute("Name");
                xaName.Value = dr["NAME"].ToString();
                xnNewNode.Attributes.Append(xaName);

                xaName = xdDoc.CreateAttribute("F_ID");
                // F_ID here is the role's F_ROLE_GROUP_ID, renamed in the change query.
                xaName.Value = dr["F_ID"].ToString();
                xnNewNode.Attributes.Append(xaName);

                //flag 0:无变化 1:新建 2：被逻辑删除
                string strFlag = string.Empty;
                DateTime dt;
                // Unlike the group helper, this one marks a deleted role "2" without checking its
                // creation time, because the callers already skip deleted roles created after the
                // threshold.
                if (!dr["F_State"].ToString().Equals("0"))//被逻辑删除
                {
                    strFlag = "2";
                }
                else
                {
                    // The creation time is read only for active roles. Member rows, whose
                    // F_CREATE_TIME is null, never reach this conversion.
                    dt = Convert.ToDateTime(dr["F_CREATE_TIME"]);
                    if (dt <= comdt)
                    {
                        strFlag = "0";//无变化
                    }
                    else
                    {
                        strFlag = "1";//新建
                    }
                }
                xaName = xdDoc.CreateAttribute("FLAG");
                xaName.Value = strFlag;
                xnNewNode.Attributes.Append(xaName);

                XmlNode xnChildUser = xdDoc.CreateElement("ChildUsers");
                xnNewNode.AppendChild(xnChildUser);

                DataRow[] drsChild = dr.GetChildRows("relRoleTree");
                foreach (DataRow drChild in drsChild)
                {
                    // Member rows have type 2, so AddRoleTreeNode writes each one as a User
                    // element with an Id, an empty Name and an empty ChildUsers element.
                    AddRoleTreeNode(drChild, xnChildUser);
                }
            }
        }
        /// <summary>
        /// 获取修改的角色
        /// </summary>
        public string GetChangeRoles(string StrDate)
        {
            string currtime = System.DateTime.Now.ToString();
            DateTime dtPara = System.DateTime.Parse(StrDate);

            XmlDocument xmlDoc = new XmlDocument();
            XmlNode RolesNode = xmlDoc.CreateElement("Roles");
            xmlDoc.AppendChild(RolesNode);

            GSqlDataAccess dataService = GSqlDataAccessFactory.GetDataAccess("valrelio_org");
            try
            {
                if (dataService.ConnState == DataBaseConnState.CLOSED)
                    dataService.OpenDatabase();

                string sql;
                // Roles are keyed 'a'+role id with a null PID; members are keyed 'b'+F_ID and
                // point at their role. Members are listed only for roles updated after the given
                // time, and their F_State '3' and null creation time are placeholders that the
                // role-only loop never reads.
                sql = "select CONCAT('a', TO_CHAR(F_ROLE_ID)) as RID, F_ROLE_ID as FID,null as PID,F_NAME as NAME,1 as type,to_char(F_State) as F_State,F_CREATE_TIME,F_ROLE_GROUP_ID as F_ID from T_ORG_ROLE  where F_LAST_UPDATE_TIME>to_date('" + EscapeSql(StrDate) + "','ts') and  F_AUTH_VALID_ONLY=0 union select CONCAT('b', TO_CHAR(F_ID)) as RID, F_USER_ID as FID,CONCAT('a', TO_CHAR(a.F_ROLE_ID)) as PID,'' as NAME,2 as type,'3' as F_State,null as F_CREATE_TIME,0 as F_ID  from T_ORG_ROLE_CACHE_USER a inner join T_ORG_ROLE b on a.F_ROLE_ID=b.F_ROLE_ID where b.F_LAST_UPDATE_TIME>to_date('" + EscapeSql(StrDate) + "','ts') and  b.F_AUTH_VALID_ONLY=0 and F_ID in (select max(F_ID) from T_ORG_ROLE_CACHE_USER group by  F_ROLE_ID,F_USER_ID)";

                DataSet ds = dataService.SelectDataSet(sql);

                // The relation's unique constraint on RID and foreign key on PID require every
                // member row's role to appear in the same result, which the join conditions ensure
                // here.
                ds.Relations.Add("relRoleTree", ds.Tables[0].Columns["RID"], ds.Tables[0].Columns["PID"]);

                // Selects only role rows as roots. Member rows are reached through the relation
                // and are never iterated here.
                DataRow[] drs = ds.Tables[0].Select("(PID is NULL) and (type=1)");//岗位不显示
                foreach (DataRow dr in drs)
                {
                    //flag 0:无变化 1:新建 2：被逻辑删除
                    if (!dr["F_State"].ToString().Equals("0"))//被逻辑删除
                    {
                        // Checked before the node is added: a role deleted and also created after
                        // the threshold is left out, matching the skip rule in the other helpers.
                        DateTime dt = Convert.ToDateTime(dr["F_CREATE_TIME"]);
                        if (dt > dtPara)
                        {
                            continue;
                        }
                    }
                    // Roles go directly under Roles, with no group level, unlike GetRoleTreeXml.
                    AddRoleChangeTreeNode(dr, RolesNode, dtPara);
                }

                XmlElement root = xmlDoc.DocumentElement;
                root.SetAttribute("RoleTime", currtime);
            }
            finally
            {
                if (dataService != null)
                {
                    dataService.Dispose();
                }
            }
            return xmlDoc.InnerXml;
        }

        public string GetChangeRolesByTime(string StrBeginTime, string StrEndTime)
        {
            DateTime dtPara = System.DateTime.Parse(StrBeginTime);

            XmlDocument xmlDoc = new XmlDocument();
            XmlNode RolesNode = xmlDoc.CreateElement("Roles");
            xmlDoc.AppendChild(RolesNode);

            GSqlDataAccess dataService = GSqlDataAccessFactory.GetDataAccess("valrelio_org");
            try
            {
                // open database if needed
                if (dataService.ConnState == DataBaseConnState.CLOSED)
                    dataService.OpenDatabase();

                string sql;
                // Applies the half-open creation and update windows to the role itself, and to the
                // role again in the member half, so members are listed for every role that changed
                // in the window.
                sql = "select CONCAT('a', TO_CHAR(F_ROLE_ID)) as RID, F_ROLE_ID as FID,null as PID,F_NAME as NAME,1 as type,to_char(F_State) as F_State,F_CREATE_TIME,F_ROLE_GROUP_ID as F_ID from T_ORG_ROLE  where ((F_CREATE_TIME>=to_date('" + EscapeSql(StrBeginTime) + "','ts') and F_CREATE_TIME<to_date('" + EscapeSql(StrEndTime) + "','ts'))or(F_LAST_UPDATE_TIME>=to_date('" + EscapeSql(StrBeginTime) + "','ts') and F_LAST_UPDATE_TIME<to_date('" + EscapeSql(StrEndTime) + "','ts'))) and  F_AUTH_VALID_ONLY=0 union  select CONCAT('b', TO_CHAR(F_ID)) as RID, F_USER_ID as FID,CONCAT('a', TO_CHAR(a.F_ROLE_ID)) as PID,'' as NAME,2 as type,'3' as F_State,null as F_CREATE_TIME,0 as F_ID  from T_ORG_ROLE_CACHE_USER a inner join T_ORG_ROLE b on a.F_ROLE_ID=b.F_ROLE_ID where ((b.F_CREATE_TIME>=to_date('" + EscapeSql(StrBeginTime) + "','ts') and b.F_CREATE_TIME<to_date('" + EscapeSql(StrEndTime) + "','ts'))or(b.F_LAST_UPDATE_TIME>=to_date('" + EscapeSql(StrBeginTime) + "','ts') and b.F_LAST_UPDATE_TIME<to_date('" + EscapeSql(StrEndTime) + "','ts')))  and  b.F_AUTH_VALID_ONLY=0 and F_ID in (select max(F_ID) from T_ORG_ROLE_CACHE_USER group by F_ROLE_ID,F_USER_ID)";

                DataSet ds = dataService.SelectDataSet(sql);

                ds.Relations.Add("relRoleTree", ds.Tables[0].Columns["RID"], ds.Tables[0].Columns["PID"]);

                // The begin time is the FLAG threshold, as in the other ByTime feeds.
                DataRow[] drs = ds.Tables[0].Select("(PID is NULL) and (type=1)");//岗位不显示
                foreach (DataRow dr in drs)
                {
                    //flag 0:无变化 1:新建 2：被逻辑删除
                    if (!dr["F_State"].ToString().Equals("0"))//被逻辑删除
                    {
                        DateTime dt = Convert.ToDateTime(dr["F_CREATE_TIME"]);
                        if (dt > dtPara)
                        {
                            continue;
                        }
                    }
                    AddRoleChangeTreeNode(dr, RolesNode, dtPara);
                }

            }
            finally
            {
                if (dataService != null)
                {
                    dataService.Dispose();
                }
            }
            return xmlDoc.InnerXml;
        }


        /// <summary>
        /// 获取角色组及角色
        /// </summary>
        public string GetChangeRoleGroupAndRoles(string StrRoleGroupDate, string StrRoleDate)
        {
            XmlDocument m_Doc = new XmlDocument();
            // Wraps a RoleGroups element and a Roles element under one root, each fetched with its
            // own date. The combined text parses because neither part has an XML declaration.
            m_Doc.LoadXml("<RoleGroupAndRoles>" + GetChangeRoleGroups(StrRoleGroupDate) + GetChangeRoles(StrRoleDate) + "</RoleGroupAndRoles>");
            XmlElement root = m_Doc.DocumentElement;
            // The outer Time is taken after both inner feeds have run, so it is at least as late
            // as their RoleGroupTime and RoleTime values.
            root.SetAttribute("Time", System.DateTime.Now.ToString());
            return m_Doc.InnerXml;
        }

        /// <summary>
        /// 获取服务器当前时间
        /// </summary>
        public string GetCurrentTime()
        {
            // Uses a 24-hour clock with zero padding, so 3 pm prints its hour as 15; the ':' in
            // the pattern is replaced by the current culture's time separator.
            return System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 获取行政视图类型
        /// </summary>
        public string GetOrgViewType()
        {
            XmlDocument m_Doc = new XmlDocument();
            XmlNode OrgViewType = m_Doc.CreateElement("OrgViewType");
            m_Doc.AppendChild(OrgViewType);
            using (GSqlDataAccess dataService = GSqlDataAccessFactory.GetDataAccess("valrelio_org"))
            {
                // open database if needed
                if (dataService.ConnState == DataBaseConnState.CLOSED)
                    dataService.OpenDatabase();

                // Lists every row of T_ORG_VIEW_TYPE with no state filter.
                string sql = "select F_ID,F_VALUE,F_CODE from T_ORG_VIEW_TYPE ";

                DataSet ds = dataService.SelectDataSet(sql);
                if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        XmlNode xmlNode = m_Doc.CreateElement("ViewType");
                        m_Doc.DocumentElement.AppendChild(xmlNode);
                        //创建特性 并赋值        
                        XmlAttribute attr = m_Doc.CreateAttribute("Id");
                        attr.Value = dr["F_ID"].ToString();
                        xmlNode.Attributes.Append(attr);

                        attr = m_Doc.CreateAttribute("Name");
                        attr.Value = dr["F_VALUE"].ToString();
                        xmlNode.Attributes.Append(attr);

                        attr = m_Doc.CreateAttribute("Code");
                        attr.Value = dr["F_CODE"].ToString();
                        xmlNode.Attributes.Append(attr);
                    }
                }
            }
            return m_Doc.InnerXml;
        }

        /// <summary>
        /// 获取行政单位
        /// </summary>
        public string GetOrgUnit()
        {
            XmlDocument m_Doc = new XmlDocument();
            XmlNode OrgUnits = m_Doc.CreateElement("OrgUnits");
            m_Doc.AppendChild(OrgUnits);
            using (GSqlDataAccess dataService = GSqlDataAccessFactory.GetDataAccess("valrelio_org"))
            {
                // open database if needed
                if (dataService.ConnState == DataBaseConnState.CLOSED)
                    dataService.OpenDatabase();

                // An active dept group appears only if it has at least one top-level department
                // (F_PARENT_NODE_ID null), and DISTINCT collapses a group with several top-level
                // departments into one row.
                string sql = "SELECT distinct a.F_DEPT_GROUP_ID,to_char(a.F_IS_MAP_ORG) as IsMapOrg,a.F_SOURCE_ORG_ID,a.F_SOURCE_PLATFORM_ID,a.F_VIEW_TYPE_ID FROM  T_ORG_DEPT_GROUP a inner join T_ORG_DEPT b on a.F_DEPT_GROUP_ID=b.F_DEPT_GROUP_ID and a.F_STATE=0 and b.F_PARENT_NODE_ID is null ";

                DataSet ds = dataService.SelectDataSet(sql);
                if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        XmlNode xmlNode = m_Doc.CreateElement("Org");
                        m_Doc.DocumentElement.AppendChild(xmlNode);
                        //创建特性 并赋值        
                        XmlAttribute attr = m_Doc.CreateAttribute("Id");
                        attr.Value = dr["F_DEPT_GROUP_ID"].ToString();
                        xmlNode.Attributes.Append(attr);

                        attr = m_Doc.CreateAttribute("IsMapOrg");
                        attr.Value = dr["IsMapOrg"].ToString();
                        xmlNode.Attributes.Append(attr);

                        attr = m_Doc.CreateAttribute("SourceOrgId");
                        // The DataRow indexer returns DBNull, not null, for database nulls, and
                        // DBNull.ToString() is empty, so null source columns become empty
                        // attributes.
                        attr.Value = dr["F_SOURCE_ORG_ID"] == null ? "" : dr["F_SOURCE_ORG_ID"].ToString();
                        xmlNode.Attributes.Append(attr);

                        attr = m_Doc.CreateAttribute("SourcePlantId");
                        attr.Value = dr["F_SOURCE_PLATFORM_ID"] == null ? "" : dr["F_SOURCE_PLATFORM_ID"].ToString();
                        xmlNode.Attributes.Append(attr);

                        attr = m_Doc.CreateAttribute("ViewType");
                        attr.Value = dr["F_VIEW_TYPE_ID"].ToString();
                        xmlNode.Attributes.Append(attr);
                    }
                }
            }
            return m_Doc.InnerXml;

        }

        /// <summary>
        /// 获取有变化的行政单位
        /// </summary>
        public string GetChangeOrgUnit(string strDate)
        {
            string currtime = System.DateTime.Now.ToString();
            // Parse throws on text it cannot read, before the connection is taken. The parsed
            // value is not used for flags here, since units carry no FLAG.
            DateTime dtPara = System.DateTime.Parse(strDate);

            XmlDocument xmlDoc = new XmlDocument();
            XmlNode OrgUnitsNode = xmlDoc.CreateElement("OrgUnits");
            xmlDoc.AppendChild(OrgUnitsNode);

            GSqlDataAccess dataService = GSqlDataAccessFactory.GetDataAccess("valrelio_org");
            try
            {
                if (dataService.ConnState == DataBaseConnState.CLOSED)
                    dataService.OpenDatabase();

                // A unit counts as changed when one of its top-level departments was updated after
                // the given time. Updates to deeper departments do not list the unit.
                string sql = "SELECT distinct a.F_DEPT_GROUP_ID,to_char(a.F_IS_MAP_ORG) as IsMapOrg,a.F_SOURCE_ORG_ID,a.F_SOURCE_PLATFORM_ID,a.F_VIEW_TYPE_ID FROM  T_ORG_DEPT_GROUP a inner join T_ORG_DEPT b on a.F_DEPT_GROUP_ID=b.F_DEPT_GROUP_ID and a.F_STATE=0 and b.F_PARENT_NODE_ID is null and b.F_LAST_UPDATE_TIME>to_date('" + EscapeSql(strDate) + "','ts') ";

                DataSet ds = dataService.SelectDataSet(sql);
                if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {

                        XmlNode xmlNode = xmlDoc.CreateElement("Org");
                        xmlDoc.DocumentElement.AppendChild(xmlNode);
                        //创建特性 并赋值        
                        XmlAttribute attr = xmlDoc.CreateAttribute("Id");
                        attr.Value = dr["F_DEPT_GROUP_ID"].ToString();
                        xmlNode.Attributes.Append(attr);

                        attr = xmlDoc.CreateAttribute("IsMapOrg");
                        attr.Value = dr["IsMapOrg"].ToString();
                        xmlNode.Attributes.Append(attr);

                        attr = xmlDoc.CreateAttribute("SourceOrgId");
                        attr.Value = dr["F_SOURCE_ORG_ID"] == null ? "" : dr["F_SOURCE_ORG_ID"].ToString();
                        xmlNode.Attributes.Append(attr);

                        attr = xmlDoc.CreateAttribute("SourcePlantId");
                        attr.Value = dr["F_SOURCE_PLATFORM_ID"] == null ? "" : dr["F_SOURCE_PLATFORM_ID"].ToString();
                        xmlNode.Attributes.Append(attr);

                        attr = xmlDoc.CreateAttribute("ViewType");
                        attr.Value = dr["F_VIEW_TYPE_ID"].ToString();
                        xmlNode.Attributes.Append(attr);
                    }
                }
                XmlElement root = xmlDoc.DocumentElement;
                root.SetAttribute("Time", currtime);
            }
            finally
            {
                if (dataService != null)
                {
                    dataService.Dispose();
                }
            }
            return xmlDoc.InnerXml;
        }

        public string GetChangeOrgUnitByTime(string strBeginDate, string strEndDate)
        {
            DateTime dtPara = System.DateTime.Parse(strBeginDate);

            XmlDocument xmlDoc = new XmlDocument();
            XmlNode OrgUnitsNode = xmlDoc.CreateElement("OrgUnits");
            xmlDoc.AppendChild(OrgUnitsNode);

            using (GSqlDataAccess dataService = GSqlDataAccessFactory.GetDataAccess("valrelio_org"))
            {
                // open database if needed
                if (dataService.ConnState == DataBaseConnState.CLOSED)
                    dataService.OpenDatabase();

                // Uses the same top-level rule with a half-open update window. Creation time is
                // not considered here.
                string sql = "SELECT distinct a.F_DEPT_GROUP_ID,to_char(a.F_IS_MAP_ORG) as IsMapOrg,a.F_SOURCE_ORG_ID,a.F_SOURCE_PLATFORM_ID,a.F_VIEW_TYPE_ID FROM  T_ORG_DEPT_GROUP a inner join T_ORG_DEPT b on a.F_DEPT_GROUP_ID=b.F_DEPT_GROUP_ID and a.F_STATE=0 and b.F_PARENT_NODE_ID is null and b.F_LAST_UPDATE_TIME>=to_date('" + EscapeSql(strBeginDate) + "','ts')  and b.F_LAST_UPDATE_TIME<to_date('" + EscapeSql(strEndDate) + "','ts') ";

                DataSet ds = dataService.SelectDataSet(sql);
                if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        XmlNode xmlNode = xmlDoc.CreateElement("Org");
                        xmlDoc.DocumentElement.AppendChild(xmlNode);
                        //创建特性 并赋值        
                        XmlAttribute attr = xmlDoc.CreateAttribute("Id");
                        attr.Value = dr["F_DEPT_GROUP_ID"].ToString();
                        xmlNode.Attributes.Append(attr);

                        attr = xmlDoc.CreateAttribute("IsMapOrg");
                        attr.Value = dr["IsMapOrg"].ToString();
                        xmlNode.Attributes.Append(attr);

                        attr = xmlDoc.CreateAttribute("SourceOrgId");
                        attr.Value = dr["F_SOURCE_ORG_ID"] == null ? "" : dr["F_SOURCE_ORG_ID"].ToString();
                        xmlNode.Attributes.Append(attr);

                        attr = xmlDoc.CreateAttribute("SourcePlantId");
                        attr.Value = dr["F_SOURCE_PLATFORM_ID"] == null ? "" : dr["F_SOURCE_PLATFORM_ID"].ToString();
                        xmlNode.Attributes.Append(attr);

                        attr = xmlDoc.CreateAttribute("ViewType");
                        attr.Value = dr["F_VIEW_TYPE_ID"].ToString();
                        xmlNode.Attributes.Append(attr);
                    }
                }
            }
            return xmlDoc.InnerXml;
        }


        /// <summary>
        /// geps数据抽取服务调用接口
        /// </summary>
        public string GetDeptXml4GEPS()
        {
            // Builds the envelope ReturnData / XML / NewDataSet, with one Table element per row
            // and one child element per column.
            XmlDocument m_Doc = new XmlDocument();
            XmlNode returnData = m_Doc.CreateElement("ReturnData");
            m_Doc.AppendChild(returnData);
            XmlNode nodeXml = m_Doc.CreateElement("XML");
            returnData.AppendChild(nodeXml);
            XmlNode nodeData = m_Doc.CreateElement("NewDataSet");
            nodeXml.AppendChild(nodeData);
            XmlNode nodeResult = m_Doc.CreateElement("Result");
            // Result starts as "ok" and is appended only after the try block, so it always follows
            // the data. A partial row list can precede an error text if an exception occurs
            // partway through the loop.
            nodeResult.InnerText = "ok";
            try
            {
                using (GSqlDataAccess dataService = GSqlDataAccessFactory.GetDataAccess("valrelio_org"))
                {
                    // open database if needed
                    if (dataService.ConnState == DataBaseConnState.CLOSED)
                        dataService.OpenDatabase();

                    string sql = "SELECT a.F_DEPT_ID,a.F_PARENT_NODE_ID,a.F_CODE,a.F_NAME,a.F_ORDER_NUM,a.F_NODE_TYPE,b.F_SOURCE_PLATFORM_ID FROM T_ORG_DEPT a inner join T_ORG_DEPT_GROUP b on a.F_DEPT_GROUP_ID=b.F_DEPT_GROUP_ID where a.F_STATE=0 ";

                    DataSet ds = dataService.SelectDataSet(sql);
                    if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            XmlNode nodeTable = m_Doc.CreateElement("Table");
                            nodeData.AppendChild(nodeTable);

                            XmlNode nodeSub = m_Doc.CreateElement("DEP_ID");
                            nodeSub.InnerText = dr["F_DEPT_ID"].ToString();
                            nodeTable.AppendChild(nodeSub);
                            nodeSub = m_Doc.CreateElement("DEP_PARENT_ID");
                            //如果为空，则将本身填入
                            nodeSub.InnerText = dr["F_PARENT_NODE_ID"] is DBNull ? dr["F_DEPT_ID"].ToString() : dr["F_PARENT_NODE_ID"].ToString();
                            nodeTable.AppendChild(nodeSub);
                            nodeSub = m_Doc.CreateElement("DEP_CODE");
                            nodeSub.InnerText = dr["F_CODE"].ToString();
                            nodeTable.AppendChild(nodeSub);
                            nodeSub = m_Doc.CreateElement("DEP_NAME");
                            nodeSub.InnerText = dr["F_NAME"].ToString();
                            nodeTable.AppendChild(nodeSub);
                            nodeSub = m_Doc.CreateElement("DEP_ORDER");
                            nodeSub.InnerText = dr["F_ORDER_NUM"].ToString();
                            nodeTable.AppendChild(nodeSub);
                            nodeSub = m_Doc.CreateElement("DEP_TYPE");
                            nodeSub.InnerText = dr["F_NODE_TYPE"].ToString();
                            nodeTable.AppendChild(nodeSub);
                            nodeSub = m_Doc.CreateElement("DEP_PLATFORMID");
                            // Departments whose group has no source platform get -1.
                            nodeSub.InnerText = dr["F_SOURCE_PLATFORM_ID"] is DBNull ? "-1" : dr["F_SOURCE_PLATFORM_ID"].ToString();
                            nodeTable.AppendChild(nodeSub);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, from the connection, the query or a row, is reported as the full
                // exception text in Result and not thrown to the caller.
                nodeResult.InnerText = ex.ToString();
            }
            returnData.AppendChild(nodeResult);
            XmlNode nodeMaxServerID = m_Doc.CreateElement("LastServerID");
            // LastServerID is written as the fixed value 0 in every response.
            nodeMaxServerID.InnerText = "0";
            returnData.AppendChild(nodeMaxServerID);
            return m_Doc.InnerXml;

        }


        /// <summary>
        /// geps数据抽取服务调用接口
        /// </summary>
        public string GetUserXml4GEPS()
        {
            XmlDocument m_Doc = new XmlDocument();
            XmlNode returnData = m_Doc.CreateElement("ReturnData");
            m_Doc.AppendChild(returnData);
            XmlNode nodeXml = m_Doc.CreateElement("XML");
            returnData.AppendChild(nodeXml);
            XmlNode nodeData = m_Doc.CreateElement("NewDataSet");
            nodeXml.AppendChild(nodeData);
            XmlNode nodeResult = m_Doc.CreateElement("Result");
            nodeResult.InnerText = "ok";
            try
            {
                using (GSqlDataAccess dataService = GSqlDataAccessFactory.GetDataAccess("valrelio_org"))
                {
                    // open database if needed
                    if (dataService.ConnState == DataBaseConnState.CLOSED)
                        dataService.OpenDatabase();

                    // Returns every active user with its password hash, contact fields and source
                    // platform. Users are not filtered by relation.
                    string sql = "SELECT F_USER_ID,F_CODE,F_NAME,F_DEPT_ID,F_ORDER_NUM,F_SEX,F_PWD_MD5,F_EMAIL,F_MOBILE_PHONE,F_STATE,F_SOURCE_PLATFORM_ID FROM T_ORG_USER where F_STATE=0 ";

                    DataSet ds = dataService.SelectDataSet(sql);
                    if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            XmlNode nodeTable = m_Doc.CreateElement("Table");
                            nodeData.AppendChild(nodeTable);
                            XmlNode nodeSub = m_Doc.CreateElement("USR_ID");
                            nodeSub.InnerText = dr["F_USER_ID"].ToString();
                            nodeTable.AppendChild(nodeSub);
                            nodeSub = m_Doc.CreateElement("USR_CODE");
                            nodeSub.InnerText = dr["F_CODE"].ToString();
                            nodeTable.AppendChild(nodeSub);
                            nodeSub = m_Doc.CreateElement("USR_NAME");
                            nodeSub.InnerText = dr["F_NAME"].ToString();
                            nodeTable.AppendChild(nodeSub);
                            nodeSub = m_Doc.CreateElement("USR_DEP_ID");
                            nodeSub.InnerText = dr["F_DEPT_ID"].ToString();
                            nodeTable.AppendChild(nodeSub);
                            nodeSub = m_Doc.CreateElement("USR_ORDER");
                            nodeSub.InnerText = dr["F_ORDER_NUM"].ToString();
                            nodeTable.AppendChild(nodeSub);
                            nodeSub = m_Doc.CreateElement("USR_SEX");
                            // F_SEX "0" maps to the first label; every other value, including an
                            // empty one, maps to the second.
                            nodeSub.InnerText = dr["F_SEX"].ToString().Equals("0") ? "男" : "女";
                            nodeTable.AppendChild(nodeSub);
                            nodeSub = m_Doc.CreateElement("USR_MOBILE");
                            nodeSub.InnerText = dr["F_MOBILE_PHONE"].ToString();
                            nodeTable.AppendChild(nodeSub);
                            nodeSub = m_Doc.CreateElement("USR_OFFICE_EMAIL");
                            nodeSub.InnerText = dr["F_EMAIL"].ToString();
                            nodeTable.AppendChild(nodeSub);
                            nodeSub = m_Doc.CreateElement("USR_STATUS");
                            nodeSub.InnerText = dr["F_STATE"].ToString();
                            nodeTable.AppendChild(nodeSub);
                            nodeSub = m_Doc.CreateElement("USR_PWDMD5");
                            nodeSub.InnerText = dr["F_PWD_MD5"].ToString();
                            nodeTable.AppendChild(nodeSub);
                            nodeSub = m_Doc.CreateElement("USR_PLATFORMID");
                            // Users with no source platform get -1, the same default the
                            // department export uses.
                            nodeSub.InnerText = dr["F_SOURCE_PLATFORM_ID"] is DBNull ? "-1" : dr["F_SOURCE_PLATFORM_ID"].ToString();
                            nodeTable.AppendChild(nodeSub);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                nodeResult.InnerText = ex.ToString();
            }
            returnData.AppendChild(nodeResult);
            XmlNode nodeMaxServerID = m_Doc.CreateElement("LastServerID");
            nodeMaxServerID.InnerText = "0";
            returnData.AppendChild(nodeMaxServerID);
            return m_Doc.InnerXml;

        }


        /// <summary>
        /// geps数据抽取服务调用接口
        /// </summary>
        public string GetUserRelXml4GEPS()
        {
            XmlDocument m_Doc = new XmlDocument();
            XmlNode returnData = m_Doc.CreateElement("ReturnData");
            m_Doc.AppendChild(returnData);
            XmlNode nodeXml = m_Doc.CreateElement("XML");
            returnData.AppendChild(nodeXml);
            XmlNode nodeData = m_Doc.CreateElement("NewDataSet");
            nodeXml.AppendChild(nodeData);
            XmlNode nodeResult = m_Doc.CreateElement("Result");
            nodeResult.InnerText = "ok";
            try
            {
                using (GSqlDataAccess dataService = GSqlDataAccessFactory.GetDataAccess("valrelio_org"))
                {
                    // open database if needed
                    if (dataService.ConnState == DataBaseConnState.CLOSED)
                        dataService.OpenDatabase();

                    // Lists every active relation of an active user, including non-main and post
                    // relations, with the raw flag values.
                    string sql = "SELECT a.F_USER_ID,a.F_DEPT_ID,a.F_IS_MAIN_REL,a.F_REL_TYPE from T_ORG_USER_REL a inner join T_ORG_USER b on a.F_USER_ID=b.F_USER_ID where a.F_STATE=0 and  b.F_STATE=0 ";

                    DataSet ds = dataService.SelectDataSet(sql);
                    if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            XmlNode nodeTable = m_Doc.CreateElement("Table");
                            nodeData.AppendChild(nodeTable);
                            XmlNode nodeSub = m_Doc.CreateElement("DEPM_DEP_ID");
                            nodeSub.InnerText = dr["F_DEPT_ID"].ToString();
                            nodeTable.AppendChild(nodeSub);
                            nodeSub = m_Doc.CreateElement("DEPM_USR_ID");
                            nodeSub.InnerText = dr["F_USER_ID"].ToString();
                            nodeTable.AppendChild(nodeSub);
                            nodeSub = m_Doc.CreateElement("DEPM_MAINREL");
                            // The flag values are copied as text without translation, so consumers
                            // receive the database codes unchanged.
                            nodeSub.InnerText = dr["F_IS_MAIN_REL"].ToString();
                            nodeTable.AppendChild(nodeSub);
                            nodeSub = m_Doc.CreateElement("DEPM_RELTYPE");
                            nodeSub.InnerText = dr["F_REL_TYPE"].ToString();
                            nodeTable.AppendChild(nodeSub);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                nodeResult.InnerText = ex.ToString();
            }
            returnData.AppendChild(nodeResult);
            XmlNode nodeMaxServerID = m_Doc.CreateElement("LastServerID");
            nodeMaxServerID.InnerText = "0";
            returnData.AppendChild(nodeMaxServerID);
            return m_Doc.InnerXml;

        }
    }
}
