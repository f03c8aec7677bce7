/*
 * Tests TaskOrgUtils, which turns organisation rows into TaskExecutor lists, and the script engine
 * functions that call it, on fixture rows the constructor inserts and Dispose removes. An executor
 * ID is a path from the root in which each dept is id.D, a person ends in id.S and a post in id.P,
 * while a role or org unit stands alone as /id.R or /id.O; Name is the matching path of names. The
 * last tests put a task, an engine and the current user into the shared workflow context, and
 * Dispose clears those keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Workflow.Common.Context;
using VALRELIO.Workflow.Scripts;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Tasks;
using Xunit;

namespace VALRELIO.Backend.Tests
{
    /// <summary>
    /// Executors from the organisation and workflow scripts, on the class's own org rows (ids 7705000xx):
    /// 总部 D1 (org unit 01, view type XZ) with 财务部 D2 and 审计部 D4; the post 出纳 P3 under D2.
    /// 张三 U11 is in D2 (main, rel 21) and on P3 (rel 22); 李四 U12 in D4 (main, rel 23); 王五 U13 in D2 (main, rel 24).
    /// The role 审批人 R41 is held by U11 through P3 and by U12 through D4.
    /// </summary>
    public class WorkflowScriptTests : IDisposable
    {
        /// <summary>
        /// Path IDs of the fixture nodes; P3 extends D2 because the post hangs under that dept.
        /// </summary>
        const string D1 = "/770500001.D", D2 = D1 + "/770500002.D", P3 = D2 + "/770500003.D", D4 = D1 + "/770500004.D";
        /// <summary>
        /// Same range scheme as the org data service tests but on 770500000 to 770500099, so the
        /// two fixtures never overlap.
        /// </summary>
        const string Cleanup =
            "delete from T_ORG_DEPT where F_DEPT_ID between 770500000 and 770500099;" +
            "delete from T_ORG_DEPT_REL where F_DEPT_ID between 770500000 and 770500099;" +
            "delete from T_ORG_DEPT_GROUP where F_DEPT_GROUP_ID between 770500000 and 770500099;" +
            "delete from T_ORG_VIEW_TYPE where F_ID between 770500000 and 770500099;" +
            "delete from T_ORG_USER where F_USER_ID between 770500000 and 770500099;" +
            "delete from T_ORG_USER_REL where F_USER_REL_ID between 770500000 and 770500099;" +
            "delete from T_ORG_ROLE where F_ROLE_ID between 770500000 and 770500099;" +
            "delete from T_ORG_ROLE_CACHE_USER where F_ID between 770500000 and 770500099;";
        const string Rows =
            "insert into T_ORG_VIEW_TYPE values (770500061, '行政', 'XZ');" +
            "insert into T_ORG_DEPT_GROUP values (770500001, 0, null, null, 770500061, 0);" +
            "insert into T_ORG_DEPT (F_DEPT_ID, F_NAME, F_FULL_DEPT_ID, F_PARENT_NODE_ID, F_NODE_TYPE, F_ORDER_NUM, F_DEPT_GROUP_ID) values" +
            " (770500001, '总部', '770500001', null, 0, 1, 770500001)," +
            " (770500002, '财务部', '770500001.770500002', 770500001, 0, 2, 770500001)," +
            " (770500003, '出纳', '770500001.770500002.770500003', 770500002, 1, 3, 770500001)," +
            " (770500004, '审计部', '770500001.770500004', 770500001, 0, 4, 770500001);" +
            "insert into T_ORG_DEPT_REL values (770500002, 770500001), (770500003, 770500002), (770500003, 770500001), (770500004, 770500001);" +
            "insert into T_ORG_USER (F_USER_ID, F_NAME, F_ORDER_NUM) values (770500011, '张三', 1), (770500012, '李四', 2), (770500013, '王五', 3);" +
            "insert into T_ORG_USER_REL (F_USER_REL_ID, F_USER_ID, F_DEPT_ID, F_REL_TYPE, F_IS_MAIN_REL) values" +
            " (770500021, 770500011, 770500002, 0, 1), (770500022, 770500011, 770500003, 1, 0)," +
            " (770500023, 770500012, 770500004, 0, 1), (770500024, 770500013, 770500002, 0, 1);" +
            "insert into T_ORG_ROLE (F_ROLE_ID, F_NAME, F_ROLE_GROUP_ID) values (770500041, '审批人', null);" +
            "insert into T_ORG_ROLE_CACHE_USER values (770500051, 770500011, 770500041, 770500022), (770500052, 770500012, 770500041, 770500023);";

        public WorkflowScriptTests()
        {
            TestDb.Sql(Cleanup + Rows);
        }

        public void Dispose()
        {
            TestDb.Sql(Cleanup);
            IContext context = WorkflowContextManager.ManagedContext.CurrentContext;
            // The context is reached through a static manager, so values set by a test would
            // otherwise still be there for the next one.
            foreach (string key in new[] { "task", "taskRunTimeEngine", "userFID", "userFName" }) context.Set(key, null);
        }


        /// <summary>
        /// Reduces executors to their IDs so assertions compare whole lists in order.
        /// </summary>
        static string[] Ids(List<TaskExecutor> executors)
        {
            return executors.ConvertAll(e => e.ID).ToArray();
        }

        static TaskExecutor Te(string id)
        {
            return new TaskExecutor { ID = id };
        }

        /// <summary>
        /// Order line whose Product is p plus the id, so Line("x") has Id x and Product px.
        /// </summary>
        static IEntity Line(string id)
        {
            IEntity line = EntityFactory.CreateEntity("ET.OrderLine");
            line["Id"] = id;
            line["Product"] = "p" + id;
            return line;
        }

        [Fact]
        public void PersonsFromTheOrganisation()
        {
            List<TaskExecutor> all = TaskOrgUtils.GetPersonByID(770500011L);
            // A person gets one executor per relation, so U11 in D2 and on P3 yields two paths,
            // and Name is the path of names.
            Assert.Equal(new[] { D2 + "/770500011.S", P3 + "/770500011.S" }, Ids(all));
            Assert.Equal("/总部/财务部/出纳/张三", all[1].Name);
            // Only the main relation 21 counts here, so just the D2 path.
            Assert.Equal(new[] { D2 + "/770500011.S" }, Ids(TaskOrgUtils.GetMainPersonByID("770500011")));

            // Persons directly in D2 are U11 and U13; U11's entry on the post P3 is not included.
            Assert.Equal(new[] { D2 + "/770500011.S", D2 + "/770500013.S" }, Ids(TaskOrgUtils.GetPersonByOrg(D2)));
            // With the flag true the post under D2 is searched too, so U11 on P3 adds a third
            // executor.
            Assert.Equal(3, TaskOrgUtils.GetPersonByOrg2(new List<TaskExecutor> { Te(D2) }, true).Count);
            // D1's subtree is searched, so U12 is found under D4, but D2 has no relation of U12
            // and gives nothing.
            Assert.Equal(new[] { D4 + "/770500012.S" }, Ids(TaskOrgUtils.GetPersonInOrg(D1, "770500012")));
            Assert.Empty(TaskOrgUtils.GetPersonInOrg(D2, "770500012"));
            // A bare dept id expands to that dept's persons, while an id ending in .S gives only
            // the person's main path.
            Assert.Equal(new[] { D2 + "/770500011.S", D2 + "/770500013.S" }, Ids(TaskOrgUtils.GetOrgOrPersonByID("770500002", true, false)));
            Assert.Equal(new[] { D2 + "/770500011.S" }, Ids(TaskOrgUtils.GetOrgOrPersonByID("770500011.S", false, false)));
            Assert.Equal(new[] { P3 + "/770500011.S" }, Ids(TaskOrgUtils.GetOrgByID(P3 + "/770500011.S")));
        }

        [Fact]
        public void OwnersAndParentsOfPersonsAndOrgs()
        {
            List<TaskExecutor> onPost = new List<TaskExecutor> { Te(P3 + "/770500011.S") };
            // For a person on a post, GetOwnerPos returns the post's path and GetOwnerDept the
            // dept above it.
            Assert.Equal(new[] { P3 }, Ids(TaskOrgUtils.GetOwnerPos(onPost)));
            Assert.Equal(new[] { D2 }, Ids(TaskOrgUtils.GetOwnerDept(onPost)));
            // The user id overload returns the node of each of the user's relations, D2 and P3.
            Assert.Equal(new[] { D2, P3 }, Ids(TaskOrgUtils.GetOwnerPos(770500011L)));

            // Kind 0 gives D2, the nearest node above P3 whose node type is 0 in the fixture.
            Assert.Equal(new[] { D2 }, Ids(TaskOrgUtils.GetParentOrgByKind(P3, "0")));
            Assert.Equal(new[] { D2 }, Ids(TaskOrgUtils.GetParentOrgByKind(onPost, "0")));
            // Level 1 is the top of the path, so P3's level 1 parent is D1.
            Assert.Equal(new[] { D1 }, Ids(TaskOrgUtils.GetParentOrgByLevel(P3, "1")));
            List<TaskExecutor> parent = TaskOrgUtils.GetParentOrg(D4, "1", "level");
            Assert.Equal("/总部", parent[0].Name);

            // D2's dept group has view type XZ, so it maps to D1's org unit /770500001.O; a view
            // type with no match gives an empty list.
            TaskExecutor unit = Assert.Single(TaskOrgUtils.GetOrgRelatedOrgUnit(D2, "XZ"));
            Assert.Equal("/770500001.O", unit.ID);
            Assert.Equal("/总部", unit.Name);
            Assert.Empty(TaskOrgUtils.GetOrgRelatedOrgUnit(D2, "YW"));
        }

        [Fact]
        public void RolesPostsAndDictionaries()
        {
            TaskExecutor role = Assert.Single(TaskOrgUtils.GetOrgUnitByID(770500041L, "role"));
            Assert.Equal("/770500041.R", role.ID);
            Assert.Equal("/审批人", role.Name);
            // Role 41's holders are placed at the path of the relation they were granted through
            // in T_ORG_ROLE_CACHE_USER: U11 via rel 22 on P3, U12 via rel 23 in D4.
            Assert.Equal(new[] { P3 + "/770500011.S", D4 + "/770500012.S" }, Ids(TaskOrgUtils.GetOrgUnitsByOwner(null, role.ID, "role", true, true)));
            // Passing D4 as the first argument keeps only the holders under D4.
            Assert.Equal(new[] { D4 + "/770500012.S" }, Ids(TaskOrgUtils.GetOrgUnitsByOwner(D4, role.ID, "role", true, true)));
            TaskExecutor post = Assert.Single(TaskOrgUtils.GetOrgUnitByID("770500003", "pos"));
            // A post's ID is its parent dept's path plus id.P, unlike person paths, which go
            // through the post's id.D.
            Assert.Equal(D2 + "/770500003.P", post.ID);
            Assert.Equal(new[] { P3 + "/770500011.S" }, Ids(TaskOrgUtils.GetOrgUnitsByOwner(null, post.ID, "pos", true, true)));

            // A long user id maps to the person's main path, so U13 gives the D2 path.
            Assert.Equal(new[] { D2 + "/770500013.S" }, Ids(TaskOrgUtils.DictionaryToTaskExecutor(new Dictionary<long, string> { { 770500013, "王五" } })));
            List<TaskExecutor> tes = TaskOrgUtils.DictionaryToTaskExecutor2(new Dictionary<string, string> { { "770500041.R", "审批人" }, { "770500012", "李四" } });
            // A key ending in .R expands to the role's holders and a plain id to the person's main
            // path; duplicates are kept, so U12 appears twice.
            Assert.Equal(new[] { P3 + "/770500011.S", D4 + "/770500012.S", D4 + "/770500012.S" }, Ids(tes));
        }

        [Fact]
        public void ExecutorSetOperations()
        {
            List<TaskExecutor> a = new List<TaskExecutor> { Te(D2 + "/770500011.S"), Te(D2 + "/770500013.S") };
            List<TaskExecutor> b = new List<TaskExecutor> { Te(P3 + "/770500011.S"), Te(D2 + "/770500013.S") };

            // FID compares whole paths: only U13's D2 entry is in both lists, since U11's two
            // paths differ.
            Assert.Equal(new[] { D2 + "/770500013.S" }, Ids(TaskOrgUtils.ExecutorsAndByFID2(a, b)));
            // ID compares the last segment, so each of a's entries has a match in b and the result
            // equals a.
            Assert.Equal(Ids(a), Ids(TaskOrgUtils.ExecutorsAndByID(a, b)));
            // The union by whole path has three entries; the union by last segment keeps a's two
            // and drops b's matches.
            Assert.Equal(3, TaskOrgUtils.ExecutorsOrByFID2(a, b).Count);
            Assert.Equal(Ids(a), Ids(TaskOrgUtils.ExecutorsOrByID(a, b)));
            a.AddRange(b);
            // Of the four joined entries, distinct by path leaves 3 and distinct by last segment
            // leaves 2.
            Assert.Equal(3, TaskOrgUtils.DistinctExecutorsByFID(a).Count);
            Assert.Equal(2, TaskOrgUtils.DistinctExecutorsByID(a).Count);

            Assert.True(TaskOrgUtils.ExecutorsContainsByFID(b, P3 + "/770500011.S"));
            Assert.False(TaskOrgUtils.ExecutorsContainsByFID(b, D2 + "/770500011.S"));
            // ByID matches the last segment including .S, while ByIDOnly matches the bare number.
            Assert.True(TaskOrgUtils.ExecutorsContainsByID(b, "770500011.S"));
            Assert.True(TaskOrgUtils.ExecutorsContainsByIDOnly(b, "770500011"));
            Assert.False(TaskOrgUtils.ExecutorsContainsByIDOnly(b, "770500012"));

            IList names = TaskOrgUtils.GetEntitiesEnum(new List<IEntity> { Line("x"), Line("y") }, "Product");
            Assert.Equal(new object[] { "px", "py" }, (List<object>)names);
            // Joins the entities with semicolons; here the result equals their Id values x and y.
            Assert.Equal("x;y", TaskOrgUtils.GetParameterString(new List<IEntity> { Line("x"), Line("y") }));
        }

        [Fact]
        public void ScriptsCallTheOrgFunctionsWithParameters()
        {
            // Entries of this dictionary become the script variables org and uid.
            Dictionary<string, object> p = new Dictionary<string, object> { { "org", D2 }, { "uid", 770500011 } };

            // getPersonByOrg2(org, true) gives three executors with U11 twice, and distinctByID
            // reduces them to U11 and U13.
            List<TaskExecutor> persons = ScriptEngine.RunScript2<List<TaskExecutor>>("distinctByID(getPersonByOrg2(org, true))", p);
            Assert.Equal(new[] { D2 + "/770500011.S", D2 + "/770500013.S" }, Ids(persons));
            Assert.True(ScriptEngine.RunScriptByBool("containsByIDOnly(getPersonByOrg(org), '770500013')", ScriptEngine.CreateScriptContext(p)));
            Assert.False(ScriptEngine.RunScriptByBool("getPersonInOrg(org, '770500012').Count > 0", ScriptEngine.CreateScriptContext(p)));
            // Both of U11's executors share the last segment 770500011.S with U11's entry in D2's
            // list, so the intersection by ID has 2 entries.
            Assert.True(ScriptEngine.RunScriptByBool("andByID(getPersonByID(uid), getPersonByOrg(org)).Count == 2", ScriptEngine.CreateScriptContext(p)));
            // The second of U11's executors is on P3, whose owner dept is D2, named /总部/财务部.
            Assert.Equal("/总部/财务部", ScriptEngine.RunScriptByString("getOwnerDept(getPersonByID(uid))[1].Name", ScriptEngine.CreateScriptContext(p)));
            Assert.Equal(D2, ScriptEngine.RunScript2<string>("getOPByKind(getMainPersonByID(uid), '0')[0].ID", p));
        }

        [Fact]
        public void ScriptsCallTheContextFunctionsOnTheTaskOfTheRunningAction()
        {
            ITaskRunTimeEngine engine = TaskRunTimeEngineFactory.CreateInstance();
            ((TaskEngine)engine).SetExecutor(D2 + "/770500011.S", "/总部/财务部/张三");
            TaskControl tc = new TaskControl { Name = "报销", UnitCode = "U1" };
            tc.AddExecutor(new TaskExecutor { ID = D2 + "/770500011.S", Name = "/总部/财务部/张三" });
            // The flow starts in unit U1 with U11 and is advanced to U2 with U12, so there is a
            // previous step and a current one for the context functions to read.
            Task root = engine.Start(tc);
            TaskControl next = engine.AdvanceQuery(root.CloneFlow(root.ID));
            next.NextItems[0].UnitCode = "U2";
            next.NextItems[0].AddExecutor(new TaskExecutor { ID = D4 + "/770500012.S", Name = "/总部/审计部/李四" });
            engine.Advance(root, next);

            IContext context = WorkflowContextManager.ManagedContext.CurrentContext;
            // The script functions below take no arguments and read the current task, engine and
            // user from these context keys.
            context.Set("task", root.Nexts[0]);
            context.Set("taskRunTimeEngine", engine);
            context.Set("userFID", D4 + "/770500012.S");
            context.Set("userFName", "/总部/审计部/李四");

            // getCEIDOnly gives the bare id from userFID, and getCEName the last part of
            // userFName.
            Assert.Equal("770500012", ScriptEngine.RunScriptByString("getCEIDOnly()"));
            Assert.Equal("李四", ScriptEngine.RunScriptByString("getCEName()"));
            Assert.Equal(D2 + "/770500011.S", ScriptEngine.RunScriptByString("getFlowCreator()[0].ID"));
            // getPrevTE('U1') finds the executors of the earlier step by its unit code.
            Assert.Equal(D2 + "/770500011.S", ScriptEngine.RunScriptByString("getPrevTE('U1')[0].ID"));
            Assert.Equal(D4 + "/770500012.S", ScriptEngine.RunScriptByString("getATE('curr')[0].ID"));
            Assert.True(ScriptEngine.RunScriptByBool("getPrevTE('curr').Count == 1", null));
            Assert.Equal(D4 + "/770500012.S", ScriptEngine.RunScriptByString("getAFEs()[0].ID"));
            // U11 is not an executor of the current task, and doingAction('advance') is false at
            // this point.
            Assert.True(ScriptEngine.RunScriptByBool("containsByID(getATE(''), '770500011.S') == false && !doingAction('advance')", null));
        }

        [Fact]
        public void ScriptErrorsAndUnknownFunctions()
        {
            // An unfinished expression throws; the test accepts any exception type.
            Assert.ThrowsAny<Exception>(() => ScriptEngine.RunScript("getPersonByID(", null));
            Exception unknown = Assert.ThrowsAny<Exception>(() => ScriptEngine.RunScript("noSuchFunction(1)", null));
            Assert.Contains("noSuchFunction", unknown.Message);
            // When the type behind startProcess cannot be loaded, the message carries the code
            // prefix and the full type name.
            TypeLoadException missing = Assert.Throws<TypeLoadException>(() => ScriptEngine.RunScript("startProcess('P1')", null));
            Assert.Equal("000001$SCRIPT_FUNCTION_TARGET_NOT_FOUND:VALRELIO.Workflow.WorkflowEngines.Service.ServiceUtils, VALRELIO.Workflow.WorkflowEngines", missing.Message);
            // A known function called with too many arguments throws MissingMethodException, not
            // the parse error above.
            Assert.Throws<MissingMethodException>(() => ScriptEngine.RunScript("getPersonByID(1, 2, 3)", null));
        }
    }
}
