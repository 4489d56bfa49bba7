// Stand-in for the maker's Go.Log aspects (not available here): the execution-log aspect is a marker
// attribute with its level.
using System;

namespace Go.Log.Core.AOP
{
    public enum LogLevel { Trace = 0 }

    [AttributeUsage(AttributeTargets.Method)]
    public class ExecutionAttribute : Attribute
    {
        public ExecutionAttribute(LogLevel level) { Level = level; }

        public LogLevel Level { get; }
    }
}
