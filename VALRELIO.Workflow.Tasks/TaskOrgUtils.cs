/*
 * Turns org objects, entities, IDs and delimited strings into lists of TaskExecutor, and combines
 * such lists. Most lookups follow one path: GetParameterString flattens the argument into a
 * semicolon-joined ID string, an IOrgService from OrgServiceFactory runs the query, and
 * OrgToExecutorList2 copies each returned OrgObject's FullID and FullName into a new executor.
 * Role, dynamic role and post objects are expanded into people or org units by GetOrgUnitsByOwner2
 * or DoTEToTES, which branch on ObjectKind. The Distinct, And, Or and Contains helpers compare
 * executors either by the whole ID or by the key StringUtils.GetFileName(ID, '/') returns. No
 * state is kept between calls: a service is fetched per call or passed in.
 */
using System;
using System.Collections;
using System.Collections.Generic;


using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;

using VALRELIO.Workflow.Common;

using VALRELIO.Workflow.Orgs;

namespace VALRELIO.Workflow.Tasks
{
    /// <summary>
    /// 组织工具类
    /// </summary>
    public static class TaskOrgUtils
    {
        /// <summary>
        /// The kind string handed to OrgServiceFactory; every call through GetOrgService asks for a
        /// service of this fixed kind.
        /// </summary>
        public static string GetOrgKind()
        {
            return "";
        }

        public static IOrgService GetOrgService()
        {
            // Called at the start of each lookup method below rather than held in a field, so no
            // service reference is kept between calls.
            return OrgServiceFactory.GetOrgService(GetOrgKind());
        }

 
        /// <summary>
        /// 公共方法，将组织设置到任务执行者实体类
        /// </summary>
        /// <param name="obj">组织或人员</param>
        /// <param name="executor">任务执行者</param>
        public static void OrgToExecutor(OrgObject obj, TaskExecutor executor)
        {
            // Overwrites only ID and Name on the existing executor with the object's full ID and
            // full name; other TaskExecutor members keep their values. A null obj or executor
            // throws NullReferenceException.
            executor.ID = obj.FullID;
            executor.Name = obj.FullName;
        }

        /// <summary>
        /// 公共方法，从组织生成任务执行者
        /// </summary>
        /// <param name="obj">组织或人员</param>
        /// <returns>任务执行者</returns>
        public static TaskExecutor OrgToExecutor2(OrgObject obj)
        {
            // Builds a new executor, so the caller gets a separate instance for each OrgObject.
            TaskExecutor te = new TaskExecutor();

            OrgToExecutor(obj, te);

            return te;
        }

        /// <summary>
        /// 公共方法，从组织列表生成任务执行者列表
        /// </summary>
        /// <param name="objs">组织或人员</param>
        /// <param name="executors">任务执行者列表</param>
        public static void OrgToExecutorList(List<OrgObject> objs, List<TaskExecutor> executors)
        {
            // Appends to executors without clearing it, so repeated calls accumulate results and
            // input order is kept; an empty objs adds nothing.
            for (int i = 0; i < objs.Count; i++)
            {
                TaskExecutor te = OrgToExecutor2(objs[i]);

                executors.Add(te);
            }
        }

        /// <summary>
        /// 公共方法，从组织列表生成任务执行者列表
        /// </summary>
        /// <param name="objs">组织或人员</param>
        /// <returns>任务执行者列表</returns>
        public static List<TaskExecutor> OrgToExecutorList2(List<OrgObject> objs)
        {
            // Returns a new list even when objs is empty, so callers can iterate the result
            // without a null check; a null objs throws when its Count is read.
            List<TaskExecutor> executors = new List<TaskExecutor>();

            OrgToExecutorList(objs, executors);

            return executors;
        }

        /// <summary>
        /// 公共方法，将实体、任务执行者数组或者实体数组等类型的参数
        /// 变为id字符串类型
        /// </summary>
        /// <param name="param">实体、任务执行者数组或者实体数组等类型的参数</param>
        /// <returns>id字符串类型</returns>
        public static string GetParameterString(object param)
        {
            // Stays null for a null argument, an empty executor list, or an IList whose first
            // element is not an IEntity, and the service query that follows then receives null.
            string parameter = null;

            if (param == null)
            {

            }
            else
            {
                // This test must come before the IList test because List<T> also implements IList;
                // if the two were swapped, executor lists would be read through the entity branch
                // instead.
                if (param is List<TaskExecutor>) //任务执行者数组
                {
                    List<TaskExecutor> tes = (List<TaskExecutor>)param;
                    if (tes.Count == 0)
                    {

                    }
                    else
                    {
                        // Joins IDs with ';' in list order, so executors with IDs "a", "b", "c"
                        // give "a", then "a;b", then "a;b;c"; there is no trailing separator and
                        // duplicates are kept.
                        parameter = tes[0].ID;

                        for (int i = 1; i < tes.Count; i++)
                            parameter = string.Format("{0};{1}", parameter, tes[i].ID);
                    }
                }
                else if (param is string)
                {
                    // A string is returned as is, so an already joined "a;b" reaches the service
                    // unchanged.
                    parameter = (string)param;
                }
                else if (param is double)
                {
                    // Uses the current culture's number format, so a value such as 1.5 may render
                    // with a comma as the decimal separator.
                    parameter = ((double)param).ToString();
                }
                else if (param is int)
                {
                    parameter = ((int)param).ToString();
                }
                else if (param is long)
                {
                    parameter = ((long)param).ToString();
                }
                else if (param is IEntity)
                {
                    // A single entity contributes only its key value; a null key Value makes
                    // ToString throw.
                    parameter = ((IEntity)param).GetEntityKey().Value.ToString();
                }
                else if (param is IList) //实体数组
                {
                    IList entities = (IList)param;
                    if (entities.Count == 0)
                    {

                    }
                    else
                    {
                        // Only the first element's type is checked; every later element is also
                        // cast to IEntity, so a mixed list throws InvalidCastException at the
                        // first non-entity item.
                        if (entities[0] is IEntity)
                        {
                            parameter = ((IEntity)entities[0]).GetEntityKey().Value.ToString();

                            for (int i = 1; i < entities.Count; i++)
                                parameter = string.Format("{0};{1}", parameter, ((IEntity)entities[i]).GetEntityKey().Value.ToString());
                        }
                    }
                }
                else
                {
                    // Any other type, such as a float or decimal, is rejected with its runtime
                    // type name in the exception instead of being turned into a string.
                    throw new VALRELIOTaskException(TaskErrorCode.UNKNOW_PARAMETER_TYPE, param.GetType().ToString());
                }
            }

            return parameter;
        }

