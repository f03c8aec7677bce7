/*
 * Answers organization queries by building SQL for the organization data source and turning the
 * rows it reads into OrgObject paths. Inputs are ';'-separated IDs that DoParse groups by suffix.
 * DoInOrg and DoDeptIds turn those IDs into SQL conditions or department IDs, and DoPersons reads
 * active user-department relations. DoDepts resolves each department's F_FULL_DEPT_ID chain into
 * the full ID and full name that department, post and person paths are built on. Nothing is
 * cached, so each call runs its queries again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

using VALRELIO.Runtime.DataService;
using VALRELIO.Workflow.Common;

namespace VALRELIO.Workflow.Orgs
{
    /// <summary>
    /// 组织服务：读数据源 valrelio_org 的组织表。全ID和全名称都是路径：
    /// 部门和岗位 "/1.D/2.D"（按 F_FULL_DEPT_ID），人员 "/1.D/2.D/11.S"（按人员所在的部门或岗位，每个关系一个），
    /// 作为执行者的岗位 "/1.D/2.D/3.P"，角色 "/41.R"，单位（部门组）"/1.O"（名称为其根部门的名称）。
    /// 参数中的多个ID以 ';' 分隔，可以是全ID也可以只是ID。
    /// </summary>
    public class OrgService : IOrgService
    {
        private const string DataSource = "valrelio_org";

        /// <summary>
        /// {0} takes a condition on the aliases r, u or d. Only relations, users and departments
        /// with F_STATE 0 are returned, ordered by the user's F_ORDER_NUM and then with main
        /// relations first.
        /// </summary>
        private const string PersonSql = "select r.F_USER_ID, u.F_NAME, r.F_DEPT_ID from T_ORG_USER_REL r" +
            " inner join T_ORG_USER u on u.F_USER_ID = r.F_USER_ID and u.F_STATE = 0" +
            " inner join T_ORG_DEPT d on d.F_DEPT_ID = r.F_DEPT_ID and d.F_STATE = 0" +
            " where r.F_STATE = 0 and {0} order by u.F_ORDER_NUM, r.F_IS_MAIN_REL desc, r.F_USER_REL_ID";

        #region helpers

        private static DataTable DoSelect(string sql)
        {
            // Each query opens and disposes its own data access, and only the first table of the
            // result is read.
            using (GSqlDataAccess access = GSqlDataAccessFactory.GetDataAccess(DataSource))
            {
                return access.SelectDataSet(sql).Tables[0];
            }
        }

        /// <summary>
        /// 各个ID最后一段的数字ID，按后缀分组（没有后缀为 ""）
        /// </summary>
        private static Dictionary<string, List<long>> DoParse(string ids)
        {
            Dictionary<string, List<long>> result = new Dictionary<string, List<long>>();
            if (string.IsNullOrEmpty(ids)) return result;
            foreach (string id in ids.Split(';'))
            {
                long value;
                // An ID whose GetFileNameOnly part does not parse as a long is skipped. The others
                // are grouped under their GetFileSuffix2 value, and a repeated ID is added twice.
                if (!long.TryParse(StringUtils.GetFileNameOnly(id.Trim()), NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) continue;
                string suffix = StringUtils.GetFileSuffix2(id.Trim());
                if (!result.ContainsKey(suffix)) result.Add(suffix, new List<long>());
                result[suffix].Add(value);
            }
            return result;
        }

        private static List<long> DoGet(Dictionary<string, List<long>> ids, params string[] suffixes)
        {
            List<long> list = new List<long>();
            foreach (string suffix in suffixes)
                if (ids.ContainsKey(suffix)) list.AddRange(ids[suffix]);
            return list;
        }

        /// <summary>
        /// Formats IDs as an SQL list, e.g. [3, 7] gives "(3,7)".
        /// </summary>
        private static string DoIn(List<long> ids)
        {
            List<string> list = ids.ConvertAll(id => id.ToString(CultureInfo.InvariantCulture));
            return "(" + string.Join(",", list) + ")";
        }

        /// <summary>
        /// 部门或岗位的全ID和全名称
        /// </summary>
        private static Dictionary<long, OrgObject> DoDepts(List<long> deptIds)
        {
            Dictionary<long, OrgObject> result = new Dictionary<long, OrgObject>();
            if (deptIds.Count == 0) return result;
            Dictionary<long, string[]> chains = new Dictionary<long, string[]>();
            List<long> all = new List<long>();
            foreach (DataRow row in DoSelect("select F_DEPT_ID, F_FULL_DEPT_ID from T_ORG_DEPT where F_STATE = 0 and F_DEPT_ID in " + DoIn(deptIds)).Rows)
            {
                long id = Convert.ToInt64(row["F_DEPT_ID"]);
                // F_FULL_DEPT_ID holds '.'-separated department IDs, and each one becomes a path
                // segment in order; a null chain stands for the department alone. Any element that
                // does not parse as a long makes the whole call throw.
                string[] chain = (row["F_FULL_DEPT_ID"] == DBNull.Value ? id.ToString(CultureInfo.InvariantCulture) : row["F_FULL_DEPT_ID"].ToString()).Split('.');
                chains[id] = chain;
                foreach (string a in chain) all.Add(long.Parse(a, CultureInfo.InvariantCulture));
            }
            if (all.Count == 0) return result;
            Dictionary<string, string> names = new Dictionary<string, string>();
            // The name query has no F_STATE filter, so inactive ancestors still supply names. An
            // ID with no row gives an empty name segment.
            foreach (DataRow row in DoSelect("select F_DEPT_ID, F_NAME from T_ORG_DEPT where F_DEPT_ID in " + DoIn(all)).Rows)
                names[row["F_DEPT_ID"].ToString()] = row["F_NAME"].ToString();
            foreach (KeyValuePair<long, string[]> kv in chains)
            {
                OrgObject obj = new OrgObject();
                foreach (string a in kv.Value)
                {
                    string name;
                    names.TryGetValue(a, out name);
                    // Example: chain "1.2" with names A and B gives FullID "/1.D/2.D" and FullName
                    // "/A/B".
                    obj.FullID = obj.FullID + "/" + a + ".D";
                    obj.FullName = obj.FullName + "/" + name;
                }
                result.Add(kv.Key, obj);
            }
            return result;
        }

        private static List<OrgObject> DoDeptList(List<long> deptIds, string suffix)
        {
            List<OrgObject> list = new List<OrgObject>();
            Dictionary<long, OrgObject> depts = DoDepts(deptIds);
            foreach (long id in deptIds)
            {
                OrgObject dept;
                if (!depts.TryGetValue(id, out dept)) continue;
                OrgObject obj = new OrgObject();
                // Replaces the trailing D of the last segment with the suffix, e.g. "/1.D/2.D"
                // with "P" becomes "/1.D/2.P". Results follow input order: a repeated ID appears
                // repeatedly, and an inactive one not at all.
                obj.FullID = dept.FullID.Substring(0, dept.FullID.Length - 1) + suffix;
                obj.FullName = dept.FullName;
                list.Add(obj);
            }
            return list;
        }

        /// <summary>
        /// 满足条件的人员关系，每个关系一个人员对象
        /// </summary>
        private static List<OrgObject> DoPersons(string condition)
        {
            List<OrgObject> list = new List<OrgObject>();
            DataTable table = DoSelect(string.Format(PersonSql, condition));
            List<long> deptIds = new List<long>();
            // The departments of all rows are resolved in one DoDepts call rather than one call
            // per row.
            foreach (DataRow row in table.Rows) deptIds.Add(Convert.ToInt64(row["F_DEPT_ID"]));
            Dictionary<long, OrgObject> depts = DoDepts(deptIds);
            foreach (DataRow row in table.Rows)
            {
                OrgObject dept;
                if (!depts.TryGetValue(Convert.ToInt64(row["F_DEPT_ID"]), out dept)) continue;
                OrgObject person = new OrgObject();
                // Example: department "/1.D/2.D" and user 11 give "/1.D/2.D/11.S"; a user with two
                // relations yields two objects.
                person.FullID = dept.FullID + "/" + row["F_USER_ID"] + ".S";
                person.FullName = dept.FullName + "/" + row["F_NAME"];
                list.Add(person);
            }
            return list;
        }

        /// <summary>
        /// 人员关系在指定组织（部门、岗位或单位）内的条件
        /// </summary>
        private static string DoInOrg(Dictionary<string, List<long>> orgs, bool includeSub)
        {
            List<string> conditions = new List<string>();
            List<long> depts = DoGet(orgs, "", "D", "P");
            if (depts.Count > 0)
            {
                // IDs with no suffix, D or P are all treated as T_ORG_DEPT rows. With includeSub,
                // members of any department whose T_ORG_DEPT_REL row names one of them as
                // F_PARENT_ID are included too.
                conditions.Add("r.F_DEPT_ID in " + DoIn(depts));
                if (includeSub) conditions.Add("r.F_DEPT_ID in (select F_DEPT_ID from T_ORG_DEPT_REL where F_PARENT_ID in " + DoIn(depts) + ")");
            }
            List<long> units = DoGet(orgs, "O");
            if (units.Count > 0)
                conditions.Add("r.F_DEPT_ID in (select F_DEPT_ID from T_ORG_DEPT where F_DEPT_GROUP_ID in " + DoIn(units) + (includeSub ? "" : " and F_PARENT_NODE_ID is null") + ")");
            // When no ID is usable, the condition matches no row, so the caller gets an empty list
            // instead of every person.
            if (conditions.Count == 0) return "1 = 0";
            return "(" + string.Join(" or ", conditions) + ")";
        }

        /// <summary>
        /// 组织或人员所在的部门（岗位）ID：人员的全ID给出其所在的部门，只有ID时为其各个关系的部门
        /// </summary>
        private static List<long> DoDeptIds(string ids)
        {
            List<long> deptIds = new List<long>();
            foreach (string id in ids.Split(';'))
            {
                string dir = StringUtils.GetFileDir2(id);
                // For a person given with a path, the part before the person is parsed, so that
                // department is used. A bare person ID goes on to the departments of all that
                // person's relations.
                Dictionary<string, List<long>> parsed = DoParse(StringUtils.GetFileSuffix2(id) == "S" && dir != null ? dir : id);
                deptIds.AddRange(DoGet(parsed, "", "D", "P"));
                List<long> persons = DoGet(parsed, "S");
                if (persons.Count == 0) continue;
                foreach (OrgObject person in DoPersons("r.F_USER_ID in " + DoIn(persons)))
                    deptIds.Add(long.Parse(StringUtils.GetFileNameOnly(StringUtils.GetFileDir(person.FullID)), CultureInfo.InvariantCulture));
            }
            return deptIds;
        }

        private static List<OrgObject> DoRoles(List<long> roleIds, string suffix)
        {
            List<OrgObject> list = new List<OrgObject>();
            if (roleIds.Count == 0) return list;
            foreach (DataRow row in DoSelect("select F_ROLE_ID, F_NAME from T_ORG_ROLE where F_STATE = 0 and F_ROLE_ID in " + DoIn(roleIds) + " order by F_ROLE_ID").Rows)
            {
                OrgObject role = new OrgObject();
                role.FullID = "/" + row["F_ROLE_ID"] + "." + suffix;
                role.FullName = "/" + row["F_NAME"];
                list.Add(role);
            }
            return list;
        }

        private static List<OrgObject> DoUnits(string condition)
        {
            List<OrgObject> list = new List<OrgObject>();
            List<string> done = new List<string>();
            string sql = "select g.F_DEPT_GROUP_ID, t.F_NAME from T_ORG_DEPT_GROUP g" +
                " left outer join T_ORG_DEPT t on t.F_DEPT_GROUP_ID = g.F_DEPT_GROUP_ID and t.F_PARENT_NODE_ID is null and t.F_STATE = 0" +
                " where g.F_STATE = 0 and " + condition + " order by g.F_DEPT_GROUP_ID, t.F_ORDER_NUM";
            foreach (DataRow row in DoSelect(sql).Rows)
            {
                string id = row["F_DEPT_GROUP_ID"].ToString();
                // The outer join gives one row per active root department of the group, ordered by
                // F_ORDER_NUM. Only the first row is kept, so the unit's name is that of its first
                // root department, or empty when it has none.
                if (done.Contains(id)) continue;
                done.Add(id);
                OrgObject unit = new OrgObject();
                unit.FullID = "/" + id + ".O";
                unit.FullName = "/" + row["F_NAME"];
                list.Add(unit);
            }
            return list;
        }
        #endregion

        #region IOrgService

        public List<OrgObject> GetPersonByID(string ids, bool mainOnly)
        {
            List<long> persons = DoGet(DoParse(ids), "", "S");
            if (persons.Count == 0) return new List<OrgObject>();
            // mainOnly keeps only relations flagged F_IS_MAIN_REL = 1.
            return DoPersons("r.F_USER_ID in " + DoIn(persons) + (mainOnly ? " and r.F_IS_MAIN_REL = 1" : ""));
        }

        public List<OrgObject> GetPersonInOrg(string org, string person)
        {
            List<long> persons = DoGet(DoParse(person), "", "S");
            if (persons.Count == 0) return new List<OrgObject>();
            // Sub-departments of org count, so a person in a child of org is found.
            return DoPersons("r.F_USER_ID in " + DoIn(persons) + " and " + DoInOrg(DoParse(org), true));
        }

        public List<OrgObject> GetPersonByOrg(string org, bool includeSub)
        {
            return DoPersons(DoInOrg(DoParse(org), includeSub));
        }

        /// <summary>
        /// 上级部门：kind 为 "level" 时取第 value 级（根为 1），为 "kind" 时取最近的 F_NODE_TYPE 为 value 的上级；
        /// 人员从其所在的部门（岗位）算起，部门从其上级算起
        /// </summary>
        public List<OrgObject> GetOrgParent(string ids, string value, string kind)
        {
            List<long> parents = new List<long>();
            foreach (string id in ids.Split(';'))
            {
                List<long> bases = DoDeptIds(id);
                if (bases.Count == 0) continue;
                bool self = StringUtils.GetFileSuffix2(id) == "S";
                // Only the first base department is used, so a bare person ID with several
                // relations is measured from the first relation in DoPersons order.
                Dictionary<long, OrgObject> depts = DoDepts(bases.GetRange(0, 1));
                if (depts.Count == 0) continue;
                List<long> chain = new List<string>(depts[bases[0]].FullID.Substring(1).Split('/')).ConvertAll(a => long.Parse(StringUtils.GetFileNameOnly(a), CultureInfo.InvariantCulture));
                // For a department, the department itself is removed and its ancestors remain; for
                // a person, the department they sit in stays. Example: chain 1,2,3 for department
                // 3 leaves 1,2, so level 2 gives 2 and level 3 gives nothing.
                if (!self) chain.RemoveAt(chain.Count - 1);
                if (kind == "level")
                {
                    int level = int.Parse(value, CultureInfo.InvariantCulture);
                    if (level >= 1 && level <= chain.Count) parents.Add(chain[level - 1]);
                }
                else if (chain.Count > 0)
                {
                    Dictionary<long, string> types = new Dictionary<long, string>();
                    foreach (DataRow row in DoSelect("select F_DEPT_ID, F_NODE_TYPE from T_ORG_DEPT where F_STATE = 0 and F_DEPT_ID in " + DoIn(chain)).Rows)
                        types[Convert.ToInt64(row["F_DEPT_ID"])] = row["F_NODE_TYPE"].ToString();
                    // Walks from the nearest ancestor outwards and stops at the first whose
                    // F_NODE_TYPE text equals value. Inactive departments have no type entry, so
                    // they are passed over.
                    for (int i = chain.Count - 1; i >= 0; i--)
                    {
                        string type;
                        if (!types.TryGetValue(chain[i], out type) || type != value) continue;
                        parents.Add(chain[i]);
                        break;
                    }
                }
            }
            // Parents found for several IDs are kept in order, repeats included.
            return DoDeptList(parents, "D");
        }

        public List<OrgObject> GetPersonOwnerOrg(string person)
        {
            List<OrgObject> orgs = new List<OrgObject>();
            foreach (OrgObject obj in GetPersonByID(person, false))
            {
                OrgObject org = new OrgObject();
                // GetFileDir of both paths gives the containing department, one entry per
                // relation.
                org.FullID = StringUtils.GetFileDir(obj.FullID);
                org.FullName = StringUtils.GetFileDir(obj.FullName);
                orgs.Add(org);
            }
            return orgs;
        }

        public List<OrgObject> GetOrgByID(string ids)
        {
            List<OrgObject> list = new List<OrgObject>();
            if (string.IsNullOrEmpty(ids)) return list;
            foreach (string id in ids.Split(';'))
            {
                string suffix = StringUtils.GetFileSuffix2(id);
                Dictionary<string, List<long>> parsed = DoParse(id);
                // A bare person ID yields only the main relation; a person with a path yields only
                // the relation in that department.
                if (suffix == "S") list.AddRange(StringUtils.GetFileDir2(id) == null ? GetPersonByID(id, true) : DoPersons("r.F_USER_ID in " + DoIn(DoGet(parsed, "S")) + " and r.F_DEPT_ID in " + DoIn(DoDeptIds(id))));
                else if (suffix == "O") list.AddRange(DoUnits("g.F_DEPT_GROUP_ID in " + DoIn(DoGet(parsed, "O"))));
                else if (suffix == "R" || suffix == "DR") list.AddRange(DoRoles(DoGet(parsed, suffix), suffix));
                else if (suffix == "P") list.AddRange(DoDeptList(DoGet(parsed, "P"), "P"));
                else list.AddRange(DoDeptList(DoGet(parsed, "", "D"), "D"));
            }
            return list;
        }

        /// <summary>
        /// 组织所属的、视图类型（T_ORG_VIEW_TYPE.F_CODE）为 relation 的单位
        /// </summary>
        public List<OrgObject> GetOrgRelationOrgUnit(string org, string relation)
        {
            List<long> depts = DoDeptIds(org);
            if (depts.Count == 0) return new List<OrgObject>();
            // relation is compared with T_ORG_VIEW_TYPE.F_CODE with its single quotes doubled; a
            // null relation is compared as the empty string.
            return DoUnits("g.F_DEPT_GROUP_ID in (select d.F_DEPT_GROUP_ID from T_ORG_DEPT d where d.F_DEPT_ID in " + DoIn(depts) + ")" +
                " and g.F_VIEW_TYPE_ID in (select v.F_ID from T_ORG_VIEW_TYPE v where v.F_CODE = '" + (relation ?? "").Replace("'", "''") + "')");
        }

        public List<OrgObject> GetPersonRelationOrgUnit(string person, string relation)
        {
            // Persons take the same path because DoDeptIds already accepts person IDs.
            return GetOrgRelationOrgUnit(person, relation);
        }

        /// <summary>
        /// 拥有者的人员：treeKind 为 "role" 时是担任角色的人员（按担任角色的关系），为 "pos" 时是岗位上的人员；range 为空时不限范围
        /// </summary>
        public List<OrgObject> GetOrgUnitByOwner(string range, string owner, string treeKind)
        {
            Dictionary<string, List<long>> owners = DoParse(owner);
            string condition;
            if (treeKind == "role")
            {
                // IDs with no suffix count as roles here. R and DR IDs are both matched through
                // T_ORG_ROLE_CACHE_USER, limited to active roles.
                List<long> roles = DoGet(owners, "", "R", "DR");
                if (roles.Count == 0) return new List<OrgObject>();
                condition = "r.F_USER_REL_ID in (select c.F_USER_REL_ID from T_ORG_ROLE_CACHE_USER c inner join T_ORG_ROLE o on o.F_ROLE_ID = c.F_ROLE_ID and o.F_STATE = 0 where c.F_ROLE_ID in " + DoIn(roles) + ")";
            }
            else if (treeKind == "pos")
            {
                List<long> posts = DoGet(owners, "", "D", "P");
                if (posts.Count == 0) return new List<OrgObject>();
                // Posts are departments, so this matches every active relation held directly in
                // them, without sub-departments.
                condition = "r.F_DEPT_ID in " + DoIn(posts);
            }
            else return new List<OrgObject>();
            // range narrows the result to relations inside it, sub-departments included.
            if (!string.IsNullOrEmpty(range)) condition = condition + " and " + DoInOrg(DoParse(range), true);
            return DoPersons(condition);
        }

        public List<OrgObject> GetOrgObjectByID(string id, string treeKind)
        {
            Dictionary<string, List<long>> parsed = DoParse(id);
            // Under treeKind role, R and DR IDs both come back with an R suffix.
            if (treeKind == "role") return DoRoles(DoGet(parsed, "", "R", "DR"), "R");
            if (treeKind == "pos") return DoDeptList(DoGet(parsed, "", "D", "P"), "P");
            // Any other treeKind falls back to GetOrgByID, which dispatches on each ID's own
            // suffix.
            return GetOrgByID(id);
        }
        #endregion
    }
}
