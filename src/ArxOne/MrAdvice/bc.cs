using System;

namespace ArxOne.MrAdvice
{
    internal static class bc
    {
        /// <summary>
        /// Each overload forwards to Invocation.ProceedAdvice2, filling null for a missing self or
        /// arguments.
        /// </summary>
        public static object ProceedAspect(object self, RuntimeMethodHandle handle, RuntimeMethodHandle owner, RuntimeMethodHandle advice) => Invocation.ProceedAdvice2(self, (object[])null, handle, owner, advice, typeof(void).TypeHandle, false, (System.Type[])null);
        public static object ProceedAspect(object self, object[] arguments, RuntimeMethodHandle handle, RuntimeMethodHandle owner, RuntimeMethodHandle advice) => Invocation.ProceedAdvice2(self, arguments, handle, owner, advice, typeof(void).TypeHandle, false, (System.Type[])null);
        public static object ProceedAspect(RuntimeMethodHandle handle, RuntimeMethodHandle owner, RuntimeMethodHandle advice) => Invocation.ProceedAdvice2((object)null, (object[])null, handle, owner, advice, typeof(void).TypeHandle, false, (System.Type[])null);
        public static object ProceedAspect(object[] arguments, RuntimeMethodHandle handle, RuntimeMethodHandle owner, RuntimeMethodHandle advice) => Invocation.ProceedAdvice2((object)null, arguments, handle, owner, advice, typeof(void).TypeHandle, false, (System.Type[])null);
        /// <summary>
        /// This overload passes owner twice and forwards the generic type arguments instead of a
        /// separate advice handle.
        /// </summary>
        public static object ProceedAspect(object self, object[] arguments, RuntimeMethodHandle handle, RuntimeMethodHandle owner, System.Type[] genericArguments) => Invocation.ProceedAdvice2(self, arguments, handle, owner, owner, typeof(void).TypeHandle, false, genericArguments);
    }
}