        /// <summary>
        /// 取指定人员ID，person仅支持单个人员ID
        /// </summary>
        /// <param name="person">人员ID，支持单个</param>
        /// <returns>${FL0B05206U2-t0D14228.csu192}列表</returns>
        public static List<TaskExecutor> GetPersonByID(object person)
        {
            // The pattern shared by most lookups here: get the service, flatten the argument with
            // GetParameterString, then convert the returned OrgObjects to executors.
            IOrgService service = GetOrgService();

            string parameter = GetParameterString(person);

            // The false flag is the only difference from GetMainPersonByID, which passes true;
            // GetPerson further down also passes true.
            List<OrgObject> objs = service.GetPersonByID(parameter, false);

            return OrgToExecutorList2(objs);
        }

        /// <summary>
        /// 取指定主职人员ID，person仅支持单个人员ID
        /// </summary>
        /// <param name="person">人员ID，支持单个</param>
        /// <returns>${FL0B05206U2-t0D14228.csu192}列表</returns>
        public static List<TaskExecutor> GetMainPersonByID(object person)
        {
            IOrgService service = GetOrgService();

            string parameter = GetParameterString(person);

            List<OrgObject> objs = service.GetPersonByID(parameter, true);

            return OrgToExecutorList2(objs);
        }

        /// <summary>
        /// 查询${FL09FBDA8U-I9BAA61S.csu189}下的人员列表，value仅支持单个人员ID
        /// </summary>
        /// <param name="org">${FL09FBDA8U-I9BAA61S.csu189}ID,支持单个</param>
        /// <param name="person">人员ID，支持单个</param>
        /// <returns>${FL0B05206U2-t0D14228.csu192}列表</returns>
        public static List<TaskExecutor> GetPersonInOrg(object org, string person)
        {
            IOrgService service = GetOrgService();

            string parameter = GetParameterString(org);

            // Only org goes through GetParameterString; person is handed to the service exactly as
            // given.
            List<OrgObject> objs = service.GetPersonInOrg(parameter, person);

            return OrgToExecutorList2(objs);
        }

        /// <summary>
        /// 根据${FL09FBDA8U-I9BAA61S.csu189}获得下属人员
        /// </summary>
        /// <param name="org">${FL09FBDA8U-I9BAA61S.csu189}ID，支持多个</param>
        /// <param name="include">是否包括内部口</param>
        /// <returns>${FL0B05206U2-t0D14228.csu192}列表</returns>
        public static List<TaskExecutor> GetPersonByOrg2(object org, bool include)
        {
            IOrgService service = GetOrgService();

            string parameter = GetParameterString(org);

            // include is forwarded unchanged as the service's second argument; GetPersonByOrg
            // always sets it to false.
            List<OrgObject> objs = service.GetPersonByOrg(parameter, include);

            return OrgToExecutorList2(objs);
        }

        /// <summary>
        /// 根据${FL09FBDA8U-I9BAA61S.csu189}获得下属人员
        /// </summary>
        /// <param name="org">${FL09FBDA8U-I9BAA61S.csu189}ID，支持多个</param>
        /// <returns>${FL0B05206U2-t0D14228.csu192}列表</returns>
        public static List<TaskExecutor> GetPersonByOrg(object org)
        {
            return GetPersonByOrg2(org, false);
        }

        /// <summary>
        /// 根据人员ID查详细的${FL0B05206U2-t1NV287130.csu192}和职位信息
        /// </summary>
        /// <returns>${FL09FBDA8U-I9BAA61S.csu189}列表</returns>
        public static List<TaskExecutor> GetOwnerOrg(object person, string value, string valueKind)
        {
            IOrgService service = GetOrgService();

            // A list of executors is handled entry by entry, each climbing to a parent that
            // matches value and valueKind; any other argument is flattened into one ID string and
            // resolved by a single GetPersonOwnerOrg query.
            if (person is List<TaskExecutor>)  //批量任务执行者取变成任务执行者取人
            {
                List<TaskExecutor> tes = (List<TaskExecutor>)person;

                List<TaskExecutor> retTes = new List<TaskExecutor>();

                for (int i = 0; i < tes.Count; i++)
                {
                    TaskExecutor te = tes[i];
                    //截取到部门，不继续查找本期完成的预留实现
                    if(value.Equals(""))
                    {
                        // With an empty value no service call is made: a new executor is built
                        // from StringUtils.GetFileDir applied to the ID and to the Name. This is
                        // the path GetOwnerPos, GetOwnerDept2, GetOwnerOrgByLevel and
                        // GetOwnerOrgByKind take for a list argument. A null value throws at the
                        // Equals call above.
                        TaskExecutor te2 = new TaskExecutor();
                        te2.ID = StringUtils.GetFileDir(te.ID);
                        te2.Name = StringUtils.GetFileDir(te.Name);
                        retTes.Add(te2);
                        continue;
                    }

                    OrgObject parentOrg = null;

                    // Any exception from the query, including the index error when it returns an
                    // empty list, is swallowed and the entry is skipped, so one failing entry does
                    // not stop the others.
                    try
                    {
                        List<OrgObject> parentOrgs = service.GetOrgParent(te.ID, value, valueKind);

                        // Only the first parent returned is kept; any further matches are dropped.
                        parentOrg = parentOrgs[0];
                    }
                    catch
                    {
                        parentOrg = null;
                    }

                    if (parentOrg == null)
                        continue;

                    TaskExecutor parentTe = OrgToExecutor2(parentOrg);

                    retTes.Add(parentTe);
                }

                return retTes;
            }
            else  //兼容单个任务执行者取变成任务执行者取人
            {
                // A single value, string, entity or entity list is flattened into one ID string,
                // and all owner orgs come back from one query.
                string parameter = GetParameterString(person);

                List<OrgObject> objs = service.GetPersonOwnerOrg(parameter);

                return OrgToExecutorList2(objs);
            }
        }

        /// <summary>
        /// 根据人员ID查相应的${FL0B05206R-U3OCTLKV.csu192}
        /// </summary>
        /// <param name="person">人员对象ID，支持多值</param>
        /// <returns>${FL09FBDA8U-I9BAA61S.csu189}列表</returns>
        public static List<TaskExecutor> GetOwnerPos(object person)
        {
            // Passes an empty value, so for an executor-list argument GetOwnerOrg derives each
            // entry locally instead of querying parents.
            List<TaskExecutor> allOrgs = GetOwnerOrg(person, "", "");

            List<TaskExecutor> postOrgs = new List<TaskExecutor>();

            for (int i = 0; i < allOrgs.Count; i++)
            {
                TaskExecutor te = allOrgs[i];

                // Keeps only entries whose OrgObject reports Dept; every other kind is dropped,
                // and the order of the kept entries is preserved.
                if (te.OrgObject.ObjectKind == OrgObjectKind.Dept)
                    postOrgs.Add(te);
            }

            return postOrgs;
        }

