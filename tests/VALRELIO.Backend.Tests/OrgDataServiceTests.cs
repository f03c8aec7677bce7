/*
 * Runs OrgDataService queries against a real database that holds a small fixture organisation,
 * checking the object model of one user's relations and the XML the service builds for trees, full
 * lists, change feeds and the GEPS export. The constructor deletes everything in the class's id
 * range and inserts the fixture, and Dispose deletes it again, so a test that adds its own rows
 * only needs ids in that range. Change-feed tests compare rows created or updated on either side
 * of Since and read the FLAG attribute the service puts on each element.
 */
using System;
using System.Globalization;
using System.Xml;
using VALRELIO.Org.DataService.Entities;
using VALRELIO.Services.Identification.Context;
using Xunit;
using OrgDataService = VALRELIO.Org.DataService.DataService;

namespace VALRELIO.Backend.Tests
{
    /// <summary>
    /// The org data service on its own rows (ids 7703000xx): a root dept D1 (org unit 01) with a dept D2 and
    /// a post P3 under D2, deleted depts D4 (old) and D5 (new); user U11 in D2 (main rel 21) and on P3 (rel 22);
    /// role groups G31 > G32; role 41 in G32 held by U11 through the post; role 42 deleted, also held by U11.
    /// Rows dated 2001-03-01 are new after the baseline 2001-02-01; rows dated 2001-01-01 are older.
    /// </summary>
    public class OrgDataServiceTests : IDisposable
    {
        /// <summary>
        /// Baseline for the change feeds: a dept created before it but updated after gets FLAG 0,
        /// one created after gets FLAG 1, and a deleted one created before gets FLAG 2.
        /// </summary>
        const string Since = "2001-02-01 00:00:00";
        /// <summary>
        /// Clears the range 770300000 to 770300099 in every table the fixture writes, so rows left
        /// by an interrupted run are gone before the inserts and nothing remains after Dispose.
        /// </summary>
        const string Cleanup =
            "delete from T_ORG_DEPT where F_DEPT_ID between 770300000 and 770300099;" +
            "delete from T_ORG_DEPT_REL where F_DEPT_ID between 770300000 and 770300099;" +
            "delete from T_ORG_DEPT_GROUP where F_DEPT_GROUP_ID between 770300000 and 770300099;" +
            "delete from T_ORG_VIEW_TYPE where F_ID between 770300000 and 770300099;" +
            "delete from T_ORG_USER where F_USER_ID between 770300000 and 770300099;" +
            "delete from T_ORG_USER_REL where F_USER_REL_ID between 770300000 and 770300099;" +
            "delete from T_ORG_ROLE_GROUP where F_ROLE_GROUP_ID between 770300000 and 770300099;" +
            "delete from T_ORG_ROLE_GROUP_REL where F_ROLE_GROUP_ID between 770300000 and 770300099;" +
            "delete from T_ORG_ROLE where F_ROLE_ID between 770300000 and 770300099;" +
            "delete from T_ORG_ROLE_CACHE_USER where F_ID between 770300000 and 770300099;";
        /// <summary>
        /// T_ORG_DEPT_REL holds a node with each of its ancestors, so P3 has rows for both D2 and
        /// D1; the tests expect users on P3 to reach D1 and D2 as well.
        /// </summary>
        const string Rows =
            "insert into T_ORG_VIEW_TYPE values (770300061, '行政', 'XZ');" +
            "insert into T_ORG_DEPT_GROUP values (770300001, 0, null, null, 770300061, 0);" +
            "insert into T_ORG_DEPT (F_DEPT_ID, F_NAME, F_CODE, F_FULL_DEPT_ID, F_PARENT_NODE_ID, F_NODE_TYPE, F_ORDER_NUM, F_STATE, F_DEPT_GROUP_ID, F_CREATE_TIME, F_LAST_UPDATE_TIME) values" +
            " (770300001, '总部', 'D1', '770300001', null, 0, 1, 0, 770300001, '2001-01-01', '2001-03-01')," +
            " (770300002, '办公室', 'D2', '770300001.770300002', 770300001, 0, 2, 0, 770300001, '2001-03-01', '2001-03-01')," +
            " (770300003, '主任', 'P3', '770300001.770300002.770300003', 770300002, 1, 3, 0, 770300001, '2001-03-01', '2001-03-01')," +
            " (770300004, '旧部', 'D4', '770300004', 770300001, 0, 4, 1, 770300001, '2001-01-01', '2001-03-01')," +
            " (770300005, '新撤', 'D5', '770300005', 770300001, 0, 5, 1, 770300001, '2001-03-01', '2001-03-01');" +
            "insert into T_ORG_DEPT_REL values (770300002, 770300001), (770300003, 770300002), (770300003, 770300001);" +
            "insert into T_ORG_USER (F_USER_ID, F_NAME, F_CODE, F_SEX, F_DEPT_ID, F_ORDER_NUM, F_STATE, F_PWD_MD5) values (770300011, '张三', 'zs770300011', '0', 770300002, 1, 0, 'md5');" +
            "insert into T_ORG_USER_REL values" +
            " (770300021, 770300011, 770300002, 0, 0, 1, 1, '2001-01-01', '2001-03-01')," +
            " (770300022, 770300011, 770300003, 0, 1, 0, 0, '2001-03-01', '2001-03-01');" +
            "insert into T_ORG_ROLE_GROUP values (770300031, '角色', '770300031', null, 0, '2001-01-01', '2001-03-01')," +
            " (770300032, '审批', '770300031.770300032', 770300031, 0, '2001-03-01', '2001-03-01');" +
            "insert into T_ORG_ROLE_GROUP_REL values (770300032, 770300031);" +
            "insert into T_ORG_ROLE values (770300041, '审批人', 770300032, 0, 0, '2001-03-01', '2001-03-01')," +
            " (770300042, '撤销人', 770300032, 1, 0, '2001-01-01', '2001-03-01');" +
            "insert into T_ORG_ROLE_CACHE_USER values (770300051, 770300011, 770300041, 770300022), (770300052, 770300011, 770300042, 770300022);";

