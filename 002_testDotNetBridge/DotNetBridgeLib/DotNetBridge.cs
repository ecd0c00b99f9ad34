using System;
using System.Reflection;

namespace DotNetBridgeLib
{
    /// <summary>
    /// Reaches .NET types through reflection: loads an assembly, finds constructors and methods
    /// by the names of their parameter types and calls them. Every call clears Error and
    /// ErrorMessage first and sets them when it fails.
    /// </summary>
    public class DotNetBridge
    {
        private Assembly assembly;

        public bool Error { get; private set; }

        public string ErrorMessage { get; private set; } = string.Empty;

        /// <summary>
        /// Loads an assembly by its display name and keeps it for the type look-ups; false on
        /// failure.
        /// </summary>
        public bool LoadAssembly(string assemblyName)
        {
            return Call(() => (assembly = Assembly.Load(assemblyName)) != null, false);
        }

        /// <summary>
        /// The constructor of typeName whose two parameters have the given types, or null.
        /// </summary>
        public object GetConstructorInfo_TwoParms(string typeName, string parm1Type, string parm2Type)
        {
            return Call(() =>
            {
                ConstructorInfo ci = FindType(typeName).GetConstructor(new Type[] { FindType(parm1Type), FindType(parm2Type) });
                if (ci == null)
                    throw new MissingMethodException(typeName, ".ctor(" + parm1Type + ", " + parm2Type + ")");
                return ci;
            }, null);
        }

        /// <summary>
        /// Creates an object with a constructor that GetConstructorInfo_TwoParms returned, or null.
        /// </summary>
        public object CreateInstance_ConstructorInfo_TwoParms(object constructorInfo, object parm1, object parm2)
        {
            return Call(() => ((ConstructorInfo)constructorInfo).Invoke(new object[] { parm1, parm2 }), null);
        }

        /// <summary>
        /// The public method methodName of the target's type whose three parameters have the
        /// given types, or null.
        /// </summary>
        public object GetMethodInfo_ThreeParms(object target, string methodName, string parm1Type, string parm2Type, string parm3Type)
        {
            return Call(() =>
            {
                MethodInfo mi = target.GetType().GetMethod(methodName, new Type[] { FindType(parm1Type), FindType(parm2Type), FindType(parm3Type) });
                if (mi == null)
                    throw new MissingMethodException(target.GetType().FullName, methodName);
                return mi;
            }, null);
        }

        /// <summary>
        /// Invokes a method that GetMethodInfo_ThreeParms returned on the target and returns its
        /// result, or null.
        /// </summary>
        public object InvokeMethod_MethodInfo_ThreeParms(object target, object methodInfo, object parm1, object parm2, object parm3)
        {
            return Call(() => ((MethodInfo)methodInfo).Invoke(target, new object[] { parm1, parm2, parm3 }), null);
        }

        /// <summary>
        /// A type of the loaded assembly, else one that Type.GetType finds.
        /// </summary>
        private Type FindType(string typeName)
        {
            Type type = assembly != null ? assembly.GetType(typeName) : null;
            return type ?? Type.GetType(typeName, true);
        }

        /// <summary>
        /// Clears the error, then runs call; when it throws, sets the error from the exception
        /// that the called member threw, not from the reflection wrapper, and returns failed.
        /// </summary>
        private T Call<T>(Func<T> call, T failed)
        {
            Error = false;
            ErrorMessage = string.Empty;
            try
            {
                return call();
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException && ex.InnerException != null)
                    ex = ex.InnerException;
                Error = true;
                ErrorMessage = ex.Message ?? string.Empty;
                return failed;
            }
        }
    }
}
