/*
 * Runs text scripts on a script engine named "workflow", after first binding a fixed set of
 * script-callable function names to static methods on workflow types. The static constructor does
 * all the binding once, before the first instance is built or any static member is used, so every
 * script run through this class can already call those names. Callers build an IScriptContext from
 * optional parameter dictionaries, then pass the script and context to RunScript, which creates a
 * fresh ScriptEngine for each call. The typed RunScript2, RunScriptByBool and RunScriptByString
 * wrappers turn the untyped result into the type the caller wants and treat null input and null
 * results in fixed ways.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Runtime.Scripts;

namespace VALRELIO.Workflow.Scripts
{
    public class ScriptEngine
    {
        /// <summary>
        /// Each instance asks the manager for the engine under the same "workflow" name the static
        /// constructor bound functions on. Instance field initializers run after the static
        /// constructor, so the bindings are in place before this field is set.
        /// </summary>
        private IScriptEngine _engine = ScriptEngineManager.Manager.GetScriptEngine("workflow", true);
        /// <summary>
        /// C# runs this constructor exactly once per application domain, before the first instance
        /// is created or any static method here is called. A call such as CreateScriptContext on
        /// its own is therefore enough to trigger all the bindings. Each SetFunction call gives a
        /// script-visible name, an assembly-qualified type name in "Type, Assembly" form, the
        /// static method name on that type, and a true flag.
        /// </summary>
        static ScriptEngine()
        {
            #region Set Function Scripts

            // The bindings go on the engine the manager returns under "workflow", the same name
            // the instance field uses, so instances see functions registered through this handle.
            IScriptEngine eng = ScriptEngineManager.Manager.GetScriptEngine("workflow", true);

            #region Task Organization

            // Entries in this group resolve to static methods of TaskOrgUtils in the
            // VALRELIO.Workflow.Tasks assembly. The type is loaded by name from the string, so a
            // type or method renamed there breaks the binding at run time, not at compile time.
            eng.SetFunction("getOwnerPos", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "GetOwnerPos", true);
            eng.SetFunction("getOwnerDept", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "GetOwnerDept", true);
            eng.SetFunction("getOwnerDept2", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "GetOwnerDept2", true);

            eng.SetFunction("getPersonByID", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "GetPersonByID", true);
            eng.SetFunction("getMainPersonByID", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "GetMainPersonByID", true);
            eng.SetFunction("getPersonByOrg", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "GetPersonByOrg", true);
            eng.SetFunction("getPersonByOrg2", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "GetPersonByOrg2", true);
            eng.SetFunction("getPersonInOrg", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "GetPersonInOrg", true);

            // Several script names are aliases for one method. Here getOrgParentByKind and
            // getOPByKind both call GetParentOrgByKind, so scripts written with either name behave
            // the same, and removing one name breaks only the scripts that use it.
            eng.SetFunction("getOrgParentByKind", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "GetParentOrgByKind", true);
            eng.SetFunction("getOPByKind", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "GetParentOrgByKind", true);

            // The script names getOrgParentByLeave and getOPByLeave both resolve to
            // GetParentOrgByLevel. Scripts must use the names as written here, since no "ByLevel"
            // script name is registered.
            eng.SetFunction("getOrgParentByLeave", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "GetParentOrgByLevel", true);
            eng.SetFunction("getOPByLeave", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "GetParentOrgByLevel", true);

            eng.SetFunction("getOrgParent", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "GetParentOrg", true);

            // Both the singular getOrgUnitByOwner and the plural getOrgUnitsByOwner resolve to the
            // same GetOrgUnitsByOwner method, so both names get the same result.
            eng.SetFunction("getOrgUnitByOwner", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "GetOrgUnitsByOwner", true);
            eng.SetFunction("getOrgUnitsByOwner", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "GetOrgUnitsByOwner", true);
            eng.SetFunction("getOrgUnitByID", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "GetOrgUnitByID", true);
            eng.SetFunction("getOUByID", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "GetOrgUnitByID", true);

            eng.SetFunction("getOrgOrPersonByID", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "GetOrgOrPersonByID", true);
            eng.SetFunction("getOPByID", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "GetOrgOrPersonByID", true);
            eng.SetFunction("getOrgRelOrgUnit", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "GetOrgRelatedOrgUnit", true);

            // The FID variants of orByFID and andByFID resolve to methods ending in "2"
            // (ExecutorsOrByFID2, ExecutorsAndByFID2). The ID variants resolve to methods with no
            // suffix. The distinct and contains FID names below do not use the "2" method names.
            eng.SetFunction("orByFID", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "ExecutorsOrByFID2", true);
            eng.SetFunction("orByID", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "ExecutorsOrByID", true);

            eng.SetFunction("andByFID", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "ExecutorsAndByFID2", true);
            eng.SetFunction("andByID", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "ExecutorsAndByID", true);

            eng.SetFunction("distinctByFID", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "DistinctExecutorsByFID", true);
            eng.SetFunction("distinctByID", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "DistinctExecutorsByID", true);

            eng.SetFunction("containsByFID", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "ExecutorsContainsByFID", true);
            eng.SetFunction("containsByID", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "ExecutorsContainsByID", true);
            eng.SetFunction("containsByIDOnly", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "ExecutorsContainsByIDOnly", true);
            eng.SetFunction("getEntitiesEnum", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "GetEntitiesEnum", true);


            // Four names cover two methods: dictionaryToTaskExecutor2 and dictToTE2 call
            // DictionaryToTaskExecutor2, while dictionaryToTaskExecutor and dictToTE call
            // DictionaryToTaskExecutor.
            eng.SetFunction("dictionaryToTaskExecutor2", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "DictionaryToTaskExecutor2", true);
            eng.SetFunction("dictToTE2", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "DictionaryToTaskExecutor2", true);
            eng.SetFunction("dictionaryToTaskExecutor", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "DictionaryToTaskExecutor", true);
            eng.SetFunction("dictToTE", "VALRELIO.Workflow.Tasks.TaskOrgUtils, VALRELIO.Workflow.Tasks", "DictionaryToTaskExecutor", true);
            #endregion

            #region Execution Context
            // Entries in this group resolve to static methods of TaskContextManager in
            // VALRELIO.Workflow.TaskEngines. Most come as a long name plus a short alias that call
            // the same method.
            eng.SetFunction("doingAction", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "DoingAction", true);

            // Three script names (getCurExecutor, getCE, getCurrentUser) all call GetCurrentUser.
            eng.SetFunction("getCurExecutor", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetCurrentUser", true);
            eng.SetFunction("getCE", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetCurrentUser", true);
            eng.SetFunction("getCurrentUser", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetCurrentUser", true);

            eng.SetFunction("getCurExecutorFID", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetCurrentUserFID", true);
            eng.SetFunction("getCEFID", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetCurrentUserFID", true);

            eng.SetFunction("getCurExecutorID", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetCurrentUserID", true);
            eng.SetFunction("getCEID", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetCurrentUserID", true);

            eng.SetFunction("getCurExecutorIDOnly", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetCurrentUserIDOnly", true);
            eng.SetFunction("getCEIDOnly", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetCurrentUserIDOnly", true);

            eng.SetFunction("getCurExecutorFName", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetCurrentUserFName", true);
            eng.SetFunction("getCEFName", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetCurrentUserFName", true);

            eng.SetFunction("getCurExecutorName", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetCurrentUserName", true);
            eng.SetFunction("getCEName", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetCurrentUserName", true);

            eng.SetFunction("getFlowCreator", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetFlowCreator", true);
            eng.SetFunction("getFC", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetFlowCreator", true);

            eng.SetFunction("getFlowUrgers", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetFlowUrgers", true);
            eng.SetFunction("getFUs", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetFlowUrgers", true);

            eng.SetFunction("getFlowExecutors", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetFlowExecutors", true);
            eng.SetFunction("getFEs", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetFlowExecutors", true);

            eng.SetFunction("getActFlowExecutors", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetActiveFlowExecutors", true);
            eng.SetFunction("getAFEs", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetActiveFlowExecutors", true);

            eng.SetFunction("getFlowTerminators", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetFlowTerminators", true);
            eng.SetFunction("getFTs", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetFlowTerminators", true);

            // getFlowUsers has no short alias, unlike its neighbours.
            eng.SetFunction("getFlowUsers", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetFlowUsers", true);


            // The singular script names getPrevTaskCreator and getPrevTC call the plural method
            // GetPrevTaskCreators. The same pattern holds for the executor, terminator and
            // active-executor names below.
            eng.SetFunction("getPrevTaskCreator", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetPrevTaskCreators", true);
            eng.SetFunction("getPrevTC", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetPrevTaskCreators", true);

            eng.SetFunction("getPrevTaskExecutor", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetPrevTaskExecutors", true);
            eng.SetFunction("getPrevTE", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetPrevTaskExecutors", true);

            eng.SetFunction("getPrevTaskTerminator", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetPrevTaskTerminators", true);
            eng.SetFunction("getPrevTT", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetPrevTaskTerminators", true);

            eng.SetFunction("getActiveTaskExecutor", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetActiveTaskExecutors", true);
            eng.SetFunction("getATE", "VALRELIO.Workflow.TaskEngines.TaskContextManager, VALRELIO.Workflow.TaskEngines", "GetActiveTaskExecutors", true);
            #endregion

            #region Process Context
            // Entries in this group resolve to static methods of ProcessContextManager in
            // VALRELIO.Workflow.ProcessInstances. Each has a long name and a short alias, and the
            // script names keep the "Cotains" spelling on the contains pair.
            eng.SetFunction("taskExecutorIsCE", "VALRELIO.Workflow.ProcessInstances.ProcessContextManager, VALRELIO.Workflow.ProcessInstances", "CurrentUserTaskExecutorIsCU", true);
            eng.SetFunction("teIsCE", "VALRELIO.Workflow.ProcessInstances.ProcessContextManager, VALRELIO.Workflow.ProcessInstances", "CurrentUserTaskExecutorIsCU", true);

            eng.SetFunction("taskExecutorIsEmpty", "VALRELIO.Workflow.ProcessInstances.ProcessContextManager, VALRELIO.Workflow.ProcessInstances", "CurrentUserTaskExecutorIsNULL", true);
            eng.SetFunction("teIsEmpty", "VALRELIO.Workflow.ProcessInstances.ProcessContextManager, VALRELIO.Workflow.ProcessInstances", "CurrentUserTaskExecutorIsNULL", true);

            eng.SetFunction("taskExecutorCotainsCE", "VALRELIO.Workflow.ProcessInstances.ProcessContextManager, VALRELIO.Workflow.ProcessInstances", "CurrentUserTaskExecutorContainsCU", true);
            eng.SetFunction("teCotainsCE", "VALRELIO.Workflow.ProcessInstances.ProcessContextManager, VALRELIO.Workflow.ProcessInstances", "CurrentUserTaskExecutorContainsCU", true);


            eng.SetFunction("multiInstanceObjectByTE", "VALRELIO.Workflow.ProcessInstances.ProcessContextManager, VALRELIO.Workflow.ProcessInstances", "MultiInstanceObjectByCExecutor", true);
            eng.SetFunction("mioByTE", "VALRELIO.Workflow.ProcessInstances.ProcessContextManager, VALRELIO.Workflow.ProcessInstances", "MultiInstanceObjectByCExecutor", true);

            eng.SetFunction("multiInstanceObjectByEntity", "VALRELIO.Workflow.ProcessInstances.ProcessContextManager, VALRELIO.Workflow.ProcessInstances", "MultiInstanceObjectByEntity", true);
            eng.SetFunction("mioByEntity", "VALRELIO.Workflow.ProcessInstances.ProcessContextManager, VALRELIO.Workflow.ProcessInstances", "MultiInstanceObjectByEntity", true);

            eng.SetFunction("getDefTaskExecutor", "VALRELIO.Workflow.ProcessInstances.ProcessContextManager, VALRELIO.Workflow.ProcessInstances", "GetDefaultUserTaskExecutor", true);
            eng.SetFunction("getDefTE", "VALRELIO.Workflow.ProcessInstances.ProcessContextManager, VALRELIO.Workflow.ProcessInstances", "GetDefaultUserTaskExecutor", true);

            eng.SetFunction("getCurTaskExecutor", "VALRELIO.Workflow.ProcessInstances.ProcessContextManager, VALRELIO.Workflow.ProcessInstances", "GetCurrentUserTaskExecutor", true);
            eng.SetFunction("getCurTE", "VALRELIO.Workflow.ProcessInstances.ProcessContextManager, VALRELIO.Workflow.ProcessInstances", "GetCurrentUserTaskExecutor", true);
            #endregion

            #region Process Action

            // The process action names resolve to static methods of ServiceUtils in
            // VALRELIO.Workflow.WorkflowEngines. Unlike the groups above, these have no aliases.
            eng.SetFunction("startProcess", "VALRELIO.Workflow.WorkflowEngines.Service.ServiceUtils, VALRELIO.Workflow.WorkflowEngines", "StartProcess", true);
            eng.SetFunction("abortProcess", "VALRELIO.Workflow.WorkflowEngines.Service.ServiceUtils, VALRELIO.Workflow.WorkflowEngines", "AbortProcess", true);

            eng.SetFunction("startAndAdvance", "VALRELIO.Workflow.WorkflowEngines.Service.ServiceUtils, VALRELIO.Workflow.WorkflowEngines", "StartProcessAndAdvance", true);
            eng.SetFunction("advance", "VALRELIO.Workflow.WorkflowEngines.Service.ServiceUtils, VALRELIO.Workflow.WorkflowEngines", "Advance", true);
            eng.SetFunction("back", "VALRELIO.Workflow.WorkflowEngines.Service.ServiceUtils, VALRELIO.Workflow.WorkflowEngines", "Back", true);
            eng.SetFunction("abort", "VALRELIO.Workflow.WorkflowEngines.Service.ServiceUtils, VALRELIO.Workflow.WorkflowEngines", "Abort", true);
            eng.SetFunction("finish", "VALRELIO.Workflow.WorkflowEngines.Service.ServiceUtils, VALRELIO.Workflow.WorkflowEngines", "Finish", true);
            #endregion
            #endregion
        }

        /// <summary>
        /// Hands the script and context straight to the engine held in the instance field,
        /// returning whatever the engine yields, including null.
        /// </summary>
        public object Run(IScriptContext context, String script)
        {
            return _engine.Run(context, script);
        }

        /// <summary>
        /// A null or omitted dictionary returns the manager's new context with no parameters set.
        /// Otherwise each entry is copied in through DictionaryToScriptContext before the context
        /// is returned.
        /// </summary>
        public static IScriptContext CreateScriptContext(Dictionary<string, object> parameters = null)
        {
            IScriptContext context = ScriptEngineManager.Manager.CreateContext();
            if (parameters == null)
            {
                return context;
            }

            DictionaryToScriptContext(parameters, context);
            return context;
        }

        /// <summary>
        /// Calls SetParameter once per dictionary entry, in the dictionary's enumeration order. A
        /// null dictionary throws a NullReferenceException from the foreach, so CreateScriptContext
        /// checks for null before calling here.
        /// </summary>
        public static void DictionaryToScriptContext(Dictionary<string, object> parameters, IScriptContext context)
        {
            foreach (KeyValuePair<string, object> kv in parameters)
            {
                context.SetParameter(kv.Key, kv.Value);
            }
        }

        /// <summary>
        /// A null context is replaced with an empty one, so scripts that read no parameters can
        /// pass null. A new ScriptEngine is built for every call. That gives each run its own
        /// instance field while sharing the bindings set up once by the static constructor.
        /// </summary>
        public static object RunScript(string script, IScriptContext context)
        {
            if (context == null)
                context = CreateScriptContext(null);
            ScriptEngine eng = new ScriptEngine();
            return eng.Run(context, script);
        }

        /// <summary>
        /// A null result becomes default(T): false for bool, 0 for int, null for string or any
        /// class. Any other result is cast straight to T. For value types that is an unboxing, so
        /// it needs the exact boxed type: a boxed int with T = long throws InvalidCastException.
        /// </summary>
        public static T RunScript2<T>(string script, IScriptContext context)
        {
            object rs = RunScript(script, context);
            if (rs == null)
                return default(T);
            return (T)rs;
        }

        /// <summary>
        /// Every dictionary is copied into one shared context in array order. For example, passing
        /// A then B sets A's keys first and then B's, so B's SetParameter calls come last for any
        /// key the two share. With no dictionaries the script runs with an empty context. A null
        /// element throws in DictionaryToScriptContext.
        /// </summary>
        public static T RunScript2<T>(string script, params Dictionary<string, object>[] parameters)
        {
            IScriptContext context = CreateScriptContext(null);
            for (int i = 0; i < parameters.Length; i++)
            {
                DictionaryToScriptContext(parameters[i], context);
            }
            return RunScript2<T>(script, context);
        }

        /// <summary>
        /// A null script counts as true, so an absent condition passes. Only the exact,
        /// case-sensitive strings "true" and "false" skip the engine. "True" or " true" are run as
        /// scripts. A script that evaluates to null yields false through RunScript2, and a non-bool
        /// result throws InvalidCastException.
        /// </summary>
        public static bool RunScriptByBool(string script, IScriptContext context)
        {
            if (script == null)
                return true;
            if (script.Equals("true"))
                return true;
            if (script.Equals("false"))
                return false;
            return RunScript2<bool>(script, context);
        }

        /// <summary>
        /// A null script yields an empty string without running anything. A script that runs and
        /// returns null yields null, not "", because RunScript2 returns default(string). For
        /// example, null gives "", while a script evaluating to null gives null. The optional
        /// context defaults to null, which RunScript replaces with an empty context.
        /// </summary>
        public static string RunScriptByString(string script, IScriptContext context = null)
        {
            if (script == null)
                return "";
            return RunScript2<string>(script, context);
        }

    }
}