        /// <summary>
        /// 根据人员ID查相应的${FL0B05206S-PC6AWVST.csu192}，此处是为了${FL0B05206S-F2CAG6UD.csu192}而创建的实现
        /// </summary>
        /// <param name="person">人员对象ID，支持多值</param>
        /// <returns>${FL09FBDA8U-I9BAA61S.csu189}列表</returns>
        public static List<TaskExecutor> GetOwnerDept2(object person, string value, string valueKind)
        {
            // Like GetOwnerPos it asks GetOwnerOrg with an empty value and kind, but keeps every
            // entry: Dept entries are replaced by new executors, and all others pass through as
            // the same instance.
            List<TaskExecutor> allOrgs = GetOwnerOrg(person, "", "");

            List<TaskExecutor> retOrgs = new List<TaskExecutor>();

            for(int i=0;i<allOrgs.Count;i++)
            {
                TaskExecutor te = allOrgs[i];

                if (te.OrgObject.ObjectKind == OrgObjectKind.Dept)
                {
                    TaskExecutor teDept = new TaskExecutor();

                    // The replacement carries only the GetFileDir results of ID and Name; no other
                    // member of the source executor is copied.
                    teDept.ID = StringUtils.GetFileDir(te.ID);
                    teDept.Name = StringUtils.GetFileDir(te.Name);

                    retOrgs.Add(teDept);
                }
                else
                    retOrgs.Add(te);
            }

            return retOrgs;
        }

        /// <summary>
        /// 根据人员ID查相应的${FL0B05206S-PC6AWVST.csu192}
        /// </summary>
        ///  <param name="person">人员对象ID，支持多值</param>
        /// <returns>${FL09FBDA8U-I9BAA61S.csu189}列表</returns>
        public static List<TaskExecutor> GetOwnerDept(object person)
        {
            return GetOwnerDept2(person, "", "");
        }

        /// <summary>
        /// 根据人员ID查相应的指定级别${FL09FBDA8U-I9BAA61S.csu189}
        /// </summary>
        /// <returns>${FL09FBDA8U-I9BAA61S.csu189}列表</returns>
        public static List<TaskExecutor> GetOwnerOrgByLevel(object person, string level)
        {
            // The owners are then passed to GetParentOrgByLevel, whose GetParameterString call
            // joins their IDs into one semicolon-separated string for a single parent query.
            List<TaskExecutor> owners = GetOwnerOrg(person, "","");

            return GetParentOrgByLevel(owners, level);
        }

        /// <summary>
        /// 根据指定的人员级别${FL09FBDA8U-I9BAA61S.csu189}种类
        /// </summary>
        /// <returns>${FL09FBDA8U-I9BAA61S.csu189}列表</returns>
        public static List<TaskExecutor> GetOwnerOrgByKind(object person, string kind)
        {
            // Same two steps as GetOwnerOrgByLevel, but the parent query filters by kind through
            // GetParentOrg with "kind".
            List<TaskExecutor> owners = GetOwnerOrg(person,"","");

            return GetParentOrgByKind(owners, kind);
        }

        /// <summary>
        /// 根据${FL09FBDA8U-I9BAA61S.csu189}ID查${FL09FBDA8U-I9BAA61S.csu189}信息
        /// </summary>
        /// <param name="org">人员对象ID，支持多值</param>
        /// <returns>${FL09FBDA8U-I9BAA61S.csu189}列表</returns>
        public static List<TaskExecutor> GetOrgByID(object org)
        {
            IOrgService service = GetOrgService();

            string parameter = GetParameterString(org);

            List<OrgObject> objs = service.GetOrgByID(parameter);

            return OrgToExecutorList2(objs);
        }

        /// <summary>
        /// 根据id获得下属人员集合或者本身
        /// </summary>
        /// <param name="id">$对象UID</param>
        /// <param name="person">是否需要取到人员</param>
        /// <param name="all">是否取包含下级单位的下级人员</param>
        /// <returns>人员集合</returns>
        public static List<TaskExecutor> GetOrgOrPersonByID(object id, bool person, bool all)
        {
            // When either flag is set, each object found is expanded to people; only when both are
            // false are the org objects themselves returned through GetOrgByID.
            if (person || all)
            {
                List<TaskExecutor> tes = new List<TaskExecutor>();

                IOrgService service = GetOrgService();

                string parameter = GetParameterString(id);

                List<OrgObject> objs = service.GetOrgByID(parameter);

                // Person objects are converted directly; every other kind is asked for its people
                // with GetPersonByOrg on its FullID.
                for (int i = 0; i < objs.Count; i++)
                {
                    if(objs[i].ObjectKind == OrgObjectKind.Person)
                    {
                        TaskExecutor te = OrgToExecutor2(objs[i]);

                        tes.Add(te);
                    }
                    else
                    {
                        // all becomes the service's second flag, so person=true with all=false
                        // still expands orgs, but with false there; for an org unit that is
                        // GetPersonByOrg(fullId, false).
                        List<OrgObject> persons = service.GetPersonByOrg(objs[i].FullID, all);

                        OrgToExecutorList(persons, tes);
                    }
                }

                return tes;
            }
            else
                return GetOrgByID(id);
        }

        /// <summary>
        /// 根据级别查父${FL09FBDA8U-I9BAA61S.csu189}
        /// </summary>
        /// <param name="org">${FL09FBDA8U-I9BAA61S.csu189}ID，支持多值</param>
        /// <param name="level">${FL09FBDA8U-I9BAA61S.csu189}级别</param>
        /// <returns>${FL09FBDA8U-I9BAA61S.csu189}列表</returns>
        public static List<TaskExecutor> GetParentOrgByLevel(object org, string level)
        {
            // The literal "level" tells GetOrgParent how to read value; GetParentOrgByKind passes
            // "kind" instead.
            return GetParentOrg(org, level, "level");
        }

        /// <summary>
        /// 根据级别查父${FL09FBDA8U-I9BAA61S.csu189}
        /// </summary>
        /// <param name="org">${FL09FBDA8U-I9BAA61S.csu189}ID，支持多值</param>
        ///<param name="kind">${FL09FBDA8U-I9BAA61S.csu189}种类</param>
        /// <returns>${FL09FBDA8U-I9BAA61S.csu189}列表</returns>
        public static List<TaskExecutor> GetParentOrgByKind(object org, string kind)
        {
            return GetParentOrg(org, kind, "kind");
        }

