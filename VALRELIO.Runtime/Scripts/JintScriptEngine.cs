/*
 * Runs JavaScript with Jint and lets scripts call public static .NET methods that are looked up by
 * name only when they are called. SetFunction stores a type name and a method name under a script
 * name, in a dictionary that all runs share. Run builds a new Jint engine on each call, installs
 * every stored name as a function that forwards to DoCall, adds the context's parameters as
 * globals and evaluates the script. DoCall loads the type and tries each static method with the
 * requested name; DoBind fits the arguments to its parameters and DoConvert coerces each value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;

using Jint;
using Jint.Native;
using Jint.Runtime.Interop;

namespace VALRELIO.Runtime.Scripts
{
    /// <summary>
    /// 基于 Jint 的脚本引擎：脚本函数在调用时才按名称找到 .NET 类型和方法，
    /// 参数和结果都是 .NET 对象（数字为 double，可按目标参数类型转换）
    /// </summary>
    internal class JintScriptEngine : IScriptEngine
    {
        /// <summary>
        /// Maps a script name to {typeName, methodName}. SetFunction and Run both lock it, and
        /// registering a name again replaces its earlier target.
        /// </summary>
        private readonly Dictionary<string, string[]> _functions = new Dictionary<string, string[]>();

        public void SetFunction(string name, string typeName, string methodName, bool isStatic)
        {
            lock (_functions)
            {
                _functions[name] = new string[] { typeName, methodName };
            }
        }

        public object Run(IScriptContext context, string script)
        {
            Engine engine = new Engine();
            lock (_functions)
            {
                foreach (KeyValuePair<string, string[]> kv in _functions)
                {
                    string[] target = kv.Value;
                    // The type is not resolved here, so a wrong type name only fails when the
                    // script calls the function.
                    engine.SetValue(kv.Key, new ClrFunction(engine, kv.Key, (self, args) => DoCall(engine, target[0], target[1], args)));
                }
            }
            if (context != null)
            {
                // Parameters are set after the functions, so a parameter with the same name as a
                // function hides it. The context must be a ScriptContext or the cast throws.
                foreach (KeyValuePair<string, object> kv in ((ScriptContext)context).Parameters)
                    engine.SetValue(kv.Key, kv.Value);
            }
            return engine.Evaluate(script).ToObject();
        }

        private static JsValue DoCall(Engine engine, string typeName, string methodName, JsValue[] args)
        {
            Type type = Type.GetType(typeName);
            if (type == null) throw new TypeLoadException("000001$SCRIPT_FUNCTION_TARGET_NOT_FOUND:" + typeName);

            object[] values = new object[args.Length];
            for (int i = 0; i < args.Length; i++) values[i] = args[i].ToObject();

            // Overloads are tried in GetMethods order and the first one that binds is invoked, so
            // the choice between two compatible overloads depends on that order.
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                object[] parameters;
                if (method.Name != methodName || !DoBind(method.GetParameters(), values, out parameters)) continue;
                try
                {
                    return JsValue.FromObject(engine, method.Invoke(null, parameters));
                }
                catch (TargetInvocationException ex)
                {
                    // Rethrows the invoked method's own exception with its stack trace kept; the
                    // throw after it only satisfies the compiler.
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    throw;
                }
            }
            throw new MissingMethodException(type.FullName, methodName);
        }

        private static bool DoBind(ParameterInfo[] infos, object[] values, out object[] parameters)
        {
            parameters = new object[infos.Length];
            int count = infos.Length;
            ParameterInfo last = count > 0 ? infos[count - 1] : null;
            // A trailing params array is expanded, unless exactly count values were passed and the
            // last value already has the array type; in that case the array binds directly.
            bool paramArray = last != null && last.IsDefined(typeof(ParamArrayAttribute), false)
                && !(values.Length == count && last.ParameterType.IsInstanceOfType(values[count - 1]));
            if (paramArray) count--;
            else if (values.Length > count) return false;
            for (int i = 0; i < count; i++)
            {
                if (i >= values.Length)
                {
                    if (!infos[i].IsOptional) return false;
                    parameters[i] = infos[i].DefaultValue;
                }
                else if (!DoConvert(values[i], infos[i].ParameterType, out parameters[i])) return false;
            }
            if (!paramArray) return true;
            Type element = last.ParameterType.GetElementType();
            // Max keeps the array length at zero when fewer values than fixed parameters were
            // passed. Example: f(int a, params int[] r) called with 1.0, 2.0, 3.0 gives count 1, a
            // = 1, and r holding 2 and 3.
            Array array = Array.CreateInstance(element, Math.Max(values.Length - count, 0));
            for (int i = count; i < values.Length; i++)
            {
                object value;
                if (!DoConvert(values[i], element, out value)) return false;
                array.SetValue(value, i - count);
            }
            parameters[count] = array;
            return true;
        }

        private static bool DoConvert(object value, Type type, out object result)
        {
            result = value;
            if (value == null) return !type.IsValueType;
            if (type.IsInstanceOfType(value)) return true;
            IDictionary<string, object> dict = value as IDictionary<string, object>;
            // A script object arrives as IDictionary<string, object>. It is copied into a new
            // dictionary of the parameter's Dictionary<K,V> type, with each key and value
            // converted.
            if (dict != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                Type[] kv = type.GetGenericArguments();
                IDictionary target = (IDictionary)Activator.CreateInstance(type);
                foreach (KeyValuePair<string, object> item in dict)
                    target.Add(Convert.ChangeType(item.Key, kv[0], CultureInfo.InvariantCulture), Convert.ChangeType(item.Value, kv[1], CultureInfo.InvariantCulture));
                result = target;
                return true;
            }
            // Otherwise only IConvertible values going to IConvertible types are tried, e.g. a
            // script's double 2 passed to an int parameter. Any conversion failure rejects the
            // overload instead of throwing.
            if (!(value is IConvertible) || !(typeof(IConvertible).IsAssignableFrom(type))) return false;
            try
            {
                result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (InvalidCastException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }
    }
}
