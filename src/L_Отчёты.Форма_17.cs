/*
 * Builds "17-ГЛР" Excel reports from an Access database by filling a template workbook through
 * late-bound Excel automation. The caller passes a subject code and a forestry code; "*" as the
 * forestry code produces one workbook for each forestry that has data rows for the subject, and
 * any other code produces a single workbook. For each workbook the code opens the template and
 * writes the subject name, forestry name and reporting period (read from the main form's combo
 * box) into header cells. It then hands an aggregate query to L_program.CFRXLOut to fill the block
 * starting at row 19, column 2, blanks zero cells, and saves a copy into a date-named output
 * folder. The open workbook and sheet live in the shared fields mdlПараметры.myWB and myWS, and
 * query results pass through the shared reader L_program.rdr, so each reader is closed before the
 * next query reuses that field.
 */
using Microsoft.VisualBasic;
using System;
using System.IO;
using System.Data.OleDb;
using Microsoft.VisualBasic.CompilerServices;
using System.Runtime.CompilerServices;

namespace _0_ГЛР_DORRERA_24
{
    internal static partial class L_Отчёты
    {
        //*******************************************************************
        // Процедура формирования отчета ФГИС_17_ГЛР
        //*******************************************************************
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void L_Форма_17_ФГИС_лесн(string mySub, string myLesn)
        {
            // strSQL is reused for every query below, and myShablon names the template file looked
            // up in the "Шаблоны" subfolder of the current directory.
            string strSQL = "", myNameSubRF = "", myNameLesn = "", myShablon = "17-ГЛР_шаблон.xlsx", myDate, myPath;
            // Row counter for the blanking loops; its initial value is never read because each
            // loop resets it to 19 first.
            short j = 1;
            string myPathToShablon;
            // Column counter for the blanking loops, walked from 2 to 8 inside each row.
            short k;

            // Объявляем переменные для EXCEL
            object ExcelApp;
            // Объявляем переменные для БД ACCESS
            var conn = new OleDbConnection();
            // This command object is replaced by a new OleDbCommand before every query, so each
            // query carries only its own parameters.
            OleDbCommand cmd = new OleDbCommand();

            // Подключаемся к БД
            conn.ConnectionString = string.Format(mdlПараметры.strConnBD, mdlПараметры.strBD);
            // The connection is opened before the try block, so a failure here is not caught by
            // the handler below and propagates to the caller.
            conn.Open();

            // Everything from here on runs under one handler: any exception shows its message,
            // closes the progress form, clears the shared workbook and sheet references and calls
            // KillEXCEL_V.
            try
            {

                // Проверка наличия файла
                myPathToShablon = Directory.GetCurrentDirectory() + @"\Шаблоны\" + myShablon;
                // FileSystem.Dir returns an empty string when no normal file matches the path,
                // which is how a missing template is detected.
                if (FileSystem.Dir(myPathToShablon, FileAttribute.Normal) == "")
                {
                    Interaction.MsgBox("В текущей директории не найден файл шаблона " + myShablon, MsgBoxStyle.OkOnly);
                    // Excel has not been started yet, so closing the connection is the only
                    // cleanup needed before returning.
                    conn.Close();
                    return;
                }

                // Проверяем наличие папки для сохранения документов
                L_program.L_СозданиеПапки();

                // Both arguments are checked after the template check, so a missing template is
                // reported first; past this point mySub and myLesn are non-empty, which the later
                // Replace calls on them depend on.
                if (string.IsNullOrEmpty(mySub) | string.IsNullOrEmpty(myLesn))
                {
                    Interaction.MsgBox("Не указан субъект или лесничество для формирования отчёта!!!", MsgBoxStyle.OkOnly);
                    conn.Close();
                    return;
                }

                // Запускаем EXCEL
                ExcelApp = RuntimeHelpers.GetObjectValue(Interaction.CreateObject("Excel.Application", ""));

                // В случае если лесничество *, то формируем отчёт по субъекту
                if (myLesn == "*")
                {

                    // Выбираем наименование субъекта
                    strSQL = "SELECT Словарь_СубъектовРФ.НаименованиеСубъектаРФ " +
                             "FROM Словарь_СубъектовРФ " +
                             "WHERE ((Словарь_СубъектовРФ.КодСубъектаРФ)=?);";

                    // Объект реализующий подключение к БД Oledb_Connection
                    cmd = new OleDbCommand(strSQL, conn);
                    // OleDb binds "?" placeholders by position, so the parameter name is ignored
                    // and only the order of AddWithValue calls matters.
                    cmd.Parameters.AddWithValue("@КодСубъектаРФ", mySub);
                    L_program.rdr = cmd.ExecuteReader();
                    // Only the first matching row is used; if the subject code has no dictionary
                    // entry the loop body never runs and myNameSubRF stays empty.
                    while (L_program.rdr.Read())
                    {
                        myNameSubRF = Conversions.ToString(L_program.rdr[0]);
                        break;
                    }
                    L_program.rdr.Close();

                    // Запускаем форму прогресс бара
                    My.MyProject.Forms.L_Выполнение_ПБ.Show();

                    // Выбираем все значимые лесничества
                    strSQL = "SELECT DISTINCT Данные_17ГЛР.КодЛесничества, Словарь_Лесничеств.НаименованиеЛесничества " +
                             " FROM Данные_17ГЛР INNER JOIN Словарь_Лесничеств ON (Данные_17ГЛР.КодЛесничества = " +
                             "                                                     Словарь_Лесничеств.КодЛесничества) AND" +
                             "                                                    (Данные_17ГЛР.КодСубъектаРФ = " +
                             "                                                     Словарь_Лесничеств.КодСубъектаРФ) " +
                             " WHERE (((Данные_17ГЛР.КодСубъектаРФ)=?));";

                    // Определяем количество необходимого прогресс бара по количеству лесничеств
                    int vCount = 0;

                    // Объект реализующий подключение к БД Oledb_Connection
                    cmd = new OleDbCommand(strSQL, conn);
                    cmd.Parameters.AddWithValue("@КодСубъектаРФ", mySub);
                    L_program.rdr = cmd.ExecuteReader();
                    while (L_program.rdr.Read())
                        vCount += 1;
                    L_program.rdr.Close();

                    // Объект реализующий подключение к БД Oledb_Connection
                    cmd = new OleDbCommand(strSQL, conn);
                    // The forestry query is executed a second time because the forward-only reader
                    // from the counting pass has already been read to the end and closed.
                    cmd.Parameters.AddWithValue("@КодСубъектаРФ", mySub);
                    L_program.rdr = cmd.ExecuteReader();
                    // Each row holds a distinct forestry code (column 0) and its name (column 1)
                    // for the subject; the join matches on both forestry and subject codes, so
                    // only forestries listed under this subject appear.
                    while (L_program.rdr.Read())
                    {

                        // Производим открытие файла шаблона через EXCEL
                        mdlПараметры.myWB = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(NewLateBinding.LateGet(ExcelApp, null, "Workbooks", new object[] { }, null, null, null), null, "Open", new object[] { myPathToShablon }, new[] { "filename" }, null, null));
                        // ActiveWorkbook is the template just opened, so the sheet taken here is
                        // that copy's "17-ГЛР" sheet; the template must contain a sheet with
                        // exactly that name.
                        mdlПараметры.myWS = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(NewLateBinding.LateGet(ExcelApp, null, "ActiveWorkbook", new object[] { }, null, null, null), null, "Sheets", new object[] { "17-ГЛР" }, null, null, null));

                        // Селектим
                        NewLateBinding.LateCall(mdlПараметры.myWS, null, "select", new object[] { }, null, null, null, true);
                        // Each forestry gets a fresh copy of the template, so the header cells and
                        // the data block are rewritten for every row of the reader.
                        // Наименование субъекта РФ
                        NewLateBinding.LateSetComplex(NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[] { 11, 4 }, null, null, null), null, "value", new object[] { myNameSubRF }, null, null, false, true);
                        // Наименование лесничества
                        NewLateBinding.LateSetComplex(NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[] { 13, 4 }, null, null, null), null, "value", new object[] { L_program.rdr[1] }, null, null, false, true);
                        // Выводим отчетный период
                        NewLateBinding.LateSetComplex(NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[] { 8, 4 }, null, null, null), null, "value", new object[] { My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text }, null, null, false, true);