        /// <summary>
        /// 根据级别查父${FL09FBDA8U-I9BAA61S.csu189}
        /// </summary>
        /// <param name="org">${FL09FBDA8U-I9BAA61S.csu189}ID，支持多值</param>
        /// <param name="value">${FL09FBDA8U-I9BAA61S.csu189}级别或${FL09FBDA8U-I9BAA61S.csu189}种类</param>
        /// <param name="kind">表识value是${FL09FBDA8U-I9BAA61S.csu189}级别或${FL09FBDA8U-I9BAA61S.csu189}种类的字符串之一</param>
        /// <returns>${FL09FBDA8U-I9BAA61S.csu189}列表</returns>
        public static List<TaskExecutor> GetParentOrg(object org, string value, string kind)
        {
            IOrgService service = GetOrgService();

            string parameter = GetParameterString(org);

            // All IDs flattened from org go into one call, and OrgToExecutorList2 keeps the order
            // the service returns.
            List<OrgObject> objs = service.GetOrgParent(parameter, value, kind);

            return OrgToExecutorList2(objs);
        }

        /// <summary>
        /// 根据关系类型查相关单位
        /// </summary>
        /// <param name="org">${FL09FBDA8U-I9BAA61S.csu189}ID，支持多值</param>
        /// <param name="relation">关系类型字符串</param>
        /// <returns>${FL09FBDA8U-I9BAA61S.csu189}列表</returns>
        public static List<TaskExecutor> GetOrgRelatedOrgUnit(object org, string relation)
        {
            IOrgService service = GetOrgService();

            string parameter = GetParameterString(org);

            List<OrgObject> objs = service.GetOrgRelationOrgUnit(parameter, relation);

            return OrgToExecutorList2(objs);
        }

        /// <summary>
        /// 根据关系类型查相关单位
        /// </summary>
        /// <param name="org">人员ID，支持多值</param>
        /// <param name="relation">关系类型字符串</param>
        /// <returns>${FL09FBDA8U-I9BAA61S.csu189}列表</returns>
        public static List<TaskExecutor> GetPersonRelatedOrgUnit(object org, string relation)
        {
            IOrgService service = GetOrgService();

            string parameter = GetParameterString(org);

            // Same pattern as GetOrgRelatedOrgUnit, but the service method starts from people
            // rather than from org units.
            List<OrgObject> objs = service.GetPersonRelationOrgUnit(parameter, relation);

            return OrgToExecutorList2(objs);
        }

        /// <summary>
        /// 给${FL07E6BEAU-ICRAB5I5.csu219}驱动带代理管理者比第二个参数设计的参数
        /// </summary>
        /// <param name="fid">组织fid</param>
        public static List<TaskExecutor> GetPersons(string fid)
        {
            // Only FullID is set on the temporary object, and range is null, so GetParameterString
            // gives a null range to the role and post branches of the overload.
            OrgObject oobj = new OrgObject();
            oobj.FullID = fid;

            List<OrgObject> persons = GetPersons(null, oobj);

            return OrgToExecutorList2(persons);
        }

        /// <summary>
        /// 给${FL07E6BEAU-ICRAB5I5.csu219}驱动带代理管理者比第二个参数设计的参数
        /// </summary>
        /// <param name="range">范围组织</param>
        /// <param name="oobj">组织对象</param>
        /// <param name="all">是否获取到下级所有人员</param>
        public static List<OrgObject> GetPersons(object range, OrgObject oobj, bool all = true)
        {
            IOrgService service = GetOrgService();

            List<OrgObject> objs = null;
            // OrgUnit and Dept are expanded directly through the service with the all flag; Role,
            // DynaRole and Post go through GetOrgUnitsByOwner2 with person and all forced to true,
            // so the all argument affects only the first two kinds.
            if (oobj.ObjectKind == OrgObjectKind.OrgUnit)
                objs = service.GetPersonByOrg(oobj.FullID, all);
            else if (oobj.ObjectKind == OrgObjectKind.Dept)
                objs = service.GetPersonByOrg(oobj.FullID, all);
            else if (oobj.ObjectKind == OrgObjectKind.Role)                                  
                objs = TaskOrgUtils.GetOrgUnitsByOwner2(range, oobj.FullID, "role", true, true);
            else if (oobj.ObjectKind == OrgObjectKind.DynaRole)
                objs = TaskOrgUtils.GetOrgUnitsByOwner2(range, oobj.FullID, "role", true, true);
            else if (oobj.ObjectKind == OrgObjectKind.Post)                                  
                objs = TaskOrgUtils.GetOrgUnitsByOwner2(range, oobj.FullID, "pos", true, true);
            else
            {
                // Any other kind, such as a person, comes back as a one-item list holding the
                // given object itself.
                objs = new List<OrgObject>();
                objs.Add(oobj);
            }

            return objs;
        }

        /// <summary>
        /// 根据owner,treekind查范围内的组织
        /// </summary>
        /// <param name="range">范围组织</param>
        /// <param name="owner">对象</param>
        /// <param name="treeKind">树类别</param>
        /// <param name="person">是否获取到人员</param>
        /// <param name="all">是否获取到下级所有人员</param>
        /// <returns>组织列表</returns>
        public static List<OrgObject> GetOrgUnitsByOwner2(object range, string owner, string treeKind, bool person, bool all)
        {
            // The first query lists the members of owner in the given tree, within range; when
            // neither flag is set, that list is returned as is.
            IOrgService service = GetOrgService();

            string parameter = GetParameterString(range);

            List<OrgObject> orgObjs = service.GetOrgUnitByOwner(parameter, owner, treeKind);

            // Expands each member: persons are kept, org units and depts are replaced by their
            // people, and roles, dynamic roles and posts recurse into this method with both flags
            // true, so recursion depth follows how roles and posts nest in the tree.
            if (person || all)
            {
                List<OrgObject> retObjs = new List<OrgObject>();

                for (int i = 0; i < orgObjs.Count; i++)
                {
                    OrgObject oo = orgObjs[i];

                    List<OrgObject> objs = null;

                    // A person is added here and leaves objs null, so the null check below skips
                    // it; kinds not listed also leave objs null and are dropped.
                    if (oo.ObjectKind == OrgObjectKind.Person)
                        retObjs.Add(oo);
                    else if (oo.ObjectKind == OrgObjectKind.OrgUnit)
                        objs = service.GetPersonByOrg(oo.FullID, all);
                    else if (oo.ObjectKind == OrgObjectKind.Dept)
                        objs = service.GetPersonByOrg(oo.FullID, all);
                    else if (oo.ObjectKind == OrgObjectKind.Role)
                        objs = TaskOrgUtils.GetOrgUnitsByOwner2(range,oo.FullID, "role",true, true);
                    else if (oo.ObjectKind == OrgObjectKind.DynaRole)
                        objs = TaskOrgUtils.GetOrgUnitsByOwner2(range, oo.FullID, "role", true, true);
                    else if (oo.ObjectKind == OrgObjectKind.Post)
                        objs = TaskOrgUtils.GetOrgUnitsByOwner2(range, oo.FullID, "pos", true, true);

                    if (objs == null)
                        continue;

                    retObjs.AddRange(objs);
                }

                // The expanded path returns a new list, while the unexpanded path returns the
                // service's own list instance.
                return retObjs;
            }
            else
                return orgObjs;
        }

