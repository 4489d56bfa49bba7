/*
 * Static entry points that hand a call to Invocation.ProceedAdvice2, one overload for each shape
 * of call: with or without a target instance, with or without an argument array, and one with
 * generic type arguments. Every overload passes the void type handle and false for the
 * abstracted-target flag.
 */
using System;

namespace ArxOne.MrAdvice
{
    internal static class InvocationForwarder
    {
        public static object ProceedAspect(object self, RuntimeMethodHandle handle, RuntimeMethodHandle owner, RuntimeMethodHandle advice) => Invocation.ProceedAdvice2(self, null, handle, owner, advice, typeof(void).TypeHandle, false, null);
        public static object ProceedAspect(object self, object[] arguments, RuntimeMethodHandle handle, RuntimeMethodHandle owner, RuntimeMethodHandle advice) => Invocation.ProceedAdvice2(self, arguments, handle, owner, advice, typeof(void).TypeHandle, false, null);
        /// <summary>
        /// Without self, null goes in as the target.
        /// </summary>
        public static object ProceedAspect(RuntimeMethodHandle handle, RuntimeMethodHandle owner, RuntimeMethodHandle advice) => Invocation.ProceedAdvice2(null, null, handle, owner, advice, typeof(void).TypeHandle, false, null);
        public static object ProceedAspect(object[] arguments, RuntimeMethodHandle handle, RuntimeMethodHandle owner, RuntimeMethodHandle advice) => Invocation.ProceedAdvice2(null, arguments, handle, owner, advice, typeof(void).TypeHandle, false, null);
        /// <summary>
        /// Owner fills both the inner-method and the advice slots here, and this is the only
        /// overload that passes generic arguments instead of null.
        /// </summary>
        public static object ProceedAspect(object self, object[] arguments, RuntimeMethodHandle handle, RuntimeMethodHandle owner, System.Type[] genericArguments) => Invocation.ProceedAdvice2(self, arguments, handle, owner, owner, typeof(void).TypeHandle, false, genericArguments);
    }
}
