/*
 * Builds the "8-ГЛР" Excel report from an OLE DB database by driving Excel through late binding.
 * It makes one report per forestry of a subject when the forestry argument is "*", or a single
 * report otherwise. Each report opens the template workbook and writes subject, forestry and
 * period into header cells. It then hands a data query to L_program.CFRXLOut at cell 23,3, blanks
 * zero cells in rows 23–42 and columns 3–32, and saves a copy under a dated output folder. The
 * open workbook and sheet live in the shared mdlПараметры.myWB and myWS fields, and every query
 * uses the shared reader L_program.rdr. Afterwards Excel is quit and L_program.KillEXCEL_V is
 * called, with the same cleanup when an exception occurs.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Data.OleDb;
using System.IO;
using System.Runtime.CompilerServices;

namespace _0_ГЛР_DORRERA_24
{
	internal static partial class L_Отчёты
	{
		/// <summary>
		/// mySub is a subject code and myLesn a forestry code or "*". Both go into parameterized
		/// queries, and also, after quote doubling, into SQL built by string concatenation.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		public static void L_Форма_8_ФГИС_лесн(string mySub, string myLesn)
		{
			OleDbConnection conn = new OleDbConnection();
			// The connection string comes from formatting mdlПараметры.strConnBD with
			// mdlПараметры.strBD. Open is called before the try block, so a failure to connect
			// reaches the caller instead of the catch below.
			conn.ConnectionString = string.Format(mdlПараметры.strConnBD, mdlПараметры.strBD);
			conn.Open();
			try
			{
				string cmdText = "";
				int row = 1;
				// The template is looked up under the process's current directory, so it depends
				// on where the program was started from, not on where the executable lives.
				string templatePath = Directory.GetCurrentDirectory() + "\\Шаблоны" + "\\" + "08-ГЛР_шаблон.xlsx";
				OleDbCommand cmd = new OleDbCommand();
				string subjectName = "";
				string forestryName = "";
				// FileSystem.Dir returns an empty string when nothing matches. A missing template
				// therefore ends the method here, after closing the connection and before Excel is
				// started.
				if (Operators.CompareString(FileSystem.Dir(templatePath, FileAttribute.Normal), "", false) == 0)
				{
					Interaction.MsgBox("В текущей директории не найден файл шаблона " + "08-ГЛР_шаблон.xlsx");
					conn.Close();
					return;
				}
				// This runs before the argument check, so it happens even when the report is then
				// refused.
				L_program.L_СозданиеПапки();
				// The non-short-circuit | evaluates both comparisons. A null argument compares
				// equal to an empty string in VB string comparison, so it also stops here, before
				// the Replace calls below could meet it.
				if (Operators.CompareString(mySub, "", false) == 0 | Operators.CompareString(myLesn, "", false) == 0)
				{
					Interaction.MsgBox("Не указан субъект или лесничество для формирования отчёта!!!");
					conn.Close();
					return;
				}
				// Single quotes are doubled because these values are pasted inside quoted literals
				// in the data query. The parameterized queries use the raw arguments instead.
				string safeSub = mySub.Replace("'", "''");
				string safeLesn = myLesn.Replace("'", "''");
				// Excel is started once for the whole run and reused for every workbook. If it
				// cannot be created, the exception goes to the catch block.
				object excelApp = RuntimeHelpers.GetObjectValue(Interaction.CreateObject("Excel.Application", ""));
				// "*" selects the multi-report path, with one workbook per forestry that has data
				// for the subject.
				if (Operators.CompareString(myLesn, "*", false) == 0)
				{
					// OLE DB binds "?" placeholders by position, so the "@sub" name is only a
					// label and the order of AddWithValue calls is what matters.
					cmdText = "SELECT Словарь_СубъектовРФ.НаименованиеСубъектаРФ FROM Словарь_СубъектовРФ  WHERE ((Словарь_СубъектовРФ.КодСубъектаРФ)=?);";
					cmd = new OleDbCommand(cmdText, conn);
					cmd.Parameters.AddWithValue("@sub", mySub);
					L_program.rdr = cmd.ExecuteReader();
					// The loop breaks after the first row. If the code is unknown, subjectName
					// stays empty and the header cell is written blank.
					while (L_program.rdr.Read())
					{
						subjectName = Conversions.ToString(L_program.rdr[0]);
						break;
					}
					L_program.rdr.Close();
					My.MyProject.Forms.L_Выполнение_ПБ.Show();
					// Lists each distinct forestry code and name pair that has rows in Данные_8ГЛР
					// for this subject, matching on both forestry and subject codes. Each pair
					// becomes one report.
					cmdText = "SELECT distinct Данные_8ГЛР.КодЛесничества, Словарь_Лесничеств.НаименованиеЛесничества  FROM Данные_8ГЛР INNER JOIN Словарь_Лесничеств ON (Данные_8ГЛР.КодЛесничества = Словарь_Лесничеств.КодЛесничества) AND (Данные_8ГЛР.КодСубъектаРФ = Словарь_Лесничеств.КодСубъектаРФ)  WHERE (((Данные_8ГЛР.КодСубъектаРФ)=?));";
					int forestryCount = 0;
					cmd = new OleDbCommand(cmdText, conn);
					cmd.Parameters.AddWithValue("@sub", mySub);
					L_program.rdr = cmd.ExecuteReader();
					while (L_program.rdr.Read())
					{
						forestryCount++;
					}
					L_program.rdr.Close();
					// The reader from the counting pass is already consumed and closed, so the
					// same query is issued again to walk the forestries.
					cmd = new OleDbCommand(cmdText, conn);
					cmd.Parameters.AddWithValue("@sub", mySub);
					L_program.rdr = cmd.ExecuteReader();
					// The template is reopened for every forestry, so each report starts from a
					// clean copy rather than from the previous report's values.
					while (L_program.rdr.Read())
					{
						object[] openArgs = new object[]
						{
							templatePath
						};
						bool[] openCopyBack = new bool[]
						{
							true
						};
						// Workbooks.Open is called with a named filename argument. The copy-back
						// flag lets the late binder write a ByRef value back into openArgs, which
						// the next lines copy into templatePath.
						object workbook = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(NewLateBinding.LateGet(excelApp, null, "Workbooks", new object[0], null, null, null), null, "Open", openArgs, new string[]
						{
							"filename"
						}, null, openCopyBack));
						if (openCopyBack[0])
						{
							templatePath = (string)Conversions.ChangeType(RuntimeHelpers.GetObjectValue(openArgs[0]), typeof(string));
						}
						mdlПараметры.myWB = RuntimeHelpers.GetObjectValue(workbook);
						// The sheet is taken from ActiveWorkbook, not from the workbook just
						// returned. This relies on the newly opened workbook being the active one.
						mdlПараметры.myWS = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(NewLateBinding.LateGet(excelApp, null, "ActiveWorkbook", new object[0], null, null, null), null, "Sheets", new object[]
						{
							"8-ГЛР"
						}, null, null, null));
						NewLateBinding.LateCall(mdlПараметры.myWS, null, "select", new object[0], null, null, null, true);
						// The header goes into column 6: the subject name in row 13, the forestry
						// name from reader column 1 in row 15, and the period text from the main
						// form in row 10.
						NewLateBinding.LateSetComplex(NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[]
						{
							13,
							6
						}, null, null, null), null, "value", new object[]
						{
							subjectName
						}, null, null, false, true);
						NewLateBinding.LateSetComplex(NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[]
						{
							15,
							6
						}, null, null, null), null, "value", new object[]
						{
							L_program.rdr[1]
						}, null, null, false, true);
						NewLateBinding.LateSetComplex(NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[]
						{
							10,
							6
						}, null, null, null), null, "value", new object[]
						{
							My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text
						}, null, null, false, true);
						// Reader column 0 is the forestry code. It is quote-doubled because it is
						// concatenated into the SQL text.
						string forestryCode = Conversions.ToString(L_program.rdr[0]).Replace("'", "''");
						// One row is produced for each cutting kind in Сп_РасчётнаяЛесосека_8,
						// joined to its forest category. The filtered data is LEFT JOINed, so
						// kinds without data keep their row with nulls and the row order stays
						// fixed by sort code and kind. The 30 output columns are divided by 1000
						// and rounded to 3 places (12345 becomes 12.345), matching columns 3 to 32
						// of the blanking loop.
						cmdText = "SELECT round(Данные_8ГЛР_1.РЛОбъёмВсего/1000,3) as D1, round(Данные_8ГЛР_1.РЛОбъёмХвИтого/1000,3) as D2, round(Данные_8ГЛР_1.РЛОбъёмХвСосна/1000,3) as D3, round(Данные_8ГЛР_1.РЛОбъёмХвЕль/1000,3) as D31, round(Данные_8ГЛР_1.РЛОбъёмХвДругие/1000,3) as D4, round(Данные_8ГЛР_1.РЛОбъёмТвИтого/1000,3) as D5, round(Данные_8ГЛР_1.РЛОбъёмТвДуб/1000,3) as D6, round(Данные_8ГЛР_1.РЛОбъёмТвБук/1000,3) as D7, round(Данные_8ГЛР_1.РЛОбъёмТвЯсень/1000,3) as D8, round(Данные_8ГЛР_1.РЛОбъёмТвДругие/1000,3) as D9, round(Данные_8ГЛР_1.РЛОбъёмМяИтого/1000,3) as D10, round(Данные_8ГЛР_1.РЛОбъёмМяБерёза/1000,3) as D11, round(Данные_8ГЛР_1.РЛОбъёмМяОсина/1000,3) as D12, round(Данные_8ГЛР_1.РЛОбъёмМяЛипа/1000,3) as D13, round(Данные_8ГЛР_1.РЛОбъёмМяДругие/1000,3) as D14, round(Данные_8ГЛР_1.ФОбъёмВсего/1000,3) as D15, round(Данные_8ГЛР_1.ФОбъёмХвИтого/1000,3) as D16, round(Данные_8ГЛР_1.ФОбъёмХвСосна/1000,3) as D17, round(Данные_8ГЛР_1.ФОбъёмХвЕль/1000,3) as D18, round(Данные_8ГЛР_1.ФОбъёмХвДругие/1000,3) as D19, round(Данные_8ГЛР_1.ФОбъёмТвИтого/1000,3) as D20, round(Данные_8ГЛР_1.ФОбъёмТвДуб/1000,3) as D21, round(Данные_8ГЛР_1.ФОбъёмТвБук/1000,3) as D22, round(Данные_8ГЛР_1.ФОбъёмТвЯсень/1000,3) as D23, round(Данные_8ГЛР_1.ФОбъёмТвДругие/1000,3) as D24, round(Данные_8ГЛР_1.ФОбъёмМяИтого/1000,3) as D25, round(Данные_8ГЛР_1.ФОбъёмМяБерёза/1000,3) as D26, round(Данные_8ГЛР_1.ФОбъёмМяОсина/1000,3) as D27, round(Данные_8ГЛР_1.ФОбъёмМяЛипа/1000,3) as D28, round(Данные_8ГЛР_1.ФОбъёмМяДругие/1000,3) as D29  FROM Сп_КатегорииЛесов INNER JOIN (Сп_РасчётнаяЛесосека_8 LEFT JOIN (SELECT Данные_8ГЛР.КодЛесничества, Данные_8ГЛР.КодСубъектаРФ, Данные_8ГЛР.КодКЛ, Данные_8ГЛР.КодВидаРубок, Данные_8ГЛР.РЛОбъёмВсего, Данные_8ГЛР.РЛОбъёмХвИтого, Данные_8ГЛР.РЛОбъёмХвСосна, Данные_8ГЛР.РЛОбъёмХвЕль, Данные_8ГЛР.РЛОбъёмХвДругие, Данные_8ГЛР.РЛОбъёмТвИтого, Данные_8ГЛР.РЛОбъёмТвДуб, Данные_8ГЛР.РЛОбъёмТвБук, Данные_8ГЛР.РЛОбъёмТвЯсень, Данные_8ГЛР.РЛОбъёмТвДругие, Данные_8ГЛР.РЛОбъёмМяИтого, Данные_8ГЛР.РЛОбъёмМяБерёза, Данные_8ГЛР.РЛОбъёмМяОсина, Данные_8ГЛР.РЛОбъёмМяЛипа, Данные_8ГЛР.РЛОбъёмМяДругие, Данные_8ГЛР.ФОбъёмВсего, Данные_8ГЛР.ФОбъёмХвИтого, Данные_8ГЛР.ФОбъёмХвСосна, Данные_8ГЛР.ФОбъёмХвЕль, Данные_8ГЛР.ФОбъёмХвДругие, Данные_8ГЛР.ФОбъёмТвИтого, Данные_8ГЛР.ФОбъёмТвДуб, Данные_8ГЛР.ФОбъёмТвБук, Данные_8ГЛР.ФОбъёмТвЯсень, Данные_8ГЛР.ФОбъёмТвДругие, Данные_8ГЛР.ФОбъёмМяИтого, Данные_8ГЛР.ФОбъёмМяБерёза, Данные_8ГЛР.ФОбъёмМяОсина, Данные_8ГЛР.ФОбъёмМяЛипа, Данные_8ГЛР.ФОбъёмМяДругие  FROM Данные_8ГЛР  WHERE(((Данные_8ГЛР.КодЛесничества) = '" + forestryCode + "') And ((Данные_8ГЛР.КодСубъектаРФ) = '" + safeSub + "')) )  AS Данные_8ГЛР_1 ON Сп_РасчётнаяЛесосека_8.КодВидаРубок = Данные_8ГЛР_1.КодВидаРубок) ON Сп_КатегорииЛесов.КодКЛ = Сп_РасчётнаяЛесосека_8.КодКЛ " + " ORDER BY Сп_КатегорииЛесов.КодСортировки, Сп_РасчётнаяЛесосека_8.КодВидаРубок;";
						// The sheet, the query and the start cell row 23, column 3 are passed on.
						// That is the same corner the blanking loop starts from.
						L_program.CFRXLOut(RuntimeHelpers.GetObjectValue(mdlПараметры.myWS), cmdText, 23, 3);
						row = 23;
						// Walks rows 23–42 and columns 3–32, 20 rows by 30 columns. Any cell whose
						// value equals 0 is overwritten with an empty string. An empty cell reads
						// as Nothing, which VB comparison treats as 0, so empty cells are
						// rewritten too.
						do
						{
							int col = 3;
							do
							{
								object[] cellArgs = new object[]
								{
									row,
									col
								};
								bool[] cellCopyBack = new bool[]
								{
									true,
									true
								};
								// row and col are boxed into cellArgs with copy-back enabled. The
								// copy-back only reassigns the same integers, so the loop counters
								// are not changed by it.
								object cell = NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", cellArgs, null, null, cellCopyBack);
								if (cellCopyBack[0])
								{
									row = (int)Conversions.ChangeType(RuntimeHelpers.GetObjectValue(cellArgs[0]), typeof(int));
								}
								if (cellCopyBack[1])
								{
									col = (int)Conversions.ChangeType(RuntimeHelpers.GetObjectValue(cellArgs[1]), typeof(int));
								}
								if (Operators.ConditionalCompareObjectEqual(NewLateBinding.LateGet(cell, null, "value", new object[0], null, null, null), 0, false))
								{
									cellArgs = new object[]
									{
										row,
										col
									};
									cellCopyBack = new bool[]
									{
										true,
										true
									};
									// The same cell is fetched again with the same coordinates
									// before its value is cleared.
									cell = NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", cellArgs, null, null, cellCopyBack);
									if (cellCopyBack[0])
									{
										row = (int)Conversions.ChangeType(RuntimeHelpers.GetObjectValue(cellArgs[0]), typeof(int));
									}
									if (cellCopyBack[1])
									{
										col = (int)Conversions.ChangeType(RuntimeHelpers.GetObjectValue(cellArgs[1]), typeof(int));
									}
									NewLateBinding.LateSetComplex(cell, null, "value", new object[]
									{
										""
									}, null, null, false, true);
								}
								col++;
							}
							while (col <= 32);
							row++;
						}
						while (row <= 42);
						// Called after the blanking pass, so it sees the sheet with zeros already
						// removed.
						L_program.Кресты(RuntimeHelpers.GetObjectValue(mdlПараметры.myWS), 33, 37, 3, 17);
						// Builds year_month_day without zero padding, so month 3 appears as "3",
						// not "03".
						string dateFolder = Conversions.ToString(DateAndTime.Year(DateAndTime.Now)) + "_" + Conversions.ToString(DateAndTime.Month(DateAndTime.Now)) + "_" + Conversions.ToString(DateAndTime.Day(DateAndTime.Now));
						// The file name is the output folder, the prefix ФГИС_08_ГЛР_, the
						// forestry name passed through L_program.Кавычки, an underscore, the
						// period text and ".xlsx". Forestries with equal names and the same period
						// map to the same file.
						object reportPath = Operators.ConcatenateObject(Operators.ConcatenateObject(Operators.ConcatenateObject(Operators.ConcatenateObject(Directory.GetCurrentDirectory() + "\\Выходные_документы\\" + dateFolder + "\\" + "ФГИС_08_ГЛР_", L_program.Кавычки(Conversions.ToString(L_program.rdr[1]))), "_"), My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text), ".xlsx");
						// Paths over 255 characters are not saved: a message is shown and the
						// workbook is still closed below. Only this path applies the length check.
						if (Strings.Len(RuntimeHelpers.GetObjectValue(reportPath)) > 255)
						{
							Interaction.MsgBox("Очень длинный путь установки программы!!! Отчёт не может быть сохранён!!!");
						}
						else
						{
							// An existing report with the same path is deleted first, so SaveAs
							// writes a fresh file. A later forestry with the same name replaces an
							// earlier one.
							if (Operators.CompareString(FileSystem.Dir(Conversions.ToString(reportPath), FileAttribute.Normal), "", false) != 0)
							{
								FileSystem.Kill(Conversions.ToString(reportPath));
							}
							object[] saveArgs = new object[]
							{
								reportPath
							};
							bool[] saveCopyBack = new bool[]
							{
								true
							};
							NewLateBinding.LateCall(mdlПараметры.myWB, null, "SaveAs", saveArgs, new string[]
							{
								"Filename"
							}, null, saveCopyBack, true);
							if (saveCopyBack[0])
							{
								reportPath = RuntimeHelpers.GetObjectValue(saveArgs[0]);
							}
						}
						// False closes the workbook without saving again. The copy is already on
						// disk, or was skipped, and the template stays untouched.
						NewLateBinding.LateCall(mdlПараметры.myWB, null, "close", new object[]
						{
							false
						}, null, null, null, true);
						// The shared globals are cleared after each workbook, so no later code can
						// reach a closed workbook through them.
						mdlПараметры.myWS = null;
						mdlПараметры.myWB = null;
					}
					// The progress form is closed only after every forestry has been processed.
					My.MyProject.Forms.L_Выполнение_ПБ.Close();
				}
				else
				{
					// This is the single-forestry path. Here the template is opened before the
					// names are looked up.
					object[] openArgs = new object[]
					{
						templatePath
					};
					bool[] openCopyBack = new bool[]
					{
						true
					};
					object workbook = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(NewLateBinding.LateGet(excelApp, null, "Workbooks", new object[0], null, null, null), null, "Open", openArgs, new string[]
					{
						"filename"
					}, null, openCopyBack));
					if (openCopyBack[0])
					{
						templatePath = (string)Conversions.ChangeType(RuntimeHelpers.GetObjectValue(openArgs[0]), typeof(string));
					}
					mdlПараметры.myWB = RuntimeHelpers.GetObjectValue(workbook);
					mdlПараметры.myWS = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(NewLateBinding.LateGet(excelApp, null, "ActiveWorkbook", new object[0], null, null, null), null, "Sheets", new object[]
					{
						"8-ГЛР"
					}, null, null, null));
					NewLateBinding.LateCall(mdlПараметры.myWS, null, "select", new object[0], null, null, null, true);
					// This query has two positional parameters, subject then forestry, and the
					// AddWithValue calls follow that order. Without a matching pair, both names
					// stay empty.
					cmdText = "SELECT Словарь_СубъектовРФ.НаименованиеСубъектаРФ, Словарь_Лесничеств.НаименованиеЛесничества  FROM Словарь_СубъектовРФ INNER JOIN Словарь_Лесничеств ON Словарь_СубъектовРФ.КодСубъектаРФ = Словарь_Лесничеств.КодСубъектаРФ  WHERE (((Словарь_СубъектовРФ.КодСубъектаРФ)=?) AND ((Словарь_Лесничеств.КодЛесничества)=?));";
					cmd = new OleDbCommand(cmdText, conn);
					cmd.Parameters.AddWithValue("@sub", mySub);
					cmd.Parameters.AddWithValue("@lesn", myLesn);
					L_program.rdr = cmd.ExecuteReader();
					while (L_program.rdr.Read())
					{
						subjectName = Conversions.ToString(L_program.rdr[0]);
						forestryName = Conversions.ToString(L_program.rdr[1]);
						break;
					}
					// The progress form is shown and its label is then set to the forestry name,
					// after the reader is closed.
					My.MyProject.Forms.L_Выполнение_ПБ.Show();
					L_program.rdr.Close();
					My.MyProject.Forms.L_Выполнение_ПБ.LabelFile.Text = "Заполняется отчёт по лесничеству " + "\r\n" + forestryName;
					// This reader over the report period table is opened but never read; it is
					// closed at once.
					cmdText = "SELECT ПериодОтчета.ДатаОтчета FROM ПериодОтчета;";
					cmd = new OleDbCommand(cmdText, conn);
					L_program.rdr = cmd.ExecuteReader();
					L_program.rdr.Close();
					// The sheet is fetched and selected again from the active workbook. The result
					// is the same sheet as above.
					mdlПараметры.myWS = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(NewLateBinding.LateGet(excelApp, null, "ActiveWorkbook", new object[0], null, null, null), null, "Sheets", new object[]
					{
						"8-ГЛР"
					}, null, null, null));
					NewLateBinding.LateCall(mdlПараметры.myWS, null, "select", new object[0], null, null, null, true);
					NewLateBinding.LateSetComplex(NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[]
					{
						13,
						6
					}, null, null, null), null, "value", new object[]
					{
						subjectName
					}, null, null, false, true);
					// The forestry name here comes from the dictionary lookup. The multi-report
					// path takes it from its reader instead.
					NewLateBinding.LateSetComplex(NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[]
					{
						15,
						6
					}, null, null, null), null, "value", new object[]
					{
						forestryName
					}, null, null, false, true);
					NewLateBinding.LateSetComplex(NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[]
					{
						10,
						6
					}, null, null, null), null, "value", new object[]
					{
						My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text
					}, null, null, false, true);
					// This is the same query as in the multi-report path, filtered by the
					// quote-doubled forestry argument.
					cmdText = "SELECT round(Данные_8ГЛР_1.РЛОбъёмВсего/1000,3) as D1, round(Данные_8ГЛР_1.РЛОбъёмХвИтого/1000,3) as D2, round(Данные_8ГЛР_1.РЛОбъёмХвСосна/1000,3) as D3, round(Данные_8ГЛР_1.РЛОбъёмХвЕль/1000,3) as D31, round(Данные_8ГЛР_1.РЛОбъёмХвДругие/1000,3) as D4, round(Данные_8ГЛР_1.РЛОбъёмТвИтого/1000,3) as D5, round(Данные_8ГЛР_1.РЛОбъёмТвДуб/1000,3) as D6, round(Данные_8ГЛР_1.РЛОбъёмТвБук/1000,3) as D7, round(Данные_8ГЛР_1.РЛОбъёмТвЯсень/1000,3) as D8, round(Данные_8ГЛР_1.РЛОбъёмТвДругие/1000,3) as D9, round(Данные_8ГЛР_1.РЛОбъёмМяИтого/1000,3) as D10, round(Данные_8ГЛР_1.РЛОбъёмМяБерёза/1000,3) as D11, round(Данные_8ГЛР_1.РЛОбъёмМяОсина/1000,3) as D12, round(Данные_8ГЛР_1.РЛОбъёмМяЛипа/1000,3) as D13, round(Данные_8ГЛР_1.РЛОбъёмМяДругие/1000,3) as D14, round(Данные_8ГЛР_1.ФОбъёмВсего/1000,3) as D15, round(Данные_8ГЛР_1.ФОбъёмХвИтого/1000,3) as D16, round(Данные_8ГЛР_1.ФОбъёмХвСосна/1000,3) as D17, round(Данные_8ГЛР_1.ФОбъёмХвЕль/1000,3) as D18, round(Данные_8ГЛР_1.ФОбъёмХвДругие/1000,3) as D19, round(Данные_8ГЛР_1.ФОбъёмТвИтого/1000,3) as D20, round(Данные_8ГЛР_1.ФОбъёмТвДуб/1000,3) as D21, round(Данные_8ГЛР_1.ФОбъёмТвБук/1000,3) as D22, round(Данные_8ГЛР_1.ФОбъёмТвЯсень/1000,3) as D23, round(Данные_8ГЛР_1.ФОбъёмТвДругие/1000,3) as D24, round(Данные_8ГЛР_1.ФОбъёмМяИтого/1000,3) as D25, round(Данные_8ГЛР_1.ФОбъёмМяБерёза/1000,3) as D26, round(Данные_8ГЛР_1.ФОбъёмМяОсина/1000,3) as D27, round(Данные_8ГЛР_1.ФОбъёмМяЛипа/1000,3) as D28, round(Данные_8ГЛР_1.ФОбъёмМяДругие/1000,3) as D29  FROM Сп_КатегорииЛесов INNER JOIN (Сп_РасчётнаяЛесосека_8 LEFT JOIN (SELECT Данные_8ГЛР.КодЛесничества, Данные_8ГЛР.КодСубъектаРФ, Данные_8ГЛР.КодКЛ, Данные_8ГЛР.КодВидаРубок, Данные_8ГЛР.РЛОбъёмВсего, Данные_8ГЛР.РЛОбъёмХвИтого, Данные_8ГЛР.РЛОбъёмХвСосна, Данные_8ГЛР.РЛОбъёмХвЕль, Данные_8ГЛР.РЛОбъёмХвДругие, Данные_8ГЛР.РЛОбъёмТвИтого, Данные_8ГЛР.РЛОбъёмТвДуб, Данные_8ГЛР.РЛОбъёмТвБук, Данные_8ГЛР.РЛОбъёмТвЯсень, Данные_8ГЛР.РЛОбъёмТвДругие, Данные_8ГЛР.РЛОбъёмМяИтого, Данные_8ГЛР.РЛОбъёмМяБерёза, Данные_8ГЛР.РЛОбъёмМяОсина, Данные_8ГЛР.РЛОбъёмМяЛипа, Данные_8ГЛР.РЛОбъёмМяДругие, Данные_8ГЛР.ФОбъёмВсего, Данные_8ГЛР.ФОбъёмХвИтого, Данные_8ГЛР.ФОбъёмХвСосна, Данные_8ГЛР.ФОбъёмХвЕль, Данные_8ГЛР.ФОбъёмХвДругие, Данные_8ГЛР.ФОбъёмТвИтого, Данные_8ГЛР.ФОбъёмТвДуб, Данные_8ГЛР.ФОбъёмТвБук, Данные_8ГЛР.ФОбъёмТвЯсень, Данные_8ГЛР.ФОбъёмТвДругие, Данные_8ГЛР.ФОбъёмМяИтого, Данные_8ГЛР.ФОбъёмМяБерёза, Данные_8ГЛР.ФОбъёмМяОсина, Данные_8ГЛР.ФОбъёмМяЛипа, Данные_8ГЛР.ФОбъёмМяДругие  FROM Данные_8ГЛР  WHERE(((Данные_8ГЛР.КодЛесничества) = '" + safeLesn + "') And ((Данные_8ГЛР.КодСубъектаРФ) = '" + safeSub + "')) )  AS Данные_8ГЛР_1 ON Сп_РасчётнаяЛесосека_8.КодВидаРубок = Данные_8ГЛР_1.КодВидаРубок) ON Сп_КатегорииЛесов.КодКЛ = Сп_РасчётнаяЛесосека_8.КодКЛ  ORDER BY Сп_КатегорииЛесов.КодСортировки, Сп_РасчётнаяЛесосека_8.КодВидаРубок;";
					// Uses the same start cell 23,3 and is followed by the same 20×30 blanking
					// pass.
					L_program.CFRXLOut(RuntimeHelpers.GetObjectValue(mdlПараметры.myWS), cmdText, 23, 3);
					row = 23;
					do
					{
						int col = 3;
						do
						{
							object[] cellArgs = new object[]
							{
								row,
								col
							};
							bool[] cellCopyBack = new bool[]
							{
								true,
								true
							};
							object cell = NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", cellArgs, null, null, cellCopyBack);
							if (cellCopyBack[0])
							{
								row = (int)Conversions.ChangeType(RuntimeHelpers.GetObjectValue(cellArgs[0]), typeof(int));
							}
							if (cellCopyBack[1])
							{
								col = (int)Conversions.ChangeType(RuntimeHelpers.GetObjectValue(cellArgs[1]), typeof(int));
							}
							if (Operators.ConditionalCompareObjectEqual(NewLateBinding.LateGet(cell, null, "value", new object[0], null, null, null), 0, false))
							{
								cellArgs = new object[]
								{
									row,
									col
								};
								cellCopyBack = new bool[]
								{
									true,
									true
								};
								cell = NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", cellArgs, null, null, cellCopyBack);
								if (cellCopyBack[0])
								{
									row = (int)Conversions.ChangeType(RuntimeHelpers.GetObjectValue(cellArgs[0]), typeof(int));
								}
								if (cellCopyBack[1])
								{
									col = (int)Conversions.ChangeType(RuntimeHelpers.GetObjectValue(cellArgs[1]), typeof(int));
								}
								NewLateBinding.LateSetComplex(cell, null, "value", new object[]
								{
									""
								}, null, null, false, true);
							}
							col++;
						}
						while (col <= 32);
						row++;
					}
					while (row <= 42);
					// Uses the same four numbers as in the multi-report path.
					L_program.Кресты(RuntimeHelpers.GetObjectValue(mdlПараметры.myWS), 33, 37, 3, 17);
					string dateFolder = Conversions.ToString(DateAndTime.Year(DateAndTime.Now)) + "_" + Conversions.ToString(DateAndTime.Month(DateAndTime.Now)) + "_" + Conversions.ToString(DateAndTime.Day(DateAndTime.Now));
					// The path is built as in the multi-report path, from the looked-up forestry
					// name. No length check is made before saving here.
					object reportPath = Operators.ConcatenateObject(Operators.ConcatenateObject(Operators.ConcatenateObject(Operators.ConcatenateObject(Directory.GetCurrentDirectory() + "\\Выходные_документы\\" + dateFolder + "\\" + "ФГИС_08_ГЛР_", L_program.Кавычки(forestryName)), "_"), My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text), ".xlsx");
					// An existing file at this path is deleted before SaveAs.
					if (Operators.CompareString(FileSystem.Dir(Conversions.ToString(reportPath), FileAttribute.Normal), "", false) != 0)
					{
						FileSystem.Kill(Conversions.ToString(reportPath));
					}
					object[] saveArgs = new object[]
					{
						reportPath
					};
					bool[] saveCopyBack = new bool[]
					{
						true
					};
					NewLateBinding.LateCall(mdlПараметры.myWB, null, "SaveAs", saveArgs, new string[]
					{
						"Filename"
					}, null, saveCopyBack, true);
					if (saveCopyBack[0])
					{
						reportPath = RuntimeHelpers.GetObjectValue(saveArgs[0]);
					}
					// Close is called with no argument here, while the multi-report path passes
					// false.
					NewLateBinding.LateCall(mdlПараметры.myWB, null, "close", new object[0], null, null, null, true);
					mdlПараметры.myWS = null;
					mdlПараметры.myWB = null;
					My.MyProject.Forms.L_Выполнение_ПБ.Close();
				}
				// Excel is quit and its reference dropped before KillEXCEL_V(true) is called. The
				// connection is closed last, on the success path only.
				NewLateBinding.LateCall(excelApp, null, "quit", new object[0], null, null, null, true);
				excelApp = null;
				L_program.KillEXCEL_V(true);
				conn.Close();
			}
			catch (Exception ex)
			{
				// SetProjectError and ClearProjectError keep the VB Err object in step with the
				// caught exception.
				ProjectData.SetProjectError(ex);
				// On any error the connection is closed, the message is shown, the progress form
				// is closed, the workbook globals are cleared and Excel processes are ended.
				conn.Close();
				Interaction.MsgBox(ex.Message);
				My.MyProject.Forms.L_Выполнение_ПБ.Close();
				mdlПараметры.myWS = null;
				mdlПараметры.myWB = null;
				L_program.KillEXCEL_V(true);
				ProjectData.ClearProjectError();
			}
		}
	}
}
