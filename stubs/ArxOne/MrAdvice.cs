// Stand-in for the public MrAdvice library (not served here): the execution-point marker, and the
// invocation entry that runs the advised method itself.
using System;
using System.Reflection;

namespace ArxOne.MrAdvice.Annotation
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
    public class ExecutionPointAttribute : Attribute { }
}

namespace ArxOne.MrAdvice
{
    public static class Invocation
    {
        public static object ProceedAdvice2(object target, object[] parameters, RuntimeMethodHandle methodHandle, RuntimeMethodHandle innerMethodHandle, RuntimeMethodHandle adviceHandle, RuntimeTypeHandle typeHandle, bool abstractedTarget, Type[] genericArguments)
        {
            var method = MethodBase.GetMethodFromHandle(innerMethodHandle);
            if (genericArguments != null && method is MethodInfo info && info.IsGenericMethodDefinition)
                method = info.MakeGenericMethod(genericArguments);
            return method.Invoke(target, parameters);
        }
    }
}