        /// <summary>
        /// 根据owner,treekind查范围内的组织
        /// </summary>
        /// <param name="range">范围组织</param>
        /// <param name="owner">对象</param>
        /// <param name="treeKind">树类别</param>
        /// <param name="person">是否往取人员</param>
        /// <param name="all">是否取下级所有人员</param>
        /// <returns>任务执行者列表</returns>
        public static List<TaskExecutor> GetOrgUnitsByOwner(object range, string owner, string treeKind, bool person, bool all)
        {
            // Converts the OrgObject result of GetOrgUnitsByOwner2 into executors in the same
            // order.
            List<OrgObject> objs = GetOrgUnitsByOwner2(range, owner, treeKind, person, all);

            return OrgToExecutorList2(objs);
        }

        /// <summary>
        /// 根据id查任务执行者列表（类似查角色任务执行者）
        /// </summary>
        /// <param name="id">组织对象ID</param>
        /// <param name="treeKind">组织树种类</param>
        /// <returns>任务执行者列表</returns>
        public static List<TaskExecutor> GetOrgUnitByID(object id, string treeKind)
        {
            IOrgService service = GetOrgService();

            string parameter = GetParameterString(id);

            // treeKind is forwarded to the service together with the flattened ID string.
            List<OrgObject> objs = service.GetOrgObjectByID(parameter, treeKind);

            return OrgToExecutorList2(objs);
        }

        /// <summary>
        /// 取${FL071115DCG-E8DB8I7K.csu150}用的任务执行人
        /// </summary>
        public static TaskExecutor GetCurrentUserOnly()
        {
            List<TaskExecutor>  currentTes =  GetCurrentUserOnly2();

            // Index 0 requires at least one current user; an empty list throws
            // ArgumentOutOfRangeException.
            return currentTes[0];
        }

        /// <summary>
        /// 取${FL071115DCG-E8DB8I7K.csu150}用的任务执行人
        /// </summary>
        public static List<TaskExecutor> GetCurrentUserOnly2()
        {
            List<TaskExecutor> currentTes = GetCurrentUser();

            // A single user is returned without copying; otherwise entries that share the
            // GetFileName key collapse to the first one.
            if (currentTes.Count == 1)
                return currentTes;

            return DistinctExecutorsByID(currentTes);
        }

        /// <summary>
        /// 取${FL071115DCG-E8DB8I7K.csu150}用的任务执行人
        /// </summary>
        public static List<TaskExecutor> GetCurrentUser()
        {
            // OrgUtils supplies the current users as OrgObjects, and each becomes an executor
            // carrying its full ID and full name.
            List<OrgObject> currentObjs = OrgUtils.GetCurrentUsers();

            return TaskOrgUtils.OrgToExecutorList2(currentObjs);
        }

        /// <summary>
        /// 根据用户fullid，fullname获得userName pureFullName
        /// </summary>
        /// <param name="fullID">用户fullid</param>
        /// <param name="fullName">用户fullname</param>
        /// <param name="userName">户名</param>
        /// <param name="deptName">用户部门</param>
        public static void GetUserAndDeptName(string fullID, string fullName, out string userName, out string deptName)
        {

            // A fullID without '/' is read as a bare name: userName is the whole fullName and
            // deptName is empty. A null fullID throws here.
            if (fullID.IndexOf('/') >= 0)
            {

                string fidDept = fullID;

                string nameDept = fullName;

                string suffix = StringUtils.GetFileSuffix(fidDept);

                // Walks fullID and fullName upward together, one GetFileDir2 step on each per
                // pass, until the ID's GetFileSuffix result equals "D" or the ID runs out;
                // nameDept stays aligned with fidDept only while both paths have matching levels.
                while (!suffix.Equals("D"))
                {

                    fidDept = StringUtils.GetFileDir2(fidDept);
                    nameDept = StringUtils.GetFileDir2(nameDept);

                    // Stops once trimming leaves nothing, which ends the loop for an ID that has
                    // no level with that suffix.
                    if (string.IsNullOrEmpty(fidDept))
                    {

                        break;

                    }

                    suffix = StringUtils.GetFileSuffix(fidDept);

                }

                // userName always comes from the untrimmed fullName, while deptName comes from the
                // trimmed copy.
                userName = StringUtils.GetFileName(fullName, '/');

                deptName = StringUtils.GetFileName(nameDept, '/');

            }
            else
            {

                userName = fullName;

                deptName = "";

            }

        }

        /// <summary>
        /// 根据fid合并任务执行者，取or关系的方法
        /// 注意，该方法不改变taskexecutor列表本身，返回新的列表
        /// </summary>
        /// <param name="executors">任务执行者列表</param>
        /// <returns>任务执行者列表</returns>
        public static List<TaskExecutor> DistinctExecutorsByFID(List<TaskExecutor> executors)
        {

            // Keyed by the exact ID, so the first executor with a given ID is kept and later ones
            // are dropped; IDs "a", "b", "a" give two entries, with the first "a" instance kept. A
            // null ID throws ArgumentNullException from the dictionary.
            Dictionary<string, TaskExecutor> dict = new Dictionary<string, TaskExecutor>();

            for (int i = 0; i < executors.Count; i++)
                if (dict.ContainsKey(executors[i].ID))
                    continue;
                else
                    dict.Add(executors[i].ID, executors[i]);

            List<TaskExecutor> retExecutors = new List<TaskExecutor>();

            // Output order comes from enumerating the Dictionary, which is not documented to
            // preserve insertion order.
            foreach (KeyValuePair<string, TaskExecutor> pair in dict)
                retExecutors.Add(pair.Value);

            return retExecutors;

        }

        /// <summary>
        /// 根据id合并任务执行者的方法
        /// 注意，该方法不改变taskexecutor列表本身，返回新的列表
        /// </summary>
        /// <param name="executors">任务执行者列表</param>
        /// <returns>任务执行者列表</returns>
        public static List<TaskExecutor> DistinctExecutorsByID(List<TaskExecutor> executors)
        {

            // Same as DistinctExecutorsByFID, but keyed by StringUtils.GetFileName(ID, '/'), so
            // executors with different full IDs that share that key are merged.
            Dictionary<string, TaskExecutor> dict = new Dictionary<string, TaskExecutor>();

            string sID= null;

            for (int i = 0; i < executors.Count; i++)
            {
                sID = StringUtils.GetFileName(executors[i].ID, '/');

                if (dict.ContainsKey(sID))
                    continue;
                else
                    dict.Add(sID, executors[i]);

            }

            List<TaskExecutor> retExecutors = new List<TaskExecutor>();

            foreach (KeyValuePair<string, TaskExecutor> pair in dict)
                retExecutors.Add(pair.Value);

            return retExecutors;

        }

