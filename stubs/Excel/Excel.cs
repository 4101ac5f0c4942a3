// Stand-in for Microsoft Excel's automation objects (Microsoft.Office.Interop.Excel): Excel is a
// host program and there is no COM on these machines. It keeps the members that
// BackupController.ImportResidentData uses, opens the .xlsx file itself and hands the reading of
// its cells to the ExcelDataReader package. Value2 gives a cell's value as Excel does: a number
// for a date cell, text for text. The used range starts at A1.
using System;
using System.Collections.Generic;
using System.IO;
using ExcelDataReader;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit() { }
    }

    public class Workbooks
    {
        public Workbook Open(string path)
        {
            using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                List<List<object[]>> sheets = new List<List<object[]>>();
                do
                {
                    List<object[]> rows = new List<object[]>();
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++) { row[i] = reader.GetValue(i); }
                        rows.Add(row);
                    }
                    sheets.Add(rows);
                } while (reader.NextResult());
                return new Workbook(sheets);
            }
        }
    }

    public class Workbook : _Workbook
    {
        private readonly Sheets sheets;

        public Workbook(List<List<object[]>> data)
        {
            sheets = new Sheets(data);
        }

        public Sheets Sheets
        {
            get { return sheets; }
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook) { }
    }

    public class Sheets
    {
        private readonly List<List<object[]>> data;

        public Sheets(List<List<object[]>> data)
        {
            this.data = data;
        }

        /// <summary>
        /// Sheets are numbered from 1, as in Excel.
        /// </summary>
        public _Worksheet this[int index]
        {
            get { return new Worksheet(data[index - 1]); }
        }
    }

    public class Worksheet : _Worksheet
    {
        private readonly List<object[]> table;

        public Worksheet(List<object[]> table)
        {
            this.table = table;
        }

        public Range UsedRange
        {
            get { return new Range(table, table.Count, table.Count == 0 ? 0 : table[0].Length, null); }
        }
    }

    /// <summary>
    /// A block of cells: Count is its number of cells, rows or columns as Excel gives it.
    /// </summary>
    public class Range
    {
        private readonly List<object[]> table;
        private readonly int rows;
        private readonly int columns;

        public Range(List<object[]> table, int rows, int columns, object value)
        {
            this.table = table;
            this.rows = rows;
            this.columns = columns;
            Value2 = value is DateTime ? ((DateTime)value).ToOADate() : value is DBNull ? null : value;
        }

        public int Count
        {
            get { return rows * columns; }
        }

        public object Value2 { get; }

        public Range Rows
        {
            get { return new Range(null, rows, 1, null); }
        }

        public Range Columns
        {
            get { return new Range(null, columns, 1, null); }
        }

        public Range Cells
        {
            get { return this; }
        }

        /// <summary>
        /// The cell at row and column, both from 1.
        /// </summary>
        public Range this[int row, int column]
        {
            get { return new Range(table, 1, 1, row <= rows && column <= columns ? table[row - 1][column - 1] : null); }
        }
    }
}