                        // Наименование текущего лесничества
                        myLesn = Conversions.ToString(L_program.rdr[0]);

                        // Заполняем блоки з/у под ФГИС 17-ГЛР шаблон
                        strSQL = "SELECT D17.LB1, D17.LB2, D17.LB3, D17.LB4, D17.ВЛВ, D17.ВЛОП, D17.АОП " +
                                 "FROM Сп_ТипДороги_17 LEFT JOIN (SELECT Sum(Данные_17ГЛР.[1ЛВ]) AS LB1, Sum(Данные_17ГЛР.[2ЛВ]) AS LB2, " +
                                 "Sum(Данные_17ГЛР.[3ЛВ]) AS LB3, Sum(Данные_17ГЛР.[4ЛВ]) AS LB4, Sum(Данные_17ГЛР.ВсегоЛВ) AS ВЛВ, " +
                                 "Sum(Данные_17ГЛР.[1ЛХ]) AS LX1, Sum(Данные_17ГЛР.[2ЛХ]) AS LX2, Sum(Данные_17ГЛР.ВсегоЛХ) AS ВЛХ, " +
                                 "Sum(Данные_17ГЛР.ВсегоОП) AS ВЛОП, Sum(Данные_17ГЛР.АрендаОП) AS АОП, Sum(Данные_17ГЛР.Всего) AS LBсего, " +
                                 "Данные_17ГЛР.КодТипаДороги FROM Данные_17ГЛР WHERE (((Данные_17ГЛР.КодСубъектаРФ) = '" + mySub.Replace("'", "''") + "')) GROUP BY Данные_17ГЛР.КодТипаДороги, Данные_17ГЛР.КодЛесничества " +
                                 "HAVING(((Данные_17ГЛР.КодЛесничества) = '" + myLesn.Replace("'", "''") + "'))) as D17 ON Сп_ТипДороги_17.КодТипаДороги = D17.КодТипаДороги " +
                                 "where ((Сп_ТипДороги_17.КодТипаДороги)<>'00') " +
                                 "ORDER BY Сп_ТипДороги_17.КодТипаДороги;";