        /// <summary>
        /// 根据id合并任务执行者的方法
        /// 直接改变列表本身
        /// </summary>
        /// <param name="executors">任务执行者列表</param>
        public static void DistinctExecutorsByID2(List<TaskExecutor> executors)
        {

            // Same merge as DistinctExecutorsByID, but the result is written back into the
            // caller's list.
            Dictionary<string, TaskExecutor> dict = new Dictionary<string, TaskExecutor>();

            string sID = null;

            for (int i = 0; i < executors.Count; i++)
            {
                sID = StringUtils.GetFileName(executors[i].ID, '/');

                if (dict.ContainsKey(sID))
                    continue;
                else
                    dict.Add(sID, executors[i]);

            }

            List<TaskExecutor> retExecutors = new List<TaskExecutor>();

            foreach (KeyValuePair<string, TaskExecutor> pair in dict)
                retExecutors.Add(pair.Value);

            // The deduplicated copy is built before clearing, because clearing first would discard
            // the entries still to be read; afterwards every holder of this list sees the merged
            // contents.
            executors.Clear();

            executors.AddRange(retExecutors);

        }

        /// <summary>
        /// 根据fid合并任务执行者并取and关系
        /// 注意，该方法不改变taskexecutor列表本身，返回新的列表
        /// </summary>
        /// <param name="src">任务执行者列表</param>
        /// <returns>任务执行者列表</returns>
        public static List<TaskExecutor> ExecutorsAndByFID(params List<TaskExecutor>[] src)
        {
            // src must hold at least one list, otherwise src[0] throws; the result keeps the order
            // and duplicates of first.
            List<TaskExecutor> first = src[0];
            List<TaskExecutor> other = null;

            List<TaskExecutor> retExecutors = new List<TaskExecutor>();

            // Starts true, so with only one list the inner loop never runs and every item of first
            // is returned.
            bool found = true;

            Dictionary<string, TaskExecutor> dict = new Dictionary<string, TaskExecutor>();

            for (int i = 0; i < first.Count; i++)
            {
                // An item survives only if it is found in every other list; the first list that
                // lacks it breaks the loop with found false. For [A,B], [B,C], [B,D] the result is
                // [B], and A breaks at the second list.
                for (int n = 1; n < src.Length; n++)
                {
                    found = false;

                    other = src[n];

                    // Scans the whole list even after a match, so cost grows with the product of
                    // the list sizes.
                    for (int j = 0; j < other.Count; j++)
                    {
                        if (other[j].ID.Equals(first[i].ID))
                            found = true;
                    }

                    if (found)
                        continue;
                    else
                        break;
                }

                //加一个标志判断循环中断时是否已经查找到了   add 2010.08.23
                if (found)
                    retExecutors.Add(first[i]);
            }

            return retExecutors;
        }

        /// <summary>
        /// 根据fid合并任务执行者并取and关系
        /// 参见<see cref="VALRELIO.Workflow.Tasks.TaskOrgUtils.ExecutorsAndByFID"/>
        /// </summary>
        /// <param name="src1">任务执行者列表1</param>
        /// <param name="src2">任务执行者列表2</param>
        /// <returns>任务执行者列表</returns>
        public static List<TaskExecutor> ExecutorsAndByFID2(List<TaskExecutor> src1, List<TaskExecutor> src2)
        {
            return ExecutorsAndByFID(src1, src2);
        }

        /// <summary>
        /// 根据id合并任务执行者并取and关系
        /// 注意，该方法不改变taskexecutor列表本身，返回新的列表
        /// </summary>
        /// <param name="src">任务执行者列表</param>
        /// <returns>任务执行者列表</returns>
        public static List<TaskExecutor> ExecutorsAndByID(params List<TaskExecutor>[] src)
        {
            // Same intersection as ExecutorsAndByFID, but it compares the GetFileName key of each
            // ID instead of the whole ID.
            List<TaskExecutor> first = src[0];
            List<TaskExecutor> other = null;

            List<TaskExecutor> retExecutors = new List<TaskExecutor>();

            bool found = true;

            Dictionary<string, TaskExecutor> dict = new Dictionary<string, TaskExecutor>();

            for (int i = 0; i < first.Count; i++)
            {
                // The key of the first-list item is computed once, before looping over the other
                // lists.
                string firstID = StringUtils.GetFileName(first[i].ID, '/');

                for (int n = 1; n < src.Length; n++)
                {
                    found = false;

                    other = src[n];

                    for (int j = 0; j < other.Count; j++)
                    {
                        string otherID = StringUtils.GetFileName(other[j].ID, '/');

                        if (otherID.Equals(firstID))
                            found = true;
                    }

                    if (found)
                        continue;
                    else
                        break;
                }

                //加一个标志判断循环中断时是否已经查找到了   add 2010.08.23
                if (found)
                    retExecutors.Add(first[i]);

            }

            return retExecutors;
        }

        /// <summary>
        /// 根据fid合并任务执行者的方法
        /// 注意，该方法不改变taskexecutor列表本身，返回新的列表
        /// </summary>
        /// <param name="src">被合并任务执行者列表</param>
        /// <returns>任务执行者列表</returns>
        public static List<TaskExecutor> ExecutorsOrByFID(params List<TaskExecutor>[] src)
        {

            // Union over all lists in argument order that keeps the first executor seen with each
            // exact ID; [A,B] and [B,C] give A, B and C, with B taken from the first list. An
            // empty src gives an empty list.
            Dictionary<string, TaskExecutor> dict = new Dictionary<string, TaskExecutor>();

            for (int j = 0; j < src.Length; j++)
            {

                List<TaskExecutor> temp = src[j];

                for (int i = 0; i < temp.Count; i++)
                    if (dict.ContainsKey(temp[i].ID))
                        continue;
                    else
                        dict.Add(temp[i].ID, temp[i]);

            }

            List<TaskExecutor> retExecutors = new List<TaskExecutor>();

            foreach (KeyValuePair<string, TaskExecutor> pair in dict)
                retExecutors.Add(pair.Value);

            return retExecutors;

        }

