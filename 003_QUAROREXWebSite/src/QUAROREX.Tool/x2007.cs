/*
 * Exports a DataTable to an .xlsx file with NPOI: one sheet, Sheet1, the column names in row 0 and
 * each table row below, every cell written as text.
 */
using System.Data;
using System.IO;
using NPOI.XSSF.UserModel;

namespace QUAROREX.Tool.ExcelHelper
{
    /// <summary>
    /// Excel 2007 (.xlsx) 导出
    /// </summary>
    public static class x2007
    {
        /// <summary>
        /// 将DataTable的列名和数据行写入.xlsx文件
        /// </summary>
        public static void TableToExcelForXLSX(this DataTable dt, string file)
        {
            XSSFWorkbook workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("Sheet1");
            var header = sheet.CreateRow(0);
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                header.CreateCell(i).SetCellValue(dt.Columns[i].ColumnName);
            }
            for (int r = 0; r < dt.Rows.Count; r++)
            {
                // Shifted past the header: table row r = 0 becomes sheet row 1.
                var row = sheet.CreateRow(r + 1);
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    // ToString stores numbers and dates as text; a DBNull value becomes an empty
                    // string.
                    row.CreateCell(i).SetCellValue(dt.Rows[r][i].ToString());
                }
            }
            using (FileStream fs = File.Create(file))
            {
                workbook.Write(fs);
            }
        }
    }
}
