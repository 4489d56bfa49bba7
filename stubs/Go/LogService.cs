// Stand-in for the maker's log service (Go.Log.Service, a remote service not available here): the
// business log is what the code itself logs (LogManager, LogService, the broadcasts), read back from the
// log file and paged, newest first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Go.Log.Service.Model.View;

namespace Go.Log.Service.Model.Model
{
    /// <summary>
    /// NewLogHelper reads Stubs.LogFile line by line, without locking it against writers. A line
    /// matching the timestamp-level-title pattern starts an entry, and any other line is appended
    /// to the previous entry's content. Entries are then filtered by a title substring and an exact
    /// level, reversed so the newest comes first, and paged by Stubs.Store.Page.
    /// </summary>
    public class BizLogCondition
    {
        public Paging Paging { get; set; }
        /// <summary>Part of the title (the logged action) to look for; empty for all.</summary>
        public string Title { get; set; }
        public string Level { get; set; }
    }
}

namespace Go.Log.Service.Model.View
{
    public class BizLogView
    {
        public DateTime LogTime { get; set; }
        public string Level { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
    }
}

namespace Go.Log.Service.WcfHelper
{
    using Go.Log.Service.Model.Model;

    public static class NewLogHelper
    {
        static readonly Regex entry = new Regex(@"^(\d{4}-\d\d-\d\d \d\d:\d\d:\d\d) \[([^\]]*)\] ([^|]*?)(?: \| (.*))?$");

        public static QueryResult<BizLogView> QueryBizLogByCondition(BizLogCondition condition)
        {
            var logs = new List<BizLogView>();
            var path = Stubs.LogFile.Path;
            if (File.Exists(path))
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream))
                    for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                    {
                        var match = entry.Match(line);
                        if (match.Success)
                            logs.Add(new BizLogView { LogTime = DateTime.Parse(match.Groups[1].Value), Level = match.Groups[2].Value, Title = match.Groups[3].Value, Content = match.Groups[4].Value });
                        else if (logs.Count > 0)
                            logs[logs.Count - 1].Content += Environment.NewLine + line;
                    }
            var paging = condition.Paging ?? new Paging();
            var rows = logs.Where(l => (string.IsNullOrEmpty(condition.Title) || l.Title.Contains(condition.Title)) && (string.IsNullOrEmpty(condition.Level) || l.Level == condition.Level))
                .Reverse().ToList();
            var page = Stubs.Store.Page(rows, paging.PageIndex, paging.PageSize, out var total);
            return new QueryResult<BizLogView>
            {
                Data = page,
                Paging = new Paging { GetRowsCount = paging.GetRowsCount, PageIndex = paging.PageIndex, PageSize = paging.PageSize, RowsCount = total, PageCount = paging.PageSize > 0 ? (total + paging.PageSize - 1) / paging.PageSize : 1 }
            };
        }
    }
}
