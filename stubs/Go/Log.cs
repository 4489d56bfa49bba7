// Stand-in for the maker's Go.Log libraries (not available here): the log manager writes to the log
// file; the running-log aspect is a marker attribute; the log service's paging types.
using System;
using System.Collections.Generic;

namespace Go.Log.Core.Log
{
    /// <summary>
    /// Both LogManager classes pass every call through to Stubs.LogFile.Write, tagged INFO, DEBUG
    /// or ERROR, with the exception passed only on ERROR; the attribute and paging types only carry
    /// data.
    /// </summary>
    public static class LogManager
    {
        public static void Info(string title, object input = null, object response = null, object extra = null) => Stubs.LogFile.Write("INFO", title, input, response, extra);

        public static void Debug(string title, object input = null, object response = null, object extra = null) => Stubs.LogFile.Write("DEBUG", title, input, response, extra);

        public static void Exception(Exception ex, string title, object input = null, object response = null, object extra = null) => Stubs.LogFile.Write("ERROR", title, input, response, extra, ex);
    }
}

namespace Go.Log
{
    public static class LogManager
    {
        public static void Info(string title, object input = null, object output = null, object extra = null) => Core.Log.LogManager.Info(title, input, output, extra);

        public static void Debug(string title, object input = null, object output = null, object extra = null) => Core.Log.LogManager.Debug(title, input, output, extra);

        public static void Exception(Exception ex, string title, object input = null, object output = null, object extra = null) => Core.Log.LogManager.Exception(ex, title, input, output, extra);
    }
}

namespace Go.Log.Core.AOP
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class RunningLogAttribute : Attribute { }
}

namespace Go.Log.Service.Model.View
{
    public class Paging
    {
        public bool GetRowsCount { get; set; }
        public int PageCount { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public int RowsCount { get; set; }
    }

    public class QueryResult<T>
    {
        public Paging Paging { get; set; }
        public IList<T> Data { get; set; }
    }
}
