using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace _0_ГЛР_DORRERA_24
{
	[StandardModule]
	internal static class L_program
	{
		// Общий читатель БД процедур отчётов
		public static OleDbDataReader rdr;

		//*******************************************************************
		// Создание папки Выходные_документы\<год>_<месяц>_<день> для сохранения документов
		//*******************************************************************
		public static void L_СозданиеПапки()
		{
			Directory.CreateDirectory(Directory.GetCurrentDirectory() + "\\Выходные_документы\\" + Conversions.ToString(DateAndTime.Year(DateAndTime.Now)) + "_" + Conversions.ToString(DateAndTime.Month(DateAndTime.Now)) + "_" + Conversions.ToString(DateAndTime.Day(DateAndTime.Now)));
		}

		//*******************************************************************
		// Вывод результата запроса на лист: записи - вниз от строки row, поля записи - вправо
		// от столбца col, NULL - пустая ячейка. Соединение с БД своё, rdr не трогаем.
		//*******************************************************************
		public static void CFRXLOut(object ws, string strSQL, int row, int col)
		{
			OleDbConnection conn = new OleDbConnection();
			conn.ConnectionString = string.Format(mdlПараметры.strConnBD, mdlПараметры.strBD);
			conn.Open();
			OleDbDataReader reader = new OleDbCommand(strSQL, conn).ExecuteReader();
			while (reader.Read())
			{
				for (int i = 0; i < reader.FieldCount; i++)
				{
					NewLateBinding.LateSetComplex(NewLateBinding.LateGet(ws, null, "cells", new object[] { row, col + i }, null, null, null), null, "value", new object[] { reader[i] }, null, null, false, true);
				}
				row++;
			}
			reader.Close();
			conn.Close();
		}

		//*******************************************************************
		// Сетка: тонкие границы у каждой ячейки блока от (row1, col1) до (row2, col2)
		//*******************************************************************
		public static void Сетка(object ws, int row1, int col1, int row2, int col2)
		{
			object myRange = NewLateBinding.LateGet(ws, null, "Range", new object[]
			{
				NewLateBinding.LateGet(ws, null, "cells", new object[] { row1, col1 }, null, null, null),
				NewLateBinding.LateGet(ws, null, "cells", new object[] { row2, col2 }, null, null, null)
			}, null, null, null);
			// 1 - xlContinuous, сплошная тонкая линия
			NewLateBinding.LateSetComplex(NewLateBinding.LateGet(myRange, null, "Borders", new object[0], null, null, null), null, "LineStyle", new object[] { 1 }, null, null, false, true);
		}

		//*******************************************************************
		// Кресты: "X" в каждой ячейке строк row1..row2 и столбцов col1..col2
		//*******************************************************************
		public static void Кресты(object ws, int row1, int row2, int col1, int col2)
		{
			for (int i = row1; i <= row2; i++)
			{
				for (int j = col1; j <= col2; j++)
				{
					NewLateBinding.LateSetComplex(NewLateBinding.LateGet(ws, null, "cells", new object[] { i, j }, null, null, null), null, "value", new object[] { "X" }, null, null, false, true);
				}
			}
		}

		// Наименование без двойных кавычек: оно идёт в имя файла
		public static string Кавычки(string myName)
		{
			return myName.Replace("\"", "");
		}

		// Убийство всех процессов EXCEL, чтобы ни один не держал шаблоны и отчёты
		public static void KillEXCEL_V(bool myAll)
		{
			foreach (Process myProcess in Process.GetProcessesByName("EXCEL"))
			{
				myProcess.Kill();
			}
		}
	}
}