        public OrgDataServiceTests()
        {
            // Cleanup runs before the inserts so rows left by an earlier run cannot collide with
            // them.
            TestDb.Sql(Cleanup + Rows);
        }

        public void Dispose()
        {
            TestDb.Sql(Cleanup);
        }


        static XmlDocument Load(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        /// <summary>
        /// Asserts the node exists, with the XPath as the failure message, so a missing element
        /// reports the path that was absent instead of failing on a null node.
        /// </summary>
        static string Attr(XmlDocument doc, string xpath, string name)
        {
            XmlNode node = doc.SelectSingleNode(xpath);
            Assert.True(node != null, xpath);
            return node.Attributes[name].Value;
        }

        [Fact]
        public void UserRelsGiveDeptsPostsRolesAndRoleGroups()
        {
            OrgUserRelInfo rels = OrgDataService.Instance.GetUserRels(770300011);

            // U11's primary dept is D2, the dept of main relation 21, and the post P3 is listed
            // under it.
            Assert.Equal("770300002", rels.PrimaryDept.DeptId);
            Assert.Equal("770300003", Assert.Single(rels.PrimaryDept.DeptPost).DeptId);
            // Only role 41 is listed; role 42 is cached for U11 as well but is deleted, so it is
            // left out.
            Assert.Equal(new[] { "770300041" }, rels.UserRelDeptIdList["770300002"].RoleList);
            // Full depts include the ancestor D1 besides D2 and P3 where U11 has relations; the
            // sorted set makes the comparison independent of dictionary order.
            Assert.Equal(new[] { "770300001", "770300002", "770300003" }, new System.Collections.Generic.SortedSet<string>(rels.UserRelFullDept.Keys));
            roleInfo role = Assert.Single(rels.UserRelRoleIdList);
            // Joining the three ids lets one assertion check the role, the relation it was granted
            // through (rel 22 on the post) and its group.
            Assert.Equal("770300041|770300022|770300032", role.RoleId + "|" + role.UserRelId + "|" + role.RolrGroupId);
            Assert.Equal("770300031", Assert.Single(rels.PrimaryRoleGroups).Value.RoleGroupParentID);
            Assert.Equal("770300031", Assert.Single(rels.UserRelRoleGroupIdList).Key);
        }

        [Fact]
        public void UserRelsOfUsersWithAPostButNoMainDept()
        {
            // U12's relation to D2 lacks the 1 values of U11's main relation 21, and U13 has only
            // the post relation, through which it holds role 41.
            TestDb.Sql("insert into T_ORG_USER_REL values (770300023, 770300012, 770300002, 0, 0, 0, 0, '2001-03-01', '2001-03-01')," +
                " (770300024, 770300012, 770300003, 0, 1, 0, 0, '2001-03-01', '2001-03-01'), (770300025, 770300013, 770300003, 0, 1, 0, 0, '2001-03-01', '2001-03-01');" +
                "insert into T_ORG_ROLE_CACHE_USER values (770300053, 770300013, 770300041, 770300025);");

            OrgUserRelInfo rels = OrgDataService.Instance.GetUserRels(770300012);
            // Without a main relation there is no primary dept, yet the post P3 still nests under
            // D2 in UserRelDeptIdList.
            Assert.Null(rels.PrimaryDept);
            Assert.Equal("770300003", Assert.Single(rels.UserRelDeptIdList["770300002"].DeptPost).DeptId);

            rels = OrgDataService.Instance.GetUserRels(770300013);
            // With the post as its only relation, U13's roles are filed under P3 itself, and its
            // full depts still reach D1 and D2 above the post.
            Assert.Equal(new[] { "770300041" }, rels.UserRelDeptIdList["770300003"].RoleList);
            Assert.Equal(new[] { "770300001", "770300002", "770300003" }, new System.Collections.Generic.SortedSet<string>(rels.UserRelFullDept.Keys));
        }

        [Fact]
        public void ParentItemsRunUpToTheRoot()
        {
            RelationItem root = new RelationItem { ObjectId = "1" };
            RelationItem dept = new RelationItem { ObjectId = "2", ParentItem = root };

            // Parents come nearest first, up to the root, without the item itself: starting from 3
            // the list is 2 then 1.
            Assert.Equal(new[] { dept, root }, new RelationItem { ObjectId = "3", ParentItem = dept }.GetAllParentItem());
        }

        [Fact]
        public void UserWithoutRelationsGivesEmptyRels()
        {
            // The id lies in the cleanup range but no fixture row uses it; the result has empty
            // collections and a null PrimaryDept rather than being null itself.
            OrgUserRelInfo rels = OrgDataService.Instance.GetUserRels(770300099);

            Assert.Null(rels.PrimaryDept);
            Assert.Empty(rels.UserRelFullDept);
            Assert.Empty(rels.UserRelRoleIdList);
        }

        [Fact]
        public void OrgTreeNestsDeptsPostsAndUsersUnderTheRoot()
        {
            XmlDocument doc = Load(OrgDataService.Instance.GetOrgTreeXml());

            Assert.Equal("总部", Attr(doc, "/OrgTree/Dept[@id='770300001']", "name"));
            // U11 appears twice in the tree, once under D2 and once under P3, each with IsMainRel
            // from its own relation.
            Assert.Equal("0", Attr(doc, "/OrgTree/Dept[@id='770300001']/ChildDepts/Dept[@id='770300002']/ChildUsers/User[@id='770300011']", "IsMainRel"));
            Assert.Equal("1", Attr(doc, "//Dept[@id='770300002']/ChildDepts/Dept[@id='770300003']/ChildUsers/User[@id='770300011']", "IsMainRel"));
            // Deleted depts are left out of the tree.
            Assert.Null(doc.SelectSingleNode("//Dept[@id='770300004']"));
        }

        [Fact]
        public void AllUsersListsEachUserOnceWithItsDept()
        {
            XmlDocument doc = Load(OrgDataService.Instance.GetAllUsers());

            // U11 has two relations but is listed once, with D2, the dept of its main relation.
            Assert.Single(doc.SelectNodes("/Users/User[@UserId='770300011']"));
            Assert.Equal("770300002", Attr(doc, "/Users/User[@UserId='770300011']", "DeptId"));
            Assert.Equal("1", Attr(doc, "/Users/User[@UserId='770300011']", "IsLeader"));
        }

        [Fact]
        public void ChangedDeptsAreFlaggedUnchangedNewOrDeleted()
        {
            XmlDocument doc = Load(OrgDataService.Instance.GetChangeDepts(Since));

            Assert.Equal("0", Attr(doc, "/Depts/Dept[@F_ID='770300001']", "FLAG"));
            Assert.Equal("1", Attr(doc, "/Depts/Dept[@F_ID='770300002']", "FLAG"));
            Assert.Equal("770300002", Attr(doc, "/Depts/Dept[@F_ID='770300003']", "F_PID"));
            Assert.Equal("2", Attr(doc, "/Depts/Dept[@F_ID='770300004']", "FLAG"));
            // D5 was both created and deleted after Since, so it is left out rather than sent as
            // deleted.
            Assert.Null(doc.SelectSingleNode("/Depts/Dept[@F_ID='770300005']"));

            // In a window ending at Since, D1's creation falls inside and gives FLAG 1, while D2,
            // created later, is absent.
            doc = Load(OrgDataService.Instance.GetChangeDeptsByTime("2000-12-01 00:00:00", "2001-02-01 00:00:00"));
            Assert.Equal("1", Attr(doc, "/Depts/Dept[@F_ID='770300001']", "FLAG"));
            Assert.Null(doc.SelectSingleNode("/Depts/Dept[@F_ID='770300002']"));
        }

        [Fact]
        public void ChangedUsersComeWithTheirRelationAndWithDepts()
        {
            XmlDocument doc = Load(OrgDataService.Instance.GetChangeDeptsAndUsers(Since, Since));

            // User entries carry the relation's dept as F_PID, so U11 shows once per relation: rel
            // 21, created before Since, has FLAG 0, and rel 22, created after, has 1.
            Assert.Equal("0", Attr(doc, "/DeptsAndUsers/Users/User[@F_PID='770300002']", "FLAG"));
            Assert.Equal("1", Attr(doc, "/DeptsAndUsers/Users/User[@F_PID='770300003']", "FLAG"));
            Assert.Equal("1", Attr(doc, "/DeptsAndUsers/Users/User[@F_PID='770300003']", "IsMainRel"));
            // The reply carries the changed depts next to the users.
            Assert.NotNull(doc.SelectSingleNode("/DeptsAndUsers/Depts/Dept[@F_ID='770300001']"));

            doc = Load(OrgDataService.Instance.GetChangeUsersByTime("2000-12-01 00:00:00", "2001-02-01 00:00:00"));
            Assert.Equal("770300011", Attr(doc, "/Users/User[@F_PID='770300002']", "F_ID"));
            Assert.Null(doc.SelectSingleNode("/Users/User[@F_PID='770300003']"));
        }

        [Fact]
        public void TimeThatDoesNotParseIsRefused()
        {
            // A time string that does not parse throws FormatException instead of giving an empty
            // feed.
            Assert.Throws<FormatException>(() => OrgDataService.Instance.GetChangeUsers("not a time"));
        }

        [Fact]
        public void RoleTreeNestsGroupsRolesAndUsersWithoutDeletedRoles()
        {
            XmlDocument doc = Load(OrgDataService.Instance.GetRoleTreeXml());

            Assert.NotNull(doc.SelectSingleNode("/OrgTree/RoleGroup[@Id='770300031']/ChildGroups/RoleGroup[@Id='770300032']/ChildRoles/Role[@Id='770300041']/ChildUsers/User[@Id='770300011']"));
            // The deleted role 42 is missing from the whole tree, not just from its group.
            Assert.Null(doc.SelectSingleNode("//Role[@Id='770300042']"));
        }

        [Fact]
        public void ChangedRoleGroupsAndRolesAreFlaggedWithTheirUsers()
        {
            XmlDocument doc = Load(OrgDataService.Instance.GetChangeRoleGroupAndRoles(Since, Since));

            Assert.Equal("0", Attr(doc, "/RoleGroupAndRoles/RoleGroups/RoleGroup[@F_ID='770300031']", "FLAG"));
            Assert.Equal("1", Attr(doc, "/RoleGroupAndRoles/RoleGroups/RoleGroup[@F_ID='770300032']", "FLAG"));
            // On a Role element F_ID holds its role group's id, while Id holds the role's own id.
            Assert.Equal("770300032", Attr(doc, "/RoleGroupAndRoles/Roles/Role[@Id='770300041']", "F_ID"));
            Assert.Equal("1", Attr(doc, "/RoleGroupAndRoles/Roles/Role[@Id='770300041']", "FLAG"));
            Assert.NotNull(doc.SelectSingleNode("/RoleGroupAndRoles/Roles/Role[@Id='770300041']/ChildUsers/User[@Id='770300011']"));
            // Role 42 is deleted and was created before Since, so it gets FLAG 2, the same rule as
            // for depts.
            Assert.Equal("2", Attr(doc, "/RoleGroupAndRoles/Roles/Role[@Id='770300042']", "FLAG"));

            doc = Load(OrgDataService.Instance.GetChangeRolesByTime(Since, "2001-04-01 00:00:00"));
            // Role 41 was created inside this window, so it comes back flagged as new together
            // with its holder.
            Assert.NotNull(doc.SelectSingleNode("/Roles/Role[@Id='770300041' and @FLAG='1']/ChildUsers/User[@Id='770300011']"));
            doc = Load(OrgDataService.Instance.GetChangeRoleGroupsByTime("2000-12-01 00:00:00", Since));
            Assert.Equal("1", Attr(doc, "/RoleGroups/RoleGroup[@F_ID='770300031']", "FLAG"));
            Assert.Null(doc.SelectSingleNode("/RoleGroups/RoleGroup[@F_ID='770300032']"));
        }

        [Fact]
        public void OrgViewTypesAndUnitsWithTheirChanges()
        {
            Assert.Equal("XZ", Attr(Load(OrgDataService.Instance.GetOrgViewType()), "/OrgViewType/ViewType[@Id='770300061']", "Code"));
            Assert.Equal("770300061", Attr(Load(OrgDataService.Instance.GetOrgUnit()), "/OrgUnits/Org[@Id='770300001']", "ViewType"));
            Assert.Equal("0", Attr(Load(OrgDataService.Instance.GetChangeOrgUnit(Since)), "/OrgUnits/Org[@Id='770300001']", "IsMapOrg"));
            Assert.Null(Load(OrgDataService.Instance.GetChangeOrgUnitByTime("2000-12-01", Since)).SelectSingleNode("/OrgUnits/Org[@Id='770300001']"));
        }

        [Fact]
        public void GepsExportsDeptsUsersAndRelations()
        {
            XmlDocument depts = Load(OrgDataService.Instance.GetDeptXml4GEPS());
            XmlDocument users = Load(OrgDataService.Instance.GetUserXml4GEPS());
            XmlDocument rels = Load(OrgDataService.Instance.GetUserRelXml4GEPS());

            Assert.Equal("ok", depts.SelectSingleNode("/ReturnData/Result").InnerText);
            // In the GEPS export the root dept's parent id is its own id and its platform id is
            // -1.
            Assert.Equal("770300001", depts.SelectSingleNode("//Table[DEP_ID='770300001']/DEP_PARENT_ID").InnerText);
            Assert.Equal("-1", depts.SelectSingleNode("//Table[DEP_ID='770300001']/DEP_PLATFORMID").InnerText);
            // F_SEX '0' in the fixture is exported as 男.
            Assert.Equal("男", users.SelectSingleNode("//Table[USR_ID='770300011']/USR_SEX").InnerText);
            // U11's relation to the post P3 is exported with DEPM_RELTYPE 1.
            Assert.Equal("1", rels.SelectSingleNode("//Table[DEPM_USR_ID='770300011' and DEPM_DEP_ID='770300003']/DEPM_RELTYPE").InnerText);
        }

        [Fact]
        public void CurrentTimeIsTheServerClock()
        {
            DateTime time = DateTime.ParseExact(OrgDataService.Instance.GetCurrentTime(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

            // The service returns its time as text in yyyy-MM-dd HH:mm:ss, and the test allows 5
            // seconds between that and the local clock.
            Assert.True(Math.Abs((DateTime.Now - time).TotalSeconds) < 5);
        }
    }
}
