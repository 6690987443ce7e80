/*
 * Loads an assembly by name, builds a receiver object for an API request, and forwards calls to
 * that receiver's InvokeCmd through dynamic dispatch. For a CmdApi, the class name is a format
 * string filled in with its cmd, and the type found is used only if it is concrete and derives
 * from ApiReceiver or ApiReceiver<>. For any other API object, the class name is instantiated
 * exactly as given. Each InvokeCmd overload returns the ParamaterError text for "cmd" when no
 * receiver was created.
 */
using System;
using System.Reflection;

namespace UtilityLibrary.Api
{
    /// <summary>
    ///     命令接收者的反射调用类
    /// </summary>
    public class ApiCommand
    {
        private readonly object _api;
        private readonly dynamic _receiver;

        public ApiCommand(object api, string assemblyName, string className)
        {
            _api = api;

            Assembly assembly = Assembly.Load(assemblyName);

            if (api is CmdApi)
            {
                // For example, the class name "Ns.{0}Receiver" with cmd "Login" resolves to the
                // type "Ns.LoginReceiver".
                _receiver = CreateReceiver(assembly, string.Format(className, ((CmdApi) _api).cmd));
            }
                // 这里存在反射类名称
            else
            {
                // Assembly.CreateInstance returns null for an unknown type name, so _receiver is
                // null and the InvokeCmd calls return ParamaterError.
                _receiver = assembly.CreateInstance(className);
            }
        }

        private static object CreateReceiver(Assembly assembly, string typeName)
        {
            Type type = assembly.GetType(typeName);
            if (type == null || type.IsAbstract || !IsReceiverType(type))
            {
                return null;
            }
            return Activator.CreateInstance(type);
        }

        private static bool IsReceiverType(Type type)
        {
            // Only base types are checked, so a type counts as a receiver if it inherits one; any
            // closed ApiReceiver<T> also matches.
            for (Type t = type.BaseType; t != null; t = t.BaseType)
            {
                if (t == typeof(ApiReceiver) ||
                    (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ApiReceiver<>)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///     windows api receiver
        /// </summary>
        public string InvokeCmd<T>()
        {
            // The cast to T throws if _api is not a T, and the dynamic call fails unless the
            // receiver has an InvokeCmd that accepts a T.
            return _receiver == null
                       ? ReturnCode.ParamaterError.ToString("cmd")
                       : _receiver.InvokeCmd((T) _api, new object());
        }

        /// <summary>
        ///     CmdApi api reciver
        /// </summary>
        public string InvokeCmd()
        {
            if (_receiver == null)
            {
                return ReturnCode.ParamaterError.ToString("cmd");
            }

            if (_api is CmdApi)
            {
                // The runtime binder uses the static type of non-dynamic arguments, so this cast
                // lets the call match InvokeCmd(CmdApi, object).
                return _receiver.InvokeCmd((CmdApi) _api, new object());
            }

            return _receiver.InvokeCmd(_api, new object());
        }

        /// <summary>
        ///     只有一个对象作为参数的Invoke Cmd
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string InvokeCmd(object obj)
        {
            if (_receiver == null)
            {
                return ReturnCode.ParamaterError.ToString("cmd");
            }
            // obj is handed straight to the receiver, in place of the fresh object that the other
            // overloads pass.
            return _api is CmdApi ? _receiver.InvokeCmd((CmdApi)_api, obj) : _receiver.InvokeCmd(_api, obj);
        }
    }
    /// <summary>
    /// cmd Api
    /// </summary>
    public class CmdApi
    {
        public string cmd { get; set; }
    }
}
