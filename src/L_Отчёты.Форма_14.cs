/*
 * Builds Excel reports of form 14-ГЛР from an OleDb database by filling a template workbook
 * through late-bound COM calls. The caller passes a region code and either one district code or
 * "*" for every district of that region. For each district a fresh copy of the template is opened,
 * its header cells are written, sheet "14-ГЛР" is filled from Данные_14ГЛР and sheet "14-ГЛР.
 * Часть 2" from Данные_14ГЛР_Плюс, and the workbook is saved under a dated output folder. The open
 * workbook and sheet are shared through mdlПараметры.myWB and mdlПараметры.myWS, and the outer
 * district reader through L_program.rdr, while L_program.CFRXLOut and L_program.Сетка receive the
 * sheet and query. Excel is quit and L_program.KillEXCEL_V is called at the end, or from the catch
 * block on any error.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace _0_ГЛР_DORRERA_24
{
	[StandardModule]
	internal static partial class L_Отчёты
	{
		/// <summary>
		/// Takes mySub as a region code and myLesn as a district code or "*", and writes one .xlsx
		/// file per district. It reports problems through message boxes rather than by throwing,
		/// except when the connection fails to open.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		public static void L_Форма_14_ФГИС_лесн(string mySub, string myLesn)
		{
			// The connection is opened before the try block, so a failure in Open reaches the
			// caller instead of the catch below.
			OleDbConnection conn = new OleDbConnection();
			conn.ConnectionString = string.Format(mdlПараметры.strConnBD, mdlПараметры.strBD);
			conn.Open();
			try
			{
				string strSQL = "";
				string myNameSubRF = "";
				string myNameLesn = "";
				string myPath;
				int КолЛесничеств = 0;
				int count = 0;
				OleDbCommand cmd = new OleDbCommand();
				OleDbDataReader reader;
				// The template path, and later the output path, are built from the current working
				// directory, so the report depends on the directory the process runs in.
				string myPathToShablon = Directory.GetCurrentDirectory() + "\\Шаблоны\\" + "14-ГЛР_шаблон.xlsx";
				// FileSystem.Dir returns an empty string when nothing matches, which is how a
				// missing template is detected. The connection is closed by hand because there is
				// no finally block.
				if (Operators.CompareString(FileSystem.Dir(myPathToShablon, FileAttribute.Normal), "", false) == 0)
				{
					Interaction.MsgBox("В текущей директории не найден файл шаблона " + "14-ГЛР_шаблон.xlsx", MsgBoxStyle.OkOnly, null);
					conn.Close();
					return;
				}
				L_program.L_СозданиеПапки();
				// Both checks are evaluated, because | does not short-circuit. An empty region or
				// district stops the report before Excel is started.
				if (Operators.CompareString(mySub, "", false) == 0 | Operators.CompareString(myLesn, "", false) == 0)
				{
					Interaction.MsgBox("Не указан субъект или лесничество для формирования отчёта!!!", MsgBoxStyle.OkOnly, null);
					conn.Close();
					return;
				}
				// Quotes are doubled because both codes are concatenated into SQL string literals
				// below; in the "*" branch the literal "*" itself is never placed in a query.
				mySub = mySub.Replace("'", "''");
				myLesn = myLesn.Replace("'", "''");
				// Parts are not zero-padded, so month 3 and day 7 come out as "3" and "7", giving
				// a folder name such as "<year>_3_7".
				string myDate = Conversions.ToString(DateAndTime.Year(DateAndTime.Now)) + "_" + Conversions.ToString(DateAndTime.Month(DateAndTime.Now)) + "_" + Conversions.ToString(DateAndTime.Day(DateAndTime.Now));
				// A single Excel instance is created here and reused for every workbook. All
				// member names are resolved at run time, so a misspelled name fails only when that
				// line executes.
				object ExcelApp = RuntimeHelpers.GetObjectValue(Interaction.CreateObject("Excel.Application", ""));
				strSQL = "SELECT Словарь_СубъектовРФ.НаименованиеСубъектаРФ FROM Словарь_СубъектовРФ  WHERE ((Словарь_СубъектовРФ.КодСубъектаРФ)='" + mySub + "');";
				cmd = new OleDbCommand(strSQL, conn);
				L_program.rdr = cmd.ExecuteReader();
				// Only the first matching region name is kept; if none matches, myNameSubRF stays
				// empty and the header cell at row 12 is written blank.
				while (L_program.rdr.Read())
				{
					myNameSubRF = Conversions.ToString(L_program.rdr[0]);
					break;
				}
				L_program.rdr.Close();
				// "*" selects the loop over every district of the region. Any other value is
				// treated as one district code.
				if (Operators.CompareString(myLesn, "*", false) == 0)
				{
					// The progress form is shown only in this branch, but it is closed in both
					// branches and in the catch block.
					My.MyProject.Forms.L_Выполнение_ПБ.Show();
					// UNION removes duplicate codes, so each district with rows in either table is
					// visited once. A district with data only in Данные_14ГЛР_Плюс still gets a
					// workbook with an empty first sheet.
					strSQL = "SELECT distinct Данные_14ГЛР.КодЛесничества FROM Данные_14ГЛР WHERE (((Данные_14ГЛР.КодСубъектаРФ)='" + mySub + "'))union SELECT distinct Данные_14ГЛР_Плюс.КодЛесничества FROM Данные_14ГЛР_Плюс WHERE (((Данные_14ГЛР_Плюс.КодСубъектаРФ)='" + mySub + "'));";
					cmd = new OleDbCommand(strSQL, conn);
					L_program.rdr = cmd.ExecuteReader();
					while (L_program.rdr.Read())
					{
						// The template is reopened for every district so each output starts from
						// unfilled sheets. It is closed without saving at the end of the
						// iteration.
						mdlПараметры.myWB = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(NewLateBinding.LateGet(ExcelApp, null, "Workbooks", new object[0], null, null, null), null, "Open", new object[]
						{
							myPathToShablon
						}, new string[]
						{
							"filename"
						}, null, null));
						// Counts rows of the join with the district dictionary. The count is only
						// used as a flag: zero means the first sheet gets headers but no data
						// rows.
						strSQL = string.Concat(new object[]
						{
							"SELECT DISTINCT Словарь_Лесничеств.НаименованиеЛесничества  FROM Данные_14ГЛР INNER JOIN Словарь_Лесничеств ON (Данные_14ГЛР.КодЛесничества = Словарь_Лесничеств.КодЛесничества) AND (Данные_14ГЛР.КодСубъектаРФ = Словарь_Лесничеств.КодСубъектаРФ)  WHERE (((Данные_14ГЛР.КодЛесничества)='",
							L_program.rdr[0],
							"') AND ((Данные_14ГЛР.КодСубъектаРФ)='",
							mySub,
							"'));"
						});
						cmd = new OleDbCommand(strSQL, conn);
						reader = cmd.ExecuteReader();
						КолЛесничеств = 0;
						while (reader.Read())
						{
							КолЛесничеств++;
						}
						reader.Close();
						strSQL = string.Concat(new object[]
						{
							"SELECT Словарь_Лесничеств.НаименованиеЛесничества  FROM Словарь_Лесничеств   WHERE (((Словарь_Лесничеств.КодЛесничества)='",
							L_program.rdr[0],
							"') AND ((Словарь_Лесничеств.КодСубъектаРФ)='",
							mySub,
							"'));"
						});
						cmd = new OleDbCommand(strSQL, conn);
						reader = cmd.ExecuteReader();
						// The last row wins if the dictionary has several names for the same code;
						// with none, myNameLesn is empty rather than the previous district's name.
						myNameLesn = "";
						while (reader.Read())
						{
							myNameLesn = Conversions.ToString(reader[0]);
						}
						reader.Close();
						// ActiveWorkbook is the copy of the template opened at the top of this
						// iteration.
						mdlПараметры.myWS = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(NewLateBinding.LateGet(ExcelApp, null, "ActiveWorkbook", new object[0], null, null, null), null, "Sheets", new object[]
						{
							"14-ГЛР"
						}, null, null, null));
						Interaction.CallByName(mdlПараметры.myWS, "select", CallType.Method, new object[0]);
						// Header cells are filled even when the district has no data. Row 12,
						// column 3 gets the region name, row 15 gets the district name and row 10
						// gets the period chosen in the main form.
						Interaction.CallByName(Interaction.CallByName(mdlПараметры.myWS, "cells", CallType.Get, new object[]
						{
							12,
							3
						}), "value", CallType.Set, new object[]
						{
							myNameSubRF
						});
						Interaction.CallByName(Interaction.CallByName(mdlПараметры.myWS, "cells", CallType.Get, new object[]
						{
							15,
							3
						}), "value", CallType.Set, new object[]
						{
							myNameLesn
						});
						Interaction.CallByName(Interaction.CallByName(mdlПараметры.myWS, "cells", CallType.Get, new object[]
						{
							10,
							3
						}), "value", CallType.Set, new object[]
						{
							My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text
						});
						if (КолЛесничеств != 0)
						{
							// The same formatted query is run twice: first here, only to count
							// rows for the grid, and then passed to CFRXLOut with output starting
							// at row 21, column 1.
							strSQL = "SELECT Сп_ОбъектЛС_14.Наименование, Данные_14ГЛР.НаименованиеУчЛесничества, Данные_14ГЛР.Урочище, Данные_14ГЛР.Квартал, Данные_14ГЛР.Выделы, Данные_14ГЛР.Площадь  FROM Сп_ОбъектЛС_14 INNER JOIN Данные_14ГЛР ON Сп_ОбъектЛС_14.КодОбъектаЛС = Данные_14ГЛР.КодОбъектаЛС  WHERE(((Данные_14ГЛР.КодСубъектаРФ) = '{0}') And ((Данные_14ГЛР.КодЛесничества) = '{1}'))  ORDER BY Сп_ОбъектЛС_14.КодСорт, Данные_14ГЛР.НаименованиеУчЛесничества, Данные_14ГЛР.Урочище, Данные_14ГЛР.Квартал;";
							// L_program.rdr[0] is read while the outer reader is still positioned
							// on the current district, so the outer loop must not advance between
							// these calls.
							cmd = new OleDbCommand(string.Format(strSQL, mySub, L_program.rdr[0]), conn);
							reader = cmd.ExecuteReader();
							count = 0;
							while (reader.Read())
							{
								count++;
							}
							reader.Close();
							L_program.CFRXLOut(mdlПараметры.myWS, string.Format(strSQL, mySub, L_program.rdr[0]), 21, 1);
							Interaction.CallByName(Interaction.CallByName(mdlПараметры.myWS, "cells", CallType.Get, new object[]
							{
								8,
								1
							}), "select", CallType.Method, new object[0]);
							// Grid spans rows 21 to 21 + count - 1 across six columns; for example
							// 4 records give rows 21 to 24, columns 1 to 6.
							L_program.Сетка(mdlПараметры.myWS, 21, 1, 21 + count - 1, 6);
						}
						// Clearing myWS drops the reference to the first sheet before the second
						// sheet is fetched into the same global.
						mdlПараметры.myWS = null;
						strSQL = string.Concat(new object[]
						{
							"SELECT DISTINCT Словарь_Лесничеств.НаименованиеЛесничества  FROM Данные_14ГЛР_Плюс INNER JOIN Словарь_Лесничеств ON (Данные_14ГЛР_Плюс.КодЛесничества = Словарь_Лесничеств.КодЛесничества) AND (Данные_14ГЛР_Плюс.КодСубъектаРФ = Словарь_Лесничеств.КодСубъектаРФ)  WHERE (((Данные_14ГЛР_Плюс.КодЛесничества)='",
							L_program.rdr[0],
							"') AND ((Данные_14ГЛР_Плюс.КодСубъектаРФ)='",
							mySub,
							"'));"
						});
						cmd = new OleDbCommand(strSQL, conn);
						reader = cmd.ExecuteReader();
						// КолЛесничеств is reset here because it still holds the count from the
						// first sheet's check; myNameLesn is overwritten with the district name
						// again, so the file name uses the last name read.
						КолЛесничеств = 0;
						while (reader.Read())
						{
							КолЛесничеств++;
							myNameLesn = Conversions.ToString(reader[0]);
						}
						reader.Close();
						mdlПараметры.myWS = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(NewLateBinding.LateGet(ExcelApp, null, "ActiveWorkbook", new object[0], null, null, null), null, "Sheets", new object[]
						{
							"14-ГЛР. Часть 2"
						}, null, null, null));
						Interaction.CallByName(mdlПараметры.myWS, "select", CallType.Method, new object[0]);
						// With no rows in Данные_14ГЛР_Плюс, the second sheet keeps its template
						// content and no rows are inserted.
						if (КолЛесничеств != 0)
						{
							// The two IIf columns turn nonzero flags into 'да' and zero into
							// 'нет', giving eight columns in all. There is no ORDER BY, so row
							// order is whatever the database returns.
							strSQL = "SELECT Данные_14ГЛР_Плюс.НаименованиеУчЛесничества, Данные_14ГЛР_Плюс.Урочище, Данные_14ГЛР_Плюс.Квартал, Данные_14ГЛР_Плюс.Выделы, Сп_Порода.Наименование, IIf([Аттестация]<>0,'да','нет') AS В1, IIf([Семеношение]<>0,'да','нет') AS В2, Данные_14ГЛР_Плюс.Количество FROM Сп_Порода INNER JOIN Данные_14ГЛР_Плюс ON Сп_Порода.КодПороды = Данные_14ГЛР_Плюс.КодПороды  WHERE (((Данные_14ГЛР_Плюс.КодСубъектаРФ)='{0}') AND ((Данные_14ГЛР_Плюс.КодЛесничества)='{1}'));";
							cmd = new OleDbCommand(string.Format(strSQL, mySub, L_program.rdr[0]), conn);
							reader = cmd.ExecuteReader();
							count = 0;
							while (reader.Read())
							{
								count++;
							}
							reader.Close();
							// Rows are inserted only when more than one record exists; a single
							// record fits the template row, and with zero records this branch is
							// not reached because КолЛесничеств was zero.
							if (count > 1)
							{
								for (int i = 0; i <= count - 2; i++)
								{
									// Each insert at row 6 pushes the template's data row down;
									// Insert runs count - 1 times, so with the template row there
									// are count rows for the records. CopyOrigin 1 copies
									// formatting from the row below.
									NewLateBinding.LateCall(Interaction.CallByName(Interaction.CallByName(mdlПараметры.myWS, "cells", CallType.Get, new object[]
									{
										6,
										1
									}), "EntireRow", CallType.Get, new object[0]), null, "Insert", new object[]
									{
										1
									}, new string[]
									{
										"CopyOrigin"
									}, null, null, true);
								}
							}
							L_program.CFRXLOut(mdlПараметры.myWS, string.Format(strSQL, mySub, L_program.rdr[0]), 6, 1);
							Interaction.CallByName(Interaction.CallByName(mdlПараметры.myWS, "cells", CallType.Get, new object[]
							{
								8,
								1
							}), "select", CallType.Method, new object[0]);
							// Grid spans rows 6 to 6 + count - 1 across eight columns, matching the
							// eight selected fields; 3 records give rows 6 to 8.
							L_program.Сетка(mdlПараметры.myWS, 6, 1, 6 + count - 1, 8);
						}
						mdlПараметры.myWS = null;
						// The first sheet is selected before saving so the saved file opens on it.
						Interaction.CallByName(Interaction.CallByName(mdlПараметры.myWB, "sheets", CallType.Get, new object[]
						{
							1
						}), "select", CallType.Method, new object[0]);
						// The file name is ФГИС_14_ГЛР_, the district name passed through
						// L_program.Кавычки, an underscore, the period text and .xlsx. The name
						// comes from the Данные_14ГЛР_Плюс join if that returned rows, otherwise
						// from the dictionary lookup.
						myPath = string.Concat(new object[]
						{
							Directory.GetCurrentDirectory() + "\\Выходные_документы\\" + myDate + "\\ФГИС_14_ГЛР_",
							L_program.Кавычки(myNameLesn),
							"_",
							My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text,
							".xlsx"
						});
						// When the path exceeds 255 characters, only a message is shown. The
						// workbook is still closed unsaved and the loop moves on to the next
						// district.
						if (Strings.Len(myPath) > 255)
						{
							Interaction.MsgBox("Очень длинный путь установки программы!!! Отчёт не может быть сохранён!!!", MsgBoxStyle.OkOnly, null);
						}
						else
						{
							// An existing report with the same name is deleted first, so SaveAs
							// writes to a path where no file exists.
							if (Operators.CompareString(FileSystem.Dir(myPath, FileAttribute.Normal), "", false) != 0)
							{
								FileSystem.Kill(myPath);
							}
							NewLateBinding.LateCall(mdlПараметры.myWB, null, "SaveAs", new object[]
							{
								myPath
							}, new string[]
							{
								"Filename"
							}, null, null, true);
						}
						// Closing with false discards changes. A successful SaveAs has already
						// written the file, so nothing saved is lost.
						Interaction.CallByName(mdlПараметры.myWB, "close", CallType.Method, new object[]
						{
							false
						});
						mdlПараметры.myWB = null;
					}
					// The outer reader is closed only after every district has been processed.
					L_program.rdr.Close();
					My.MyProject.Forms.L_Выполнение_ПБ.Close();
				}
				else
				{
					// The single-district branch repeats the loop body, using myLesn wherever the
					// loop uses L_program.rdr[0]. It does not show the progress form.
					mdlПараметры.myWB = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(NewLateBinding.LateGet(ExcelApp, null, "Workbooks", new object[0], null, null, null), null, "Open", new object[]
					{
						myPathToShablon
					}, new string[]
					{
						"filename"
					}, null, null));
					strSQL = "SELECT DISTINCT Словарь_Лесничеств.НаименованиеЛесничества  FROM Данные_14ГЛР INNER JOIN Словарь_Лесничеств ON (Данные_14ГЛР.КодЛесничества = Словарь_Лесничеств.КодЛесничества) AND (Данные_14ГЛР.КодСубъектаРФ = Словарь_Лесничеств.КодСубъектаРФ)  WHERE (((Данные_14ГЛР.КодЛесничества)='" + myLesn + "') AND ((Данные_14ГЛР.КодСубъектаРФ)='" + mySub + "'));";
					cmd = new OleDbCommand(strSQL, conn);
					reader = cmd.ExecuteReader();
					КолЛесничеств = 0;
					while (reader.Read())
					{
						КолЛесничеств++;
					}
					reader.Close();
					mdlПараметры.myWS = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(NewLateBinding.LateGet(ExcelApp, null, "ActiveWorkbook", new object[0], null, null, null), null, "Sheets", new object[]
					{
						"14-ГЛР"
					}, null, null, null));
					Interaction.CallByName(mdlПараметры.myWS, "select", CallType.Method, new object[0]);
					strSQL = "SELECT Словарь_Лесничеств.НаименованиеЛесничества  FROM Словарь_Лесничеств   WHERE (((Словарь_Лесничеств.КодЛесничества)='" + myLesn + "') AND ((Словарь_Лесничеств.КодСубъектаРФ)='" + mySub + "'));";
					cmd = new OleDbCommand(strSQL, conn);
					reader = cmd.ExecuteReader();
					// myNameLesn is still empty from its declaration here, so a code missing from
					// the dictionary leaves the header cell blank.
					while (reader.Read())
					{
						myNameLesn = Conversions.ToString(reader[0]);
					}
					reader.Close();
					Interaction.CallByName(Interaction.CallByName(mdlПараметры.myWS, "cells", CallType.Get, new object[]
					{
						12,
						3
					}), "value", CallType.Set, new object[]
					{
						myNameSubRF
					});
					Interaction.CallByName(Interaction.CallByName(mdlПараметры.myWS, "cells", CallType.Get, new object[]
					{
						15,
						3
					}), "value", CallType.Set, new object[]
					{
						myNameLesn
					});
					Interaction.CallByName(Interaction.CallByName(mdlПараметры.myWS, "cells", CallType.Get, new object[]
					{
						10,
						3
					}), "value", CallType.Set, new object[]
					{
						My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text
					});
					if (КолЛесничеств != 0)
					{
						strSQL = "SELECT Сп_ОбъектЛС_14.Наименование, Данные_14ГЛР.НаименованиеУчЛесничества, Данные_14ГЛР.Урочище, Данные_14ГЛР.Квартал, Данные_14ГЛР.Выделы, Данные_14ГЛР.Площадь  FROM Сп_ОбъектЛС_14 INNER JOIN Данные_14ГЛР ON Сп_ОбъектЛС_14.КодОбъектаЛС = Данные_14ГЛР.КодОбъектаЛС  WHERE(((Данные_14ГЛР.КодСубъектаРФ) = '{0}') And ((Данные_14ГЛР.КодЛесничества) = '{1}'))  ORDER BY Сп_ОбъектЛС_14.КодСорт, Данные_14ГЛР.НаименованиеУчЛесничества, Данные_14ГЛР.Урочище, Данные_14ГЛР.Квартал;";
						cmd = new OleDbCommand(string.Format(strSQL, mySub, myLesn), conn);
						reader = cmd.ExecuteReader();
						count = 0;
						while (reader.Read())
						{
							count++;
						}
						reader.Close();
						L_program.CFRXLOut(mdlПараметры.myWS, string.Format(strSQL, mySub, myLesn), 21, 1);
						Interaction.CallByName(Interaction.CallByName(mdlПараметры.myWS, "cells", CallType.Get, new object[]
						{
							8,
							1
						}), "select", CallType.Method, new object[0]);
						L_program.Сетка(mdlПараметры.myWS, 21, 1, 21 + count - 1, 6);
					}
					mdlПараметры.myWS = null;
					strSQL = "SELECT DISTINCT Словарь_Лесничеств.НаименованиеЛесничества  FROM Данные_14ГЛР_Плюс INNER JOIN Словарь_Лесничеств ON (Данные_14ГЛР_Плюс.КодЛесничества = Словарь_Лесничеств.КодЛесничества) AND (Данные_14ГЛР_Плюс.КодСубъектаРФ = Словарь_Лесничеств.КодСубъектаРФ)  WHERE (((Данные_14ГЛР_Плюс.КодЛесничества)='" + myLesn + "') AND ((Данные_14ГЛР_Плюс.КодСубъектаРФ)='" + mySub + "'));";
					cmd = new OleDbCommand(strSQL, conn);
					reader = cmd.ExecuteReader();
					КолЛесничеств = 0;
					while (reader.Read())
					{
						КолЛесничеств++;
						myNameLesn = Conversions.ToString(reader[0]);
					}
					reader.Close();
					mdlПараметры.myWS = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(NewLateBinding.LateGet(ExcelApp, null, "ActiveWorkbook", new object[0], null, null, null), null, "Sheets", new object[]
					{
						"14-ГЛР. Часть 2"
					}, null, null, null));
					Interaction.CallByName(mdlПараметры.myWS, "select", CallType.Method, new object[0]);
					if (КолЛесничеств != 0)
					{
						strSQL = "SELECT Данные_14ГЛР_Плюс.НаименованиеУчЛесничества, Данные_14ГЛР_Плюс.Урочище, Данные_14ГЛР_Плюс.Квартал, Данные_14ГЛР_Плюс.Выделы, Сп_Порода.Наименование, IIf([Аттестация]<>0,'да','нет') AS В1, IIf([Семеношение]<>0,'да','нет') AS В2, Данные_14ГЛР_Плюс.Количество FROM Сп_Порода INNER JOIN Данные_14ГЛР_Плюс ON Сп_Порода.КодПороды = Данные_14ГЛР_Плюс.КодПороды  WHERE (((Данные_14ГЛР_Плюс.КодСубъектаРФ)='{0}') AND ((Данные_14ГЛР_Плюс.КодЛесничества)='{1}'));";
						cmd = new OleDbCommand(string.Format(strSQL, mySub, myLesn), conn);
						reader = cmd.ExecuteReader();
						count = 0;
						while (reader.Read())
						{
							count++;
						}
						reader.Close();
						if (count > 1)
						{
							for (int j = 0; j <= count - 2; j++)
							{
								NewLateBinding.LateCall(Interaction.CallByName(Interaction.CallByName(mdlПараметры.myWS, "cells", CallType.Get, new object[]
								{
									6,
									1
								}), "EntireRow", CallType.Get, new object[0]), null, "Insert", new object[]
								{
									1
								}, new string[]
								{
									"CopyOrigin"
								}, null, null, true);
							}
						}
						// Unlike the loop, the grid is drawn here before cell 8,1 is selected.
						// With one record the grid covers row 6 only.
						L_program.CFRXLOut(mdlПараметры.myWS, string.Format(strSQL, mySub, myLesn), 6, 1);
						L_program.Сетка(mdlПараметры.myWS, 6, 1, 6 + count - 1, 8);
						Interaction.CallByName(Interaction.CallByName(mdlПараметры.myWS, "cells", CallType.Get, new object[]
						{
							8,
							1
						}), "select", CallType.Method, new object[0]);
					}
					mdlПараметры.myWS = null;
					Interaction.CallByName(Interaction.CallByName(mdlПараметры.myWB, "sheets", CallType.Get, new object[]
					{
						1
					}), "select", CallType.Method, new object[0]);
					myPath = string.Concat(new object[]
					{
						Directory.GetCurrentDirectory() + "\\Выходные_документы\\" + myDate + "\\ФГИС_14_ГЛР_",
						L_program.Кавычки(myNameLesn),
						"_",
						My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text,
						".xlsx"
					});
					if (Strings.Len(myPath) > 255)
					{
						Interaction.MsgBox("Очень длинный путь установки программы!!! Отчёт не может быть сохранён!!!", MsgBoxStyle.OkOnly, null);
					}
					else
					{
						if (Operators.CompareString(FileSystem.Dir(myPath, FileAttribute.Normal), "", false) != 0)
						{
							FileSystem.Kill(myPath);
						}
						NewLateBinding.LateCall(mdlПараметры.myWB, null, "SaveAs", new object[]
						{
							myPath
						}, new string[]
						{
							"Filename"
						}, null, null, true);
					}
					Interaction.CallByName(mdlПараметры.myWB, "close", CallType.Method, new object[]
					{
						false
					});
					mdlПараметры.myWB = null;
					My.MyProject.Forms.L_Выполнение_ПБ.Close();
				}
				// Excel is quit and its reference dropped before KillEXCEL_V runs. This clean-up
				// happens only when no exception occurred; the catch block has its own.
				NewLateBinding.LateCall(ExcelApp, null, "quit", new object[0], null, null, null, true);
				ExcelApp = null;
				L_program.KillEXCEL_V(true);
				conn.Close();
			}
			catch (Exception ex)
			{
				// On any failure the connection is closed, the progress form hidden, the workbook
				// globals cleared and Excel killed; the workbook is not saved and the open reader is
				// left for the kill and close to release.
				ProjectData.SetProjectError(ex);
				// Closing the connection first means it is released even if a later clean-up call
				// throws.
				conn.Close();
				Interaction.MsgBox(ex.Message, MsgBoxStyle.OkOnly, null);
				My.MyProject.Forms.L_Выполнение_ПБ.Close();
				// The shared workbook and sheet globals are cleared so no later report finds
				// references to this Excel instance.
				mdlПараметры.myWS = null;
				mdlПараметры.myWB = null;
				L_program.KillEXCEL_V(true);
				ProjectData.ClearProjectError();
			}
		}
	}
}
