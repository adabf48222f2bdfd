/*
 * Writes DataTables into Excel workbooks and reads sheets back as string tables through NPOI. One
 * workbook is held in memory at a time: writing goes OpenExcelFile, then any number of
 * AddSheetAndContext or AddSheetAndWSongTerminal calls, then CloseExcelFile, which saves and
 * releases it, while AddLogToExcel runs that whole cycle itself. ExcelToDataTable loads the file
 * on first use and keeps it until closed. The writeMode flag tells the add methods whether the
 * held workbook may be written, and the three cached styles belong to the current workbook, so
 * they are cleared whenever another is created or loaded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace SelmeTro
{
    /// <summary>
    /// Excel文件读写（NPOI）：定时任务的导出/导入，日志导出。
    /// The file name's extension picks the format when a workbook is created: ".xls" is the old
    /// binary format (HSSF), anything else is ".xlsx" (XSSF). Reading detects the format from the
    /// file content. Every cell is written and read as text.
    /// </summary>
    public class ExcelOperation : IDisposable
    {
        /// <summary>
        /// Excel单元格最多字符数
        /// </summary>
        private const int CELL_MAX_CHARS = 32767;
        /// <summary>
        /// 列宽上限（字符）
        /// </summary>
        private const int COLUMN_MAX_CHARS = 100;

        /// <summary>
        /// Set once; used both for the format choice by extension and for every load and save.
        /// </summary>
        private readonly string fileName;
        /// <summary>
        /// Null when no workbook is open; OpenExcelFile, AddLogToExcel and ExcelToDataTable create
        /// or load it.
        /// </summary>
        private IWorkbook workbook = null;
        /// <summary>
        /// True only for a workbook opened for writing; a workbook loaded by ExcelToDataTable
        /// leaves it false, so CloseExcelFile does not save it.
        /// </summary>
        private bool writeMode = false;
        private bool disposed = false;

        /// <summary>
        /// A cell style belongs to the workbook that made it, so these are built lazily once per
        /// workbook and shared by all cells instead of one style per cell.
        /// </summary>
        private ICellStyle headStyle = null;
        private ICellStyle linkStyle = null;
        private ICellStyle centerStyle = null;

        public ExcelOperation(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        /// 是否为 .xls（97-2003）格式
        /// </summary>
        private bool IsXlsFile
        {
            // Case-insensitive, so "LOG.XLS" counts as .xls; ".xlsx", any other extension or none
            // gives the XSSF format.
            get { return string.Equals(Path.GetExtension(fileName), ".xls", StringComparison.OrdinalIgnoreCase); }
        }

        private IWorkbook CreateWorkbook()
        {
            headStyle = null;
            linkStyle = null;
            centerStyle = null;
            if (IsXlsFile)
            {
                return new HSSFWorkbook();
            }
            return new XSSFWorkbook();
        }

        /// <summary>
        /// 读入整个文件（读入内存，不锁文件）
        /// </summary>
        private IWorkbook LoadWorkbook()
        {
            headStyle = null;
            linkStyle = null;
            centerStyle = null;
            // The whole file is read into memory first, so the file is not held open afterwards;
            // WorkbookFactory detects the format from the bytes, not from the extension.
            byte[] data = File.ReadAllBytes(fileName);
            using (MemoryStream ms = new MemoryStream(data))
            {
                return WorkbookFactory.Create(ms);
            }
        }

        /// <summary>
        /// 打开Excel文件准备写入。
        /// createNew = true: a new empty workbook replaces the file when CloseExcelFile saves it.
        /// createNew = false: an existing file is loaded and sheets are added to it (a sheet of the
        /// same name is replaced); a missing file starts a new workbook.
        /// </summary>
        public void OpenExcelFile(bool createNew)
        {
            // Any workbook already held is dropped first, losing changes not yet saved with
            // CloseExcelFile.
            CloseWorkbook();
            if (!createNew && File.Exists(fileName))
            {
                workbook = LoadWorkbook();
            }
            else
            {
                workbook = CreateWorkbook();
            }
            writeMode = true;
        }

        /// <summary>
        /// 保存并关闭Excel文件（OpenXeclFile之后调用）
        /// </summary>
        public void CloseExcelFile()
        {
            if (workbook == null)
            {
                return;
            }
            try
            {
                if (writeMode)
                {
                    if (workbook.NumberOfSheets == 0)
                    {
                        // A workbook must hold at least one sheet to be a valid file.
                        workbook.CreateSheet("Sheet1");
                    }
                    // Saved only in write mode; a workbook opened just for reading is released
                    // without touching the file.
                    SaveWorkbook();
                }
            }
            finally
            {
                CloseWorkbook();
            }
        }

        private void SaveWorkbook()
        {
            // GetFullPath makes a bare file name resolve to the current directory, so the
            // directory test never sees an empty string for it.
            string dir = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // FileMode.Create truncates an existing file, so the saved workbook fully replaces it.
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                workbook.Write(fs, false);
            }
        }

        private void CloseWorkbook()
        {
            if (workbook != null)
            {
                try
                {
                    // Errors from Close are swallowed so the reference and the write flag are
                    // cleared in every case.
                    workbook.Close();
                }
                catch
                {
                }
                workbook = null;
            }
            writeMode = false;
        }

        /// <summary>
        /// 添加定时节目表：每行一个节目。
        /// A cell whose text starts with songSheetPrefix or terminalSheetPrefix names the song or
        /// terminal sheet of that program; it becomes a link to that sheet (the sheet is added
        /// later with AddSheetAndWSongTerminal).
        /// </summary>
        public void AddSheetAndContext(DataTable dt, string sheetName, string songSheetPrefix, string terminalSheetPrefix)
        {
            EnsureWriteWorkbook();
            // WriteTable puts the header in row 0 and data from row 1, which firstDataRow matches.
            ISheet sheet = WriteTable(dt, sheetName, false);

            int firstDataRow = 1;
            for (int r = 0; r < dt.Rows.Count; r++)
            {
                IRow row = sheet.GetRow(firstDataRow + r);
                // Rows past the first sheet's row limit were written to later sheets, so GetRow
                // returns null here and those rows get no links.
                if (row == null)
                {
                    continue;
                }
                for (int c = 0; c < dt.Columns.Count; c++)
                {
                    string text = dt.Rows[r][c] == null ? "" : dt.Rows[r][c].ToString();
                    if (text.Length == 0)
                    {
                        continue;
                    }
                    if ((!string.IsNullOrEmpty(songSheetPrefix) && text.StartsWith(songSheetPrefix, StringComparison.Ordinal))
                        || (!string.IsNullOrEmpty(terminalSheetPrefix) && text.StartsWith(terminalSheetPrefix, StringComparison.Ordinal)))
                    {
                        ICell cell = row.GetCell(c);
                        // The link is made whether or not a sheet of that name is ever added.
                        IHyperlink link = workbook.GetCreationHelper().CreateHyperlink(HyperlinkType.Document);
                        // The target goes through SafeSheetName exactly as WriteTable names
                        // sheets, and quotes are doubled inside the quoted name, e.g. text "Song
                        // A's" gives "'Song A''s'!A1".
                        link.Address = "'" + SafeSheetName(text).Replace("'", "''") + "'!A1";
                        cell.Hyperlink = link;
                        cell.CellStyle = GetLinkStyle();
                    }
                }
            }
        }

        /// <summary>
        /// 添加一个节目的歌曲表(terminalSheet = false)或终端表(terminalSheet = true)。
        /// Song sheets keep the file-name column wide; terminal sheets centre their columns.
        /// </summary>
        public void AddSheetAndWSongTerminal(DataTable dt, string sheetName, bool terminalSheet)
        {
            EnsureWriteWorkbook();
            ISheet sheet = WriteTable(dt, sheetName, terminalSheet);
            if (!terminalSheet && dt.Columns.Count > 1)
            {
                // Column width is in 1/256 of a character: column 1 gets at least 40 characters
                // and no more than 255.
                int w = Math.Max((int)sheet.GetColumnWidth(1), 40 * 256);
                sheet.SetColumnWidth(1, Math.Min(w, 255 * 256));
            }
        }

        /// <summary>
        /// 导出日志：新建文件，写入一张表并保存。
        /// </summary>
        public void AddLogToExcel(DataTable dt, string sheetName)
        {
            // Always a new workbook, so an existing file of that name is overwritten when
            // CloseExcelFile saves.
            CloseWorkbook();
            workbook = CreateWorkbook();
            writeMode = true;
            WriteTable(dt, sheetName, false);
            CloseExcelFile();
        }

        /// <summary>
        /// 读取一张表到DataTable，所有值为字符串。
        /// isFirstRowColumn = true: the first row gives the column names and the columns count;
        /// otherwise the columns are named Column1.. and the first row is data. Empty rows are
        /// skipped. Returns null when the workbook has no such sheet; a null name reads the first
        /// sheet.
        /// </summary>
        public DataTable ExcelToDataTable(string sheetName, bool isFirstRowColumn)
        {
            if (workbook == null)
            {
                // Loaded lazily and marked read-only; a later add call then reopens the file
                // through EnsureWriteWorkbook, discarding this read copy.
                workbook = LoadWorkbook();
                writeMode = false;
            }

            ISheet sheet;
            if (sheetName == null)
            {
                sheet = workbook.NumberOfSheets > 0 ? workbook.GetSheetAt(0) : null;
            }
            else
            {
                // The exact name is tried first, then the sanitised form WriteTable would have
                // given it, e.g. a name over 31 characters cut to 31.
                sheet = workbook.GetSheet(sheetName) ?? workbook.GetSheet(SafeSheetName(sheetName));
            }
            if (sheet == null)
            {
                return null;
            }

            // The formatter renders each cell as its displayed text, with formulas evaluated by
            // the evaluator.
            DataFormatter formatter = new DataFormatter();
            IFormulaEvaluator evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();
            DataTable dt = new DataTable(sheet.SheetName);

            int firstRowNum = sheet.FirstRowNum;
            int lastRowNum = sheet.LastRowNum;
            int startRow;
            int cellCount;

            if (isFirstRowColumn)
            {
                IRow headRow = sheet.GetRow(firstRowNum);
                if (headRow == null)
                {
                    return dt;
                }
                // LastCellNum is one past the last cell index and -1 for a row with no cells, e.g.
                // cells A to C give 3, no cells give 0.
                cellCount = headRow.LastCellNum < 0 ? 0 : headRow.LastCellNum;
                HashSet<string> names = new HashSet<string>();
                for (int c = 0; c < cellCount; c++)
                {
                    string name = CellText(headRow.GetCell(c), formatter, evaluator);
                    // Blank or repeated headers are named by position, e.g. headers "Name", "",
                    // "Name" give Name, Column2, Column3.
                    if (string.IsNullOrEmpty(name) || names.Contains(name))
                    {
                        name = "Column" + (c + 1).ToString();
                    }
                    names.Add(name);
                    dt.Columns.Add(name, typeof(string));
                }
                startRow = firstRowNum + 1;
            }
            else
            {
                cellCount = 0;
                // Without a header row the table is as wide as the widest row in the sheet.
                for (int r = firstRowNum; r <= lastRowNum; r++)
                {
                    IRow row = sheet.GetRow(r);
                    if (row != null && row.LastCellNum > cellCount)
                    {
                        cellCount = row.LastCellNum;
                    }
                }
                for (int c = 0; c < cellCount; c++)
                {
                    dt.Columns.Add("Column" + (c + 1).ToString(), typeof(string));
                }
                startRow = firstRowNum;
            }

            // With a header row, cells right of the header's last column are not read.
            for (int r = startRow; r <= lastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row == null)
                {
                    continue;
                }
                object[] values = new object[cellCount];
                bool hasValue = false;
                for (int c = 0; c < cellCount; c++)
                {
                    // Missing cells read as "" through CellText.
                    string text = CellText(row.GetCell(c), formatter, evaluator);
                    values[c] = text;
                    if (text.Length > 0)
                    {
                        hasValue = true;
                    }
                }
                // Rows whose cells are all empty after trimming are left out.
                if (hasValue)
                {
                    dt.Rows.Add(values);
                }
            }
            return dt;
        }

        private static string CellText(ICell cell, DataFormatter formatter, IFormulaEvaluator evaluator)
        {
            if (cell == null)
            {
                return "";
            }
            try
            {
                return (formatter.FormatCellValue(cell, evaluator) ?? "").Trim();
            }
            catch
            {
                // When formatting or evaluation throws, the cell's own ToString is used instead.
                return cell.ToString().Trim();
            }
        }

        private void EnsureWriteWorkbook()
        {
            // A missing or read-only workbook is replaced by OpenExcelFile(false), which keeps the
            // existing file's other sheets.
            if (workbook == null || !writeMode)
            {
                OpenExcelFile(false);
            }
        }

        /// <summary>
        /// Excel表名：最多31个字符，不含 \ / ? * [ ] : 
        /// </summary>
        private static string SafeSheetName(string name)
        {
            // Null or empty names become "Sheet" before NPOI strips forbidden characters and cuts
            // to 31.
            return WorkbookUtil.CreateSafeSheetName(string.IsNullOrEmpty(name) ? "Sheet" : name);
        }

        /// <summary>
        /// 写表头与数据。A sheet of the same name is replaced. A table longer than the format's row
        /// limit (65536 rows in .xls) goes on to further sheets "name (2)", "name (3)"...
        /// </summary>
        private ISheet WriteTable(DataTable dt, string sheetName, bool centerColumns)
        {
            string name = SafeSheetName(sheetName);
            // The format's row limit minus the header row, e.g. 65535 data rows per sheet for
            // .xls.
            int maxDataRows = (IsXlsFile ? 65536 : 1048576) - 1;
            int colCount = dt.Columns.Count;
            int rowIndex = 0;
            int part = 1;
            ISheet first = null;

            do
            {
                string partName = name;
                if (part > 1)
                {
                    string suffix = " (" + part.ToString() + ")";
                    // The base name is cut so name plus suffix stays within 31 characters, e.g.
                    // part 2 of a 31-character name keeps 27 characters before " (2)".
                    partName = SafeSheetName((name.Length + suffix.Length > 31 ? name.Substring(0, 31 - suffix.Length) : name) + suffix);
                }
                // A sheet with the target name is removed first, so a repeated export replaces it
                // instead of failing on a duplicate name.
                int old = workbook.GetSheetIndex(partName);
                if (old >= 0)
                {
                    workbook.RemoveSheetAt(old);
                }
                ISheet sheet = workbook.CreateSheet(partName);
                if (first == null)
                {
                    first = sheet;
                }

                int[] widths = new int[colCount];
                IRow head = sheet.CreateRow(0);
                for (int c = 0; c < colCount; c++)
                {
                    string title = dt.Columns[c].ColumnName ?? "";
                    ICell cell = head.CreateCell(c);
                    cell.SetCellValue(title);
                    cell.CellStyle = GetHeadStyle();
                    widths[c] = TextWidth(title);
                }

                int sheetRow = 1;
                // rowIndex carries on across parts, so each sheet holds the next run of rows; an
                // empty table still gets one sheet with only the header.
                for (; rowIndex < dt.Rows.Count && sheetRow <= maxDataRows; rowIndex++, sheetRow++)
                {
                    IRow row = sheet.CreateRow(sheetRow);
                    DataRow dr = dt.Rows[rowIndex];
                    for (int c = 0; c < colCount; c++)
                    {
                        // Null and DBNull both become empty text.
                        string text = (dr[c] == null || dr[c] == DBNull.Value) ? "" : dr[c].ToString();
                        // Text longer than Excel's per-cell limit is cut to the limit.
                        if (text.Length > CELL_MAX_CHARS)
                        {
                            text = text.Substring(0, CELL_MAX_CHARS);
                        }
                        ICell cell = row.CreateCell(c, CellType.String);
                        cell.SetCellValue(text);
                        if (centerColumns)
                        {
                            cell.CellStyle = GetCenterStyle();
                        }
                        int w = TextWidth(text);
                        if (w > widths[c])
                        {
                            widths[c] = w;
                        }
                    }
                }

                for (int c = 0; c < colCount; c++)
                {
                    // Widest text plus 2, at least 8 characters (12 when centred), at most 100, in
                    // units of 1/256 character, e.g. widest text "北京" has width 4, giving 6,
                    // raised to 8, so 2048.
                    int chars = Math.Min(Math.Max(widths[c] + 2, centerColumns ? 12 : 8), COLUMN_MAX_CHARS);
                    sheet.SetColumnWidth(c, chars * 256);
                }
                // Freezes the header row so it stays visible while scrolling.
                sheet.CreateFreezePane(0, 1);
                part++;
            }
            while (rowIndex < dt.Rows.Count);

            return first;
        }

        /// <summary>
        /// 文本显示宽度（中文等宽字符按2计）
        /// </summary>
        private static int TextWidth(string text)
        {
            int w = 0;
            foreach (char ch in text)
            {
                // Characters above 0xFF, such as Chinese, count as two, e.g. "ab中" has width 4.
                w += ch > 0xFF ? 2 : 1;
            }
            return w;
        }

        private ICellStyle GetHeadStyle()
        {
            if (headStyle == null)
            {
                IFont font = workbook.CreateFont();
                font.IsBold = true;
                headStyle = workbook.CreateCellStyle();
                headStyle.SetFont(font);
                headStyle.Alignment = HorizontalAlignment.Center;
                headStyle.FillForegroundColor = IndexedColors.Grey25Percent.Index;
                headStyle.FillPattern = FillPattern.SolidForeground;
            }
            return headStyle;
        }

        private ICellStyle GetLinkStyle()
        {
            if (linkStyle == null)
            {
                IFont font = workbook.CreateFont();
                font.Underline = FontUnderlineType.Single;
                font.Color = IndexedColors.Blue.Index;
                linkStyle = workbook.CreateCellStyle();
                linkStyle.SetFont(font);
            }
            return linkStyle;
        }

        private ICellStyle GetCenterStyle()
        {
            if (centerStyle == null)
            {
                centerStyle = workbook.CreateCellStyle();
                centerStyle.Alignment = HorizontalAlignment.Center;
            }
            return centerStyle;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes a second Dispose call do nothing.
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                // Anything not saved with CloseExcelFile is dropped.
                CloseWorkbook();
            }
            disposed = true;
        }
    }
}