                        // By this point myLesn has been overwritten with the current forestry code
                        // from column 0, so the aggregate query sums only this forestry's rows.
                        // The LEFT JOIN from the road-type list, excluding code '00' and ordered
                        // by code, gives one output row per road type even when the forestry has
                        // no data for it. Its seven selected columns match the span of columns 2
                        // through 8 that the blanking loop below walks. Single quotes in the codes
                        // are doubled before being placed inside the literals.
                        L_program.CFRXLOut(RuntimeHelpers.GetObjectValue(mdlПараметры.myWS), strSQL, 19, 2);
                        // Обнуляемся, если данных нет
                        j = 19;
                        // Walks rows 19 to 26 and, in each, columns 2 to 8 (8 × 7 = 56 cells),
                        // replacing every cell whose value compares equal to 0 with an empty
                        // string so zero totals print as blanks.
                        do
                        {
                            k = 2;
                            do
                            {
                                // The comparison is late-bound with binary text comparison (the
                                // false argument), since the cell value arrives as an object of
                                // unknown type.
                                if (Operators.ConditionalCompareObjectEqual(NewLateBinding.LateGet(NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[] { j, k }, null, null, null), null, "value", new object[] { }, null, null, null), 0, false))
                                {
                                    NewLateBinding.LateSetComplex(NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[] { j, k }, null, null, null), null, "value", new object[] { "" }, null, null, false, true);
                                }
                                // The checked cast cannot overflow here because k never goes past
                                // 9.
                                k = (short)checked(k + 1);
                            }
                            while (k <= 8);
                            j = (short)checked(j + 1);
                        }
                        while (j <= 26);

                        // Формируем строку с именем для папки и файла
                        myDate = Conversions.ToString(DateAndTime.Year(DateAndTime.Now)) + "_" + Conversions.ToString(DateAndTime.Month(DateAndTime.Now)) + "_" + Conversions.ToString(DateAndTime.Day(DateAndTime.Now));
                        // The path is current
                        // directory\Выходные_документы\<year>_<month>_<day>\ФГИС_17_ГЛР_<name>_<period>.xlsx.
                        // Month and day are not zero-padded, so month 3 and day 5 give "_3_5". The
                        // forestry name is cut to its first 30 characters before being passed
                        // through L_program.Кавычки; shorter names are kept whole.
                        myPath = Directory.GetCurrentDirectory() + @"\Выходные_документы\" + myDate +
                                 @"\ФГИС_17_ГЛР_" + L_program.Кавычки(Strings.Left(Conversions.ToString(L_program.rdr[1]), 30)) + "_" + My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text + ".xlsx";
                        // Проверка на длину пути
                        if (Strings.Len(myPath) > 255)
                        {
                            // When the full path exceeds 255 characters the workbook is not saved,
                            // but the loop still closes it and moves on to the next forestry.
                            Interaction.MsgBox("Очень длинный путь установки программы!!! Отчёт не может быть сохранён!!!", MsgBoxStyle.OkOnly);
                        }
                        else
                        {
                            // Удаляем файл если такой есть
                            if (FileSystem.Dir(myPath, FileAttribute.Normal) != "")
                                FileSystem.Kill(myPath);

                            // Производим сохранение файла под измененным именем
                            NewLateBinding.LateCall(mdlПараметры.myWB, null, "SaveAs", new object[] { myPath }, new[] { "Filename" }, null, new[] { true }, true);


                        }

                        // Закрываем созданный файл
                        NewLateBinding.LateCall(mdlПараметры.myWB, null, "close", new object[] { false }, null, null, null, true);
                        // Clearing the shared references means the next iteration always works on
                        // a freshly opened template.
                        mdlПараметры.myWS = null;
                        mdlПараметры.myWB = null;

                    }

                    // Закрываем форму прогресс бара
                    My.MyProject.Forms.L_Выполнение_ПБ.Close();

                }
                else
                {

                    // Производим открытие файла шаблона через EXCEL
                    mdlПараметры.myWB = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(NewLateBinding.LateGet(ExcelApp, null, "Workbooks", new object[] { }, null, null, null), null, "Open", new object[] { myPathToShablon }, new[] { "filename" }, null, null));
                    // As in the per-forestry branch, the sheet comes from the workbook that Open
                    // just made active.
                    mdlПараметры.myWS = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(NewLateBinding.LateGet(ExcelApp, null, "ActiveWorkbook", new object[] { }, null, null, null), null, "Sheets", new object[] { "17-ГЛР" }, null, null, null));
                    // Выбираем наименование субъекта и лесничества
                    strSQL = "SELECT Словарь_СубъектовРФ.НаименованиеСубъектаРФ, Словарь_Лесничеств.НаименованиеЛесничества " +
                             "FROM Словарь_СубъектовРФ INNER JOIN Словарь_Лесничеств ON Словарь_СубъектовРФ.КодСубъектаРФ = Словарь_Лесничеств.КодСубъектаРФ " +
                             "WHERE (((Словарь_СубъектовРФ.КодСубъектаРФ)=?) AND ((Словарь_Лесничеств.КодЛесничества)=?));";

                    // Объект реализующий подключение к БД Oledb_Connection
                    cmd = new OleDbCommand(strSQL, conn);
                    // The two values are added in the same order as the two "?" placeholders:
                    // subject code first, then forestry code.
                    cmd.Parameters.AddWithValue("@КодСубъектаРФ", mySub);
                    cmd.Parameters.AddWithValue("@КодЛесничества", myLesn);
                    L_program.rdr = cmd.ExecuteReader();
                    // Only the first row is read; if the subject/forestry pair is not in the
                    // dictionaries, both names stay empty and the header cells and file name are
                    // built from empty strings.
                    while (L_program.rdr.Read())
                    {
                        myNameSubRF = Conversions.ToString(L_program.rdr[0]);
                        myNameLesn = Conversions.ToString(L_program.rdr[1]);
                        break;
                    }

                    // Запускаем форму прогресс бара
                    My.MyProject.Forms.L_Выполнение_ПБ.Show();
                    // The reader is closed before the next query assigns a new reader to the
                    // shared field.
                    L_program.rdr.Close();

                    // Наименование субъекта РФ
                    NewLateBinding.LateSetComplex(NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[] { 11, 4 }, null, null, null), null, "value", new object[] { myNameSubRF }, null, null, false, true);
                    // Наименование лесничества
                    NewLateBinding.LateSetComplex(NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[] { 13, 4 }, null, null, null), null, "value", new object[] { myNameLesn }, null, null, false, true);
                    // Выводим отчетный период
                    NewLateBinding.LateSetComplex(NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[] { 8, 4 }, null, null, null), null, "value", new object[] { My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text }, null, null, false, true);

                    // The label shows the forestry being filled, with the name on its own line.
                    My.MyProject.Forms.L_Выполнение_ПБ.LabelFile.Text = "Заполняется отчёт по " + "\r\n" + myNameLesn;

                    // Число, месяц и год отчёта
                    strSQL = "SELECT ПериодОтчета.ДатаОтчета FROM ПериодОтчета;";
                    cmd = new OleDbCommand(strSQL, conn);
                    L_program.rdr = cmd.ExecuteReader();
                    L_program.rdr.Close();

                    // Селектим
                    mdlПараметры.myWS = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(NewLateBinding.LateGet(ExcelApp, null, "ActiveWorkbook", new object[] { }, null, null, null), null, "Sheets", new object[] { "17-ГЛР" }, null, null, null));
                    // The sheet reference is fetched again from the active workbook and selected
                    // before the data block is filled.
                    NewLateBinding.LateCall(mdlПараметры.myWS, null, "select", new object[] { }, null, null, null, true);

                    // Заполняем блоки з/у под ФГИС 17-ГЛР шаблон
                    strSQL = "SELECT D17.LB1, D17.LB2, D17.LB3, D17.LB4, D17.ВЛВ, D17.ВЛОП, D17.АОП " +
                             "FROM Сп_ТипДороги_17 LEFT JOIN (SELECT Sum(Данные_17ГЛР.[1ЛВ]) AS LB1, Sum(Данные_17ГЛР.[2ЛВ]) AS LB2, " +
                             "Sum(Данные_17ГЛР.[3ЛВ]) AS LB3, Sum(Данные_17ГЛР.[4ЛВ]) AS LB4, Sum(Данные_17ГЛР.ВсегоЛВ) AS ВЛВ, " +
                             "Sum(Данные_17ГЛР.[1ЛХ]) AS LX1, Sum(Данные_17ГЛР.[2ЛХ]) AS LX2, Sum(Данные_17ГЛР.ВсегоЛХ) AS ВЛХ, " +
                             "Sum(Данные_17ГЛР.ВсегоОП) AS ВЛОП, Sum(Данные_17ГЛР.АрендаОП) AS АОП, Sum(Данные_17ГЛР.Всего) AS LBсего, " +
                             "Данные_17ГЛР.КодТипаДороги FROM Данные_17ГЛР WHERE (((Данные_17ГЛР.КодСубъектаРФ) = '" + mySub.Replace("'", "''") + "')) GROUP BY Данные_17ГЛР.КодТипаДороги, Данные_17ГЛР.КодЛесничества " +
                             "HAVING(((Данные_17ГЛР.КодЛесничества) = '" + myLesn.Replace("'", "''") + "'))) as D17 ON Сп_ТипДороги_17.КодТипаДороги = D17.КодТипаДороги " +
                             "where ((Сп_ТипДороги_17.КодТипаДороги)<>'00') " +
                             "ORDER BY Сп_ТипДороги_17.КодТипаДороги;";

                    // myLesn still holds the caller's forestry code here, so this aggregate sums
                    // that forestry's rows for the subject, with one output row per road type
                    // other than '00'.
                    L_program.CFRXLOut(RuntimeHelpers.GetObjectValue(mdlПараметры.myWS), strSQL, 19, 2);
                    // Обнуляемся, если данных нет
                    j = 19;
                    // Same blanking pass as in the per-forestry branch: rows 19 to 26, columns 2
                    // to 8, with zero values replaced by empty strings.
                    do
                    {
                        k = 2;
                        do
                        {
                            if (Operators.ConditionalCompareObjectEqual(NewLateBinding.LateGet(NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[] { j, k }, null, null, null), null, "value", new object[] { }, null, null, null), 0, false))
                            {
                                NewLateBinding.LateSetComplex(NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[] { j, k }, null, null, null), null, "value", new object[] { "" }, null, null, false, true);
                            }
                            k = (short)checked(k + 1);
                        }
                        while (k <= 8);
                        j = (short)checked(j + 1);
                    }
                    while (j <= 26);

                    // Формируем строку с именем для папки и файла
                    myDate = Conversions.ToString(DateAndTime.Year(DateAndTime.Now)) + "_" + Conversions.ToString(DateAndTime.Month(DateAndTime.Now)) + "_" + Conversions.ToString(DateAndTime.Day(DateAndTime.Now));
                    // Same naming scheme as in the per-forestry branch, with the forestry name
                    // taken from the dictionary lookup instead of the reader. An existing file at
                    // this path is deleted before SaveAs writes the new one.
                    myPath = Directory.GetCurrentDirectory() + @"\Выходные_документы\" + myDate +
                             @"\ФГИС_17_ГЛР_" + L_program.Кавычки(Strings.Left(myNameLesn, 30)) + "_" + My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text + ".xlsx";

                    // Удаляем файл если такой есть
                    if (FileSystem.Dir(myPath, FileAttribute.Normal) != "")
                        FileSystem.Kill(myPath);

                    // Производим сохранение файла под измененным именем
                    NewLateBinding.LateCall(mdlПараметры.myWB, null, "SaveAs", new object[] { myPath }, new[] { "Filename" }, null, new[] { true }, true);

                    // Закрываем созданный файл
                    NewLateBinding.LateCall(mdlПараметры.myWB, null, "close", new object[] { }, null, null, null, true);
                    // The shared references are cleared once the workbook is closed, so they no
                    // longer point at the closed workbook.
                    mdlПараметры.myWS = null;
                    mdlПараметры.myWB = null;

                    // Закрываем форму прогресс бара
                    My.MyProject.Forms.L_Выполнение_ПБ.Close();

                }

                // Закрываем EXCEL
                NewLateBinding.LateCall(ExcelApp, null, "quit", new object[] { }, null, null, null, true);

                // Освобождаем память переменных на экземпляры объектов
                ExcelApp = null;

                // Выполняем убийство всех Excel приложений
                L_program.KillEXCEL_V(true);

                // Закрываем соединение с БД
                conn.Close();

            }
            catch (Exception ex)
            {

                // Закрываем соединение с БД
                conn.Close();
                // Выводим сообщение об ошибке

                Interaction.MsgBox(ex.Message, MsgBoxStyle.OkOnly);

                // Закрываем форму прогресс бара и освобождаем книгу и лист
                My.MyProject.Forms.L_Выполнение_ПБ.Close();
                // These shared fields are cleared here because the exception may have been raised
                // while a workbook was still open.
                mdlПараметры.myWS = null;
                mdlПараметры.myWB = null;

                // Выполняем убийство всех Excel приложений
                L_program.KillEXCEL_V(true);

            }

        }

    }
}
