/*
 * Converts a DataTable into an in-memory legacy .xls workbook using NPOI. The sheet is named after
 * the table, or "Sheet1" when the name is empty. Column names go in row 0 and each data row is
 * shifted down by one. Every cell is written as text, and a null value becomes an empty string.
 */
using System.Data;
using System.IO;
using NPOI.HSSF.UserModel;

namespace Go.Wallet.Api.Common
{
    /// <summary>
    /// 报表下载：把 DataTable 写成 .xls（首行为列名）
    /// </summary>
    public static class DownReportHelper
    {
        public static MemoryStream BuildToExcel(DataTable table)
        {
            var workbook = new HSSFWorkbook();
            var sheet = workbook.CreateSheet(string.IsNullOrEmpty(table.TableName) ? "Sheet1" : table.TableName);
            var header = sheet.CreateRow(0);
            for (var c = 0; c < table.Columns.Count; c++)
                header.CreateCell(c).SetCellValue(table.Columns[c].ColumnName);
            for (var r = 0; r < table.Rows.Count; r++)
            {
                var row = sheet.CreateRow(r + 1);
                for (var c = 0; c < table.Columns.Count; c++)
                    row.CreateCell(c).SetCellValue(table.Rows[r][c]?.ToString() ?? "");
            }
            var stream = new MemoryStream();
            workbook.Write(stream);
            // Copies the written bytes into a new stream whose position is zero, so callers can
            // read it from the start.
            return new MemoryStream(stream.ToArray());
        }
    }
}
