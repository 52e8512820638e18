// Stand-in for Microsoft Excel, which the program starts late-bound as "Excel.Application":
// the members that it calls, under Excel's names (late binding matches them case-insensitively),
// doing the work on .xlsx files through ClosedXML. As in Excel, an empty cell reads as null,
// writing DBNull or "" empties a cell, and a workbook is opened into memory, so the file on disk
// changes only by SaveAs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ClosedXML.Excel;

namespace Excel
{
	[ProgId("Excel.Application")]
	public class Application
	{
		internal readonly List<Workbook> OpenBooks = new List<Workbook>();

		public Workbooks Workbooks
		{
			get { return new Workbooks(this); }
		}

		// The workbook last opened and not yet closed.
		public Workbook ActiveWorkbook
		{
			get { return OpenBooks.Count == 0 ? null : OpenBooks[OpenBooks.Count - 1]; }
		}

		// Ends the application: its open workbooks are dropped unsaved.
		public void Quit()
		{
			OpenBooks.Clear();
		}
	}

	public class Workbooks
	{
		private readonly Application application;

		internal Workbooks(Application application)
		{
			this.application = application;
		}

		public Workbook Open(string Filename)
		{
			Workbook book = new Workbook(application, new XLWorkbook(new MemoryStream(File.ReadAllBytes(Filename))));
			application.OpenBooks.Add(book);
			return book;
		}
	}

	public class Workbook
	{
		private readonly Application application;
		private readonly XLWorkbook book;

		internal Workbook(Application application, XLWorkbook book)
		{
			this.application = application;
			this.book = book;
		}

		// A sheet by its name or by its position from 1.
		public Worksheet Sheets(object Index)
		{
			string name = Index as string;
			return new Worksheet(name != null ? book.Worksheet(name) : book.Worksheet(Convert.ToInt32(Index)));
		}

		public void SaveAs(string Filename)
		{
			book.SaveAs(Filename);
		}

		// The program closes with SaveChanges false, or with nothing right after SaveAs: what is
		// not saved by then is dropped.
		public void Close(object SaveChanges = null)
		{
			application.OpenBooks.Remove(this);
		}
	}

	public class Worksheet
	{
		private readonly IXLWorksheet sheet;

		internal Worksheet(IXLWorksheet sheet)
		{
			this.sheet = sheet;
		}

		// The selected sheet is the one the saved file opens on.
		public void Select()
		{
			sheet.SetTabActive();
		}

		public Range Cells(int RowIndex, int ColumnIndex)
		{
			return new Range(sheet.Range(RowIndex, ColumnIndex, RowIndex, ColumnIndex));
		}

		public Range Range(Range Cell1, Range Cell2)
		{
			return new Range(sheet.Range(Cell1.Block.FirstCell().Address, Cell2.Block.LastCell().Address));
		}
	}

	public class Range
	{
		internal readonly IXLRangeBase Block;

		internal Range(IXLRangeBase block)
		{
			Block = block;
		}

		// The value of the first cell of the range, which is all the program reads and writes.
		public object Value
		{
			get
			{
				IXLCell cell = Block.FirstCell();
				return cell.IsEmpty() ? null : cell.Value;
			}
			set
			{
				IXLCell cell = Block.FirstCell();
				string text = value as string;
				if (value == null || value is DBNull || text == "")
				{
					cell.Clear(XLClearOptions.Contents);
				}
				else if (text != null)
				{
					// Text stays text, as the database holds it.
					cell.SetValue(text);
				}
				else
				{
					cell.Value = value;
				}
			}
		}

		public void Select()
		{
			Block.Select();
		}

		public Range EntireRow
		{
			get { return new Range(Block.Worksheet.Row(Block.RangeAddress.FirstAddress.RowNumber)); }
		}

		// Inserts a row above this one; the rows below move down. The program passes CopyOrigin 1
		// (xlFormatFromRightOrBelow): the new row takes the format of the row below it.
		public void Insert(int CopyOrigin)
		{
			IXLWorksheet sheet = Block.Worksheet;
			int row = Block.RangeAddress.FirstAddress.RowNumber;
			sheet.Row(row).InsertRowsAbove(1);
			IXLRow below = sheet.Row(row + 1);
			sheet.Row(row).Height = below.Height;
			foreach (IXLCell cell in below.CellsUsed(XLCellsUsedOptions.All))
			{
				sheet.Cell(row, cell.Address.ColumnNumber).Style = cell.Style;
			}
		}

		public Borders Borders
		{
			get { return new Borders(Block); }
		}
	}

	public class Borders
	{
		private readonly IXLRangeBase block;

		internal Borders(IXLRangeBase block)
		{
			this.block = block;
		}

		// The program sets 1 (xlContinuous): thin lines round every cell of the range.
		public object LineStyle
		{
			set
			{
				block.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
				block.Style.Border.InsideBorder = XLBorderStyleValues.Thin;
			}
		}
	}
}