        /// <summary>
        /// 根据fid合并任务执行者的方法
        /// 参见<see cref="VALRELIO.Workflow.Tasks.TaskOrgUtils.ExecutorsOrByFID"/>
        /// </summary>
        /// <param name="src1">任务执行者列表1</param>
        /// <param name="src2">任务执行者列表2</param>
        /// <returns>任务执行者列表</returns>
        public static List<TaskExecutor> ExecutorsOrByFID2(List<TaskExecutor> src1, List<TaskExecutor> src2)
        {
            return ExecutorsOrByFID(src1, src2);
        }

        /// <summary>
        /// 根据id合并任务执行者的方法
        /// 注意，该方法不改变taskexecutor列表本身，返回新的列表
        /// </summary>
        /// <param name="src">被合并任务执行者列表</param>
        /// <returns>任务执行者列表</returns>
        public static List<TaskExecutor> ExecutorsOrByID(params List<TaskExecutor>[] src)
        {

            // Union as in ExecutorsOrByFID, keyed by the GetFileName part of each ID.
            Dictionary<string, TaskExecutor> dict = new Dictionary<string, TaskExecutor>();

            for (int j = 0; j < src.Length; j++)
            {

                List<TaskExecutor> temp = src[j];

                for (int i = 0; i < temp.Count; i++)
                {

                    string fileName = StringUtils.GetFileName(temp[i].ID, '/');

                    if (dict.ContainsKey(fileName))
                        continue;
                    else
                        dict.Add(fileName, temp[i]);

                }

            }

            List<TaskExecutor> retExecutors = new List<TaskExecutor>();

            foreach (KeyValuePair<string, TaskExecutor> pair in dict)
                retExecutors.Add(pair.Value);

            return retExecutors;

        }

        /// <summary>
        /// src列表中是否包含指定的fid
        /// </summary>
        /// <param name="src">检查目标列表</param>
        /// <param name="fid">被检查fid</param>
        /// <returns>是否包含</returns>
        public static bool ExecutorsContainsByFID(List<TaskExecutor> src, string fid)
        {
            // Linear scan with an exact, case-sensitive string comparison; a null ID in src
            // throws, while a null fid simply returns false.
            for (int i = 0; i < src.Count; i++)
            {
                TaskExecutor te = src[i];

                if (te.ID.Equals(fid))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// src列表中是否包含指定的id
        /// </summary>
        /// <param name="src">检查目标列表</param>
        /// <param name="id">被检查id</param>
        /// <returns>是否包含</returns>
        public static bool ExecutorsContainsByID(List<TaskExecutor> src, string id)
        {
            for (int i = 0; i < src.Count; i++)
            {
                TaskExecutor te = src[i];

                // Compares the GetFileName key of each ID with id exactly as given, so id must
                // already be in that short form.
                string temp = StringUtils.GetFileName(te.ID, '/');

                if (temp.Equals(id))
                    return true;

            }

            return false;

        }

        /// <summary>
        /// src列表中是否包含指定的id，id是最后一级
        /// </summary>
        /// <param name="src">检查目标列表</param>
        /// <param name="id">被检查id</param>
        /// <returns>是否包含</returns>
        public static bool ExecutorsContainsByIDOnly(List<TaskExecutor> src, string id)
        {
            for (int i = 0; i < src.Count; i++)
            {
                TaskExecutor te = src[i];

                // Uses GetFileNameOnly rather than GetFileName with '/', the same key DoTEToTES
                // uses for its lookups.
                string temp = StringUtils.GetFileNameOnly(te.ID);

                if (temp.Equals(id))
                    return true;

            }

            return false;

        }

        /// <summary>
        /// 根据实体数组取相应的属性值的数组
        /// </summary>
        /// <param name="src">实体数组</param>
        /// <param name="attribute">属性名</param>
        /// <returns>属性值数组</returns>
        public static IList GetEntitiesEnum(IList src, string attribute)
        {

            // Each element is cast to IEntity and then to IAccessor, so every element must
            // implement both or InvalidCastException is thrown; values are read by attribute name
            // and kept in source order.
            List<object> retList = new List<object>();

            for (int i = 0; i < src.Count; i++)
            {

                IEntity entity = (IEntity)src[i];

                retList.Add(((IAccessor)entity)[attribute]);

            }

            return retList;

        }

        /// <summary>
        /// 根据TE字符串取对应人员（含代理）任务执行者
        /// </summary>
        /// <param name="person">人员TE字符串</param>
        /// <param name="tes">任务执行者列表</param>
        public static void GetPerson(string person, List<TaskExecutor> tes, IOrgService service)
        {
            // Passes true, as GetMainPersonByID does, and appends to tes without clearing it.
            List<OrgObject> objs = service.GetPersonByID(person, true);

            for (int i = 0; i < objs.Count; i++)
            {
                TaskExecutor te = TaskOrgUtils.OrgToExecutor2(objs[i]);

                tes.Add(te);
            }
        }

        /// <summary>
        /// 相当于基于act场景的deptgen功能
        /// </summary>
        public static void GetOrg(string org, List<TaskExecutor> tes, IOrgService service)
        {
            // Appends every object the service returns for the ID string to tes.
            List<OrgObject> objs = service.GetOrgByID(org);

            for (int i = 0; i < objs.Count; i++)
            {
                TaskExecutor te = TaskOrgUtils.OrgToExecutor2(objs[i]);

                tes.Add(te);
            }
        }


        /// <summary>
        /// 相当于基于mts场景的deptgen功能
        /// </summary>
        public static void GetOrg2(string org, List<TaskExecutor> tes, IOrgService service, string treeKind)
        {
            // Passes null as the range argument, whereas GetOrgUnitsByOwner2 passes the flattened
            // range.
            List<OrgObject> objs = service.GetOrgUnitByOwner(null, org, treeKind);

            for (int i = 0; i < objs.Count; i++)
            {
                TaskExecutor te = TaskOrgUtils.OrgToExecutor2(objs[i]);

                tes.Add(te);
            }
        }

        /// <summary>
        /// 根据${FL0B05206S-H986+136.csu155}信息计算得到相应的group等任务执行者
        /// </summary>
        /// <param name="te">任务执行者</param>
        /// <param name="tes">结果列表</param>
        public static void DoTEToTES(TaskExecutor te, List<TaskExecutor> tes, IOrgService service)
        {
            // Branches on the executor's kind, using GetFileNameOnly(te.ID) as the lookup key:
            // persons go through GetPerson, org units and depts through GetOrg, roles and dynamic
            // roles through GetOrg2 with "role", and posts with "pos"; any other kind is appended
            // unchanged.
            if (te.OrgObject.ObjectKind == OrgObjectKind.Person)
                GetPerson(StringUtils.GetFileNameOnly(te.ID), tes, service);
            else if (te.OrgObject.ObjectKind == OrgObjectKind.OrgUnit)
                GetOrg(StringUtils.GetFileNameOnly(te.ID), tes, service);
            else if (te.OrgObject.ObjectKind == OrgObjectKind.Dept)
                GetOrg(StringUtils.GetFileNameOnly(te.ID), tes, service);
            else if (te.OrgObject.ObjectKind == OrgObjectKind.Role)
                GetOrg2(StringUtils.GetFileNameOnly(te.ID), tes, service, "role");
            else if (te.OrgObject.ObjectKind == OrgObjectKind.DynaRole)
                GetOrg2(StringUtils.GetFileNameOnly(te.ID), tes, service, "role");
            else if (te.OrgObject.ObjectKind == OrgObjectKind.Post)
                GetOrg2(StringUtils.GetFileNameOnly(te.ID), tes, service, "pos");
            else
                tes.Add(te);
        }

        /// <summary>
        /// 取任务执行者列表，该列表可能是${FL05703BAG-B3220B69.csu90}、groupgen
        /// </summary>
        public static List<TaskExecutor> TESToTES(List<TaskExecutor> tes)
        {
            // Only roles, dynamic roles and posts are expanded; every other executor, persons
            // included, is copied across as the same instance.
            List<TaskExecutor> retTES = new List<TaskExecutor>();

            // One service is fetched from the factory directly and shared by every expansion in
            // the loop.
            IOrgService service = OrgServiceFactory.GetOrgService("");

            for (int i = 0; i < tes.Count; i++)
            {
                TaskExecutor te = tes[i];

                if (te.OrgObject.ObjectKind == OrgObjectKind.Role)
                    DoTEToTES(te, retTES, service);
                else if (te.OrgObject.ObjectKind == OrgObjectKind.DynaRole)
                    DoTEToTES(te, retTES, service);
                else if (te.OrgObject.ObjectKind == OrgObjectKind.Post)
                    DoTEToTES(te, retTES, service);
                else
                    retTES.Add(te);
            }

            return retTES;
        }

        /// <summary>
        /// 字典：键值对-->任务执行者（由于GTP.Workflow.Tasks程序集被GTP.Workflow.Common引用所以该方法放在此处而不是放在GTP.Workflow.Common程序集中）
        /// </summary>
        /// <param name="dict">键值对</param>
        /// <returns>任务执行者</returns>
        public static List<TaskExecutor> DictionaryToTaskExecutor(Dictionary<long, string> dict)
        {
            // Fetched once and shared by every GetPerson call in the loop.
            IOrgService service = OrgServiceFactory.GetOrgService("");

            List<TaskExecutor> retTES = new List<TaskExecutor>();

            // Each long key becomes an ID string resolved with GetPerson, which may add zero or
            // several executors per key.
            foreach (KeyValuePair<long, string> pair in dict)
                GetPerson(pair.Key.ToString(), retTES, service);

            return retTES;
        }

        /// <summary>
        /// 字典：键值对-->任务执行者（由于GTP.Workflow.Tasks程序集被GTP.Workflow.Common引用所以该方法放在此处而不是放在GTP.Workflow.Common程序集中）
        /// 用于${FL0B05206R-p9773JNV.csu157}
        /// </summary>
        /// <param name="dict">键值对</param>
        /// <returns>任务执行者</returns>
        public static List<TaskExecutor> DictionaryToTaskExecutor2(Dictionary<string, string> dict)
        {
            IOrgService service = OrgServiceFactory.GetOrgService("");

            List<TaskExecutor> retTES = new List<TaskExecutor>();

            foreach (KeyValuePair<string, string> pair in dict)
            {
                TaskExecutor te = new TaskExecutor();

                // A key whose GetFileSuffix2 result is empty gets ".S" appended before dispatch,
                // while keys that already have a suffix are used as given; key "123" becomes
                // "123.S".
                string suffix = StringUtils.GetFileSuffix2(pair.Key);

                if (string.IsNullOrEmpty(suffix))
                    te.ID = string.Format("{0}.S", pair.Key);
                else
                    te.ID = pair.Key;

                // The dictionary value becomes the Name, which survives only when DoTEToTES
                // appends this executor unchanged; the other branches add new executors built from
                // service results.
                te.Name = pair.Value;
                DoTEToTES(te, retTES,service);
            }

            return retTES;
        }

        /// <summary>
        /// 字符：ID-->任务执行者（由于GTP.Workflow.Tasks程序集被GTP.Workflow.Common引用所以该方法放在此处而不是放在GTP.Workflow.Common程序集中）
        /// </summary>
        /// <param name="str">ID字符串</param>
        /// <returns>任务执行者</returns>
        public static List<TaskExecutor> StringToTaskExecutor(string str)
        {
            // Null or empty input returns an empty list without asking the factory for a service.
            if (string.IsNullOrEmpty(str))
                return new List<TaskExecutor>();

            // A semicolon takes precedence over a comma, so "a;b,c" splits only on ';' into "a"
            // and "b,c". With neither separator, the split on ',' gives a one-element array
            // holding the whole string.
            if (str.IndexOf(";") >= 0)
            {
                string[] strs = str.Split(';');

                return StringToTaskExecutor2(strs);
            }
            else if (str.IndexOf(",") >= 0)
            {
                string[] strs = str.Split(',');

                return StringToTaskExecutor2(strs);
            }
            else
            {
                string[] strs = str.Split(',');

                return StringToTaskExecutor2(strs);
            }
        }

        /// <summary>
        /// 字符：字符串数组-->任务执行者（由于GTP.Workflow.Tasks程序集被GTP.Workflow.Common引用所以该方法放在此处而不是放在GTP.Workflow.Common程序集中）
        /// </summary>
        /// <param name="strs">字符串数组</param>
        /// <returns>任务执行者</returns>
        public static List<TaskExecutor> StringToTaskExecutor2(string[] strs)
        {
            // A null array gives an empty list, and null or empty entries are skipped, so "a;;b"
            // split on ';' yields two lookups.
            if (strs == null)
                return new List<TaskExecutor>();

            IOrgService service = OrgServiceFactory.GetOrgService("");

            List<TaskExecutor> retTES = new List<TaskExecutor>();

            for (int i = 0; i < strs.Length; i++)
            {
                if (string.IsNullOrEmpty(strs[i]))
                    continue;

                TaskExecutor te = new TaskExecutor();

                // Same suffix completion as DictionaryToTaskExecutor2, but the raw entry also
                // becomes the Name, since no separate display name is supplied.
                string suffix = StringUtils.GetFileSuffix2(strs[i]);

                if (string.IsNullOrEmpty(suffix))
                    te.ID = string.Format("{0}.S", strs[i]);
                else
                    te.ID = strs[i];

                te.Name = strs[i];
                DoTEToTES(te, retTES, service);
            }

            return retTES;
        }
    }
}
