/*
 * Builds the 4-ГЛР spreadsheet report from the Данные_4ГЛР table for one subject code. It covers
 * either a single forestry code or, when the forestry argument is "*", every forestry that has
 * data under that subject. For each report it opens the Excel template through late-bound COM
 * calls, writes header cells, inserts table rows sized to the record count, passes the total and
 * detail queries to L_program.CFRXLOut, and saves a copy in a dated output folder. The shared
 * mdlПараметры.myWB and myWS fields hold the workbook and sheet being filled, and they are cleared
 * after each close.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Data.OleDb;
using System.IO;
using System.Runtime.CompilerServices;
using static Microsoft.VisualBasic.DateAndTime;
using static Microsoft.VisualBasic.FileSystem;

namespace _0_ГЛР_DORRERA_24
{
    internal static partial class L_Отчёты
    {
        /// <summary>
        /// mySub is compared with КодСубъектаРФ and myLesn with КодЛесничества in every query, and
        /// "*" in myLesn switches to the all-forestries loop; the method returns nothing and
        /// reports problems through message boxes only.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void L_Форма_4_ФГИС_лесн(string mySub, string myLesn)
        {
            // The connection is opened before the try, so a failure to open it reaches the caller
            // instead of the handler at the end of this method.
            OleDbConnection cn = new OleDbConnection();
            // The database path in strBD is substituted into the placeholder of the strConnBD
            // format string.
            cn.ConnectionString = string.Format(mdlПараметры.strConnBD, mdlПараметры.strBD);
            cn.Open();
            try
            {
                string strSQL = "";

                string myFile;
                OleDbCommand cmd = new OleDbCommand();
                OleDbDataReader rdrCount;
                int count = 0;
                string strSubRF = "";
                string strЛесничеств = "";

                // The template is located relative to the process's current working directory, so
                // starting the program from another directory makes the check below fail.
                string myDir = Directory.GetCurrentDirectory();
                var myShablon = "04-ГЛР_шаблон.xlsx";
                myFile = myDir + "\\Шаблоны\\" + myShablon;

                // Dir returns an empty string when nothing matches, and the ?? "" folds a null
                // into that same case, so a missing template closes the connection and exits
                // before Excel is started.
                if ((Dir(myFile, FileAttribute.Normal) ?? "") == "")
                {
                    Interaction.MsgBox("В текущей директории не найден файл шаблона " + myShablon);
                    cn.Close();
                    return;
                }

                // This call comes before the argument check, so it runs even when the report is
                // then refused for an empty subject or forestry.
                L_program.L_СозданиеПапки();

                // The non-short-circuit | evaluates both tests; either value being null or empty
                // aborts, and Excel has not been created yet, so only the connection needs
                // closing.
                if ((mySub ?? "") == "" | (myLesn ?? "") == "")
                {
                    Interaction.MsgBox("Не указан субъект или лесничество для формирования отчёта!!!");
                    cn.Close();
                    return;
                }

                // Single quotes are doubled because both codes are pasted into quoted SQL
                // literals; a code like ab'c becomes ab''c and still matches the stored ab'c.
                mySub = mySub.Replace("'", "''");
                myLesn = myLesn.Replace("'", "''");

                // Run Microsoft Excel and open the template workbook, add data to it.
                // Create new instance of Excel
                object XL = Interaction.CreateObject("Excel.Application");

                // The "*" test works after the quote doubling because "*" contains no quote and is
                // unchanged by it.
                if ((myLesn ?? "") == "*")
                {
                    // Цикл по всем лесничествам
                    strSQL = "SELECT Словарь_СубъектовРФ.НаименованиеСубъектаРФ FROM Словарь_СубъектовРФ " +
                        @" WHERE ((Словарь_СубъектовРФ.КодСубъектаРФ)='" + mySub + "');";

                    cmd = new OleDbCommand(strSQL, cn);
                    L_program.rdr = cmd.ExecuteReader();

                    // The loop breaks after the first row, so only the first matching subject name
                    // is used; with no match strSubRF stays "" and cell (10,5) is written empty.
                    while (L_program.rdr.Read())
                    {
                        strSubRF = Conversions.ToString(L_program.rdr[0]);
                        break;
                    }

                    L_program.rdr.Close();

                    // The progress form stays open for the whole loop, and its LabelFile is
                    // rewritten for each forestry.
                    My.MyProject.Forms.L_Выполнение_ПБ.Show();

                    // DISTINCT over code and name gives one row per forestry of the subject that
                    // has data in Данные_4ГЛР, taking its name from the forestry dictionary
                    // through the two-column join.
                    strSQL = "SELECT distinct Данные_4ГЛР.КодЛесничества, Словарь_Лесничеств.НаименованиеЛесничества " +
                        @" FROM Данные_4ГЛР INNER JOIN Словарь_Лесничеств ON (Данные_4ГЛР.КодЛесничества = Словарь_Лесничеств.КодЛесничества) " +
                        @" AND (Данные_4ГЛР.КодСубъектаРФ = Словарь_Лесничеств.КодСубъектаРФ) " +
                        @" WHERE (((Данные_4ГЛР.КодСубъектаРФ)='" + mySub + "'));";

                    int КолЛесничеств = 0;
                    cmd = new OleDbCommand(strSQL, cn);
                    L_program.rdr = cmd.ExecuteReader();
                    while (L_program.rdr.Read()) КолЛесничеств = checked(КолЛесничеств + 1);
                    L_program.rdr.Close();

                    // The same query is executed again because an OleDbDataReader is forward-only
                    // and the previous one was consumed and closed; this new reader drives the
                    // loop below.
                    cmd = new OleDbCommand(strSQL, cn);
                    L_program.rdr = cmd.ExecuteReader();

                    // Each forestry gets a fresh copy of the template, opened from disk, filled,
                    // saved under its own name and closed. The template file itself is never saved
                    // over.
                    while (L_program.rdr.Read())
                    {
                        // Open the file
                        object[] openArgs = new object[]
                        {
                            myFile
                        };
                        // The copy-back flag lets the late-bound call write a ByRef argument back
                        // into openArgs, and the next check then copies it into myFile.
                        bool[] openCopyBack = new bool[]
                        {
                            true
                        };
                        // Workbooks.Open is called by name with the named argument "filename", and
                        // the opened workbook becomes Excel's active workbook, which the sheet
                        // lookup below relies on.
                        object WB = NewLateBinding.LateGet(
                            NewLateBinding.LateGet(XL, null, "Workbooks", new object[0], null, null, null), null, "Open",
                            openArgs, new string[]
                            {
                                "filename"
                            }, null, openCopyBack);
                        if (openCopyBack[0]) myFile = (string)Conversions.ChangeType(RuntimeHelpers.GetObjectValue(openArgs[0]), typeof(string));

                        // The opened workbook is stored in the shared field so that the close
                        // below, and the cleanup in the catch block, act on it.
                        mdlПараметры.myWB = RuntimeHelpers.GetObjectValue(WB);
                        // Column 1 of the outer reader is the forestry name and column 0 is its
                        // code.
                        My.MyProject.Forms.L_Выполнение_ПБ.LabelFile.Text =
                            Conversions.ToString(Operators.ConcatenateObject(
                                "Заполняется отчёт по лесничеству \r\n", L_program.rdr[1]));

                        // The sheet is fetched by the name "4-ГЛР" from ActiveWorkbook, so it
                        // belongs to the workbook just opened; a template without that sheet
                        // throws into the catch block.
                        mdlПараметры.myWS = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(
                            NewLateBinding.LateGet(XL, null, "ActiveWorkbook", new object[0], null, null, null), null,
                            "Sheets", new object[]
                            {
                                "4-ГЛР"
                            }, null, null, null));
                        NewLateBinding.LateCall(mdlПараметры.myWS, null, "select", new object[0], null, null, null, true);
                        // Header cells are written by row and column: (10,5) gets the subject
                        // name, (12,5) the forestry name and (8,5) the period text from the main
                        // form's combo box.
                        NewLateBinding.LateSetComplex(
                            NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[]
                            {
                                10,
                                5
                            }, null, null, null), null, "value", new object[]
                            {
                                strSubRF
                            }, null, null, false, true);
                        NewLateBinding.LateSetComplex(
                            NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[]
                            {
                                12,
                                5
                            }, null, null, null), null, "value", new object[]
                            {
                                L_program.rdr[1]
                            }, null, null, false, true);
                        NewLateBinding.LateSetComplex(
                            NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[]
                            {
                                8,
                                5
                            }, null, null, null), null, "value", new object[]
                            {
                                My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text
                            }, null, null, false, true);

                        // This query is used only for counting. It has no filter on the ' ИТОГО'
                        // row, so count includes the total row as well as the detail rows.
                        strSQL = Conversions.ToString(Operators.ConcatenateObject(
                            Operators.ConcatenateObject(
                                "SELECT Данные_4ГЛР.НаименованиеУчЛесничества, Данные_4ГЛР.РеквизитМатНомер, " +
                                "Данные_4ГЛР.РеквизитМатДата, Данные_4ГЛР.РеквизитКоНомер, Данные_4ГЛР.РеквизитКоДата, " +
                                "Данные_4ГЛР.Площадь, Данные_4ГЛР.КолКвартал, Данные_4ГЛР.КолВыдел, Данные_4ГЛР.ПлощадьКроме " +
                                @" FROM Данные_4ГЛР " +
                                @"  WHERE (((Данные_4ГЛР.КодСубъектаРФ)='" + mySub + "')" +
                                @" AND ((Данные_4ГЛР.КодЛесничества)='", L_program.rdr[0]), "')" +
                                @") ORDER BY Данные_4ГЛР.НаименованиеУчЛесничества;"
                        ));

                        // count is reset here because it is shared across iterations of the
                        // forestry loop.
                        count = 0;
                        cmd = new OleDbCommand(strSQL, cn);
                        rdrCount = cmd.ExecuteReader();
                        while (rdrCount.Read()) count = checked(count + 1);
                        rdrCount.Close();

                        // добавлены строки для создания таблицы для вставки данных
                        if (count > 4)
                        {
                            for (int z = 0; z <= checked(count - 6); z = checked(z + 1))
                            {
                                object myRow = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(
                                    NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[]
                                    {
                                            19,
                                            1
                                    }, null, null, null), null, "EntireRow", new object[0], null, null, null));
                                NewLateBinding.LateCall(myRow, null, "Insert", new object[]
                                {
                                        1
                                }, new string[]
                                {
                                        "CopyOrigin"
                                }, null, null, true);
                            }
                        }

                        // Cell A18 labels the total line. The total query below is written into
                        // the same row starting at column 2.
                        NewLateBinding.LateSetComplex(
                            NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[]
                            {
                                18,
                                1
                            }, null, null, null), null, "value", new object[]
                            {
                                Operators.ConcatenateObject("Лесничество ", L_program.rdr[1])
                            }, null, null, false, true);

                        // The total row is recognised by the name ' ИТОГО' with a leading space,
                        // so the comparison must keep that space.
                        strSQL = Conversions.ToString(Operators.ConcatenateObject(
                            Operators.ConcatenateObject(
                                "SELECT  Данные_4ГЛР.РеквизитМатНомер, " +
                                "Данные_4ГЛР.РеквизитМатДата, Данные_4ГЛР.РеквизитКоНомер, Данные_4ГЛР.РеквизитКоДата, " +
                                "Данные_4ГЛР.Площадь, Данные_4ГЛР.КолКвартал, Данные_4ГЛР.КолВыдел " +
                                @" FROM Данные_4ГЛР " +
                                @"  WHERE (((Данные_4ГЛР.КодСубъектаРФ)='" + mySub + "')" +
                                @" AND ((Данные_4ГЛР.КодЛесничества)='", L_program.rdr[0]), "')" +
                                @" and (Данные_4ГЛР.НаименованиеУчЛесничества=' ИТОГО'));"
                        ));
                        L_program.CFRXLOut(RuntimeHelpers.GetObjectValue(mdlПараметры.myWS), strSQL, 18, 2);

                        // Detail rows exclude the total row and replace the four requisite columns
                        // with the literal 'x'. This gives eight columns beginning with the name,
                        // against seven in the total query, which matches the 1 and 2 passed as
                        // the last CFRXLOut arguments.
                        strSQL = Conversions.ToString(Operators.ConcatenateObject(
                            Operators.ConcatenateObject(
                                "SELECT Данные_4ГЛР.НаименованиеУчЛесничества, " +
                                "'x' as РеквизитМатНомер, 'x' as РеквизитМатДата, 'x' as РеквизитКоНомер, 'x' as РеквизитКоДата, " +
                                "Данные_4ГЛР.Площадь, Данные_4ГЛР.КолКвартал, Данные_4ГЛР.КолВыдел " +
                                @" FROM Данные_4ГЛР " +
                                @"  WHERE (((Данные_4ГЛР.КодСубъектаРФ)='" + mySub + "')" +
                                @" AND ((Данные_4ГЛР.КодЛесничества)='", L_program.rdr[0]), "')" +
                                @" and (Данные_4ГЛР.НаименованиеУчЛесничества<>' ИТОГО'))" +
                                @" ORDER BY Данные_4ГЛР.НаименованиеУчЛесничества;"
                        ));
                        // Row 19 is the row where the inserts above opened space, so the detail
                        // block starts directly under the total line in row 18.
                        L_program.CFRXLOut(RuntimeHelpers.GetObjectValue(mdlПараметры.myWS), strSQL, 19, 1);

                        // Year, month and day are joined without zero padding, so the third month
                        // gives "_3_", not "_03_", and folder names do not sort by date as text.
                        string myDate =
                            Conversions.ToString(Year(DateAndTime.Now)) + "_" + Conversions.ToString(Month(DateAndTime.Now)) +
                                                 "_" + Conversions.ToString(Day(DateAndTime.Now));

                        // The file name is built from the forestry name passed through
                        // L_program.Кавычки and the period text. Two forestries giving the same
                        // result on the same day would overwrite each other through the delete
                        // below.
                        object myPath = Operators.ConcatenateObject(
                            Operators.ConcatenateObject(
                                Operators.ConcatenateObject(
                                    Operators.ConcatenateObject(
                                        Directory.GetCurrentDirectory() + "\\Выходные_документы\\" + myDate + "\\ФГИС_04_ГЛР_",
                                        L_program.Кавычки(Conversions.ToString(L_program.rdr[1]))),
                                    "_"), My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text), ".xlsx");
                        // Paths longer than 255 characters are not saved. The workbook is still
                        // closed without saving below, so the forestry's report is lost, and the
                        // loop continues with the next one.
                        if (Strings.Len(RuntimeHelpers.GetObjectValue(myPath)) > 255)
                        {
                            Interaction.MsgBox("Очень длинный путь установки программы!!! Отчёт не может быть сохранён!!!");
                        }
                        else
                        {
                            // Delete file if exists
                            if ((Dir(Conversions.ToString(myPath), FileAttribute.Normal) ?? "") != "")
                                Kill(Conversions.ToString(myPath));

                            object[] saveArgs = new object[]
                            {
                                myPath
                            };
                            bool[] saveCopyBack = new bool[]
                            {
                                true
                            };
                            // SaveAs is called by name with the named argument "Filename", and
                            // copy-back works as for Open above.
                            NewLateBinding.LateCall(mdlПараметры.myWB, null, "SaveAs", saveArgs, new string[]
                            {
                                "Filename"
                            }, null, saveCopyBack, true);
                            if (saveCopyBack[0]) myPath = RuntimeHelpers.GetObjectValue(saveArgs[0]);
                        }

                        // Closing with false discards any unsaved changes. The filled data already
                        // went to the SaveAs copy, and the template on disk stays untouched for
                        // the next iteration.
                        NewLateBinding.LateCall(mdlПараметры.myWB, null, "close", new object[]
                        {
                            false
                        }, null, null, null, true);
                        // The shared references are cleared so that the next iteration, or the
                        // catch block, does not act on a workbook that is already closed.
                        mdlПараметры.myWS = null;
                        mdlПараметры.myWB = null;
                    }

                    // The progress form is closed only after the last forestry, once the reader
                    // has no more rows.
                    My.MyProject.Forms.L_Выполнение_ПБ.Close();
                }
                else
                {
                    // Open the file
                    object XLBooks = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(XL, null, "Workbooks",
                        new object[0], null, null, null));
                    object[] openArgs = new object[]
                    {
                        myFile
                    };
                    bool[] openCopyBack = new bool[]
                    {
                        true
                    };
                    // In the single-forestry branch the template is opened once, through the
                    // Workbooks collection held in XLBooks.
                    object WB = NewLateBinding.LateGet(XLBooks, null, "Open", openArgs, new string[]
                    {
                        "filename"
                    }, null, openCopyBack);
                    if (openCopyBack[0]) myFile = (string)Conversions.ChangeType(RuntimeHelpers.GetObjectValue(openArgs[0]), typeof(string));

                    mdlПараметры.myWB = RuntimeHelpers.GetObjectValue(WB);

                    mdlПараметры.myWS =
                        RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(
                            NewLateBinding.LateGet(XL, null, "ActiveWorkbook", new object[0], null, null, null), null,
                            "Sheets", new object[]
                            {
                                    "4-ГЛР"
                            }, null, null, null));
                    NewLateBinding.LateCall(mdlПараметры.myWS, null, "select", new object[0], null, null, null, true);

                    // Subject and forestry names come from the dictionaries through a join on the
                    // subject code, filtered by both codes. Only the first row is read, and with
                    // no match both names stay "", so the header cells and the file name are built
                    // from empty names.
                    strSQL = "SELECT Словарь_СубъектовРФ.НаименованиеСубъектаРФ, Словарь_Лесничеств.НаименованиеЛесничества " +
                                "  FROM Словарь_СубъектовРФ INNER JOIN Словарь_Лесничеств " +
                                "ON Словарь_СубъектовРФ.КодСубъектаРФ = Словарь_Лесничеств.КодСубъектаРФ " +
                                @" WHERE (((Словарь_СубъектовРФ.КодСубъектаРФ)='" + mySub + "')" +
                                @" AND ((Словарь_Лесничеств.КодЛесничества)='" + myLesn + "'));";

                    cmd = new OleDbCommand(strSQL, cn);

                    L_program.rdr = cmd.ExecuteReader();
                    while (L_program.rdr.Read())
                    {
                        strSubRF = Conversions.ToString(L_program.rdr[0]);
                        strЛесничеств = Conversions.ToString(L_program.rdr[1]);
                        break;
                    }

                    // The form is shown before the reader is closed. Order does not matter here
                    // because the names were already copied into locals.
                    My.MyProject.Forms.L_Выполнение_ПБ.Show();
                    L_program.rdr.Close();

                    NewLateBinding.LateSetComplex(
                        NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[]
                        {
                            10,
                            5
                        }, null, null, null), null, "value", new object[]
                        {
                            strSubRF
                        }, null, null, false, true);
                    NewLateBinding.LateSetComplex(
                        NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[]
                        {
                            12,
                            5
                        }, null, null, null), null, "value", new object[]
                        {
                            strЛесничеств
                        }, null, null, false, true);
                    NewLateBinding.LateSetComplex(
                        NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[]
                        {
                            8,
                            5
                        }, null, null, null), null, "value", new object[]
                        {
                            My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text
                        }, null, null, false, true);

                    strSQL =
                        "SELECT Данные_4ГЛР.НаименованиеУчЛесничества, Данные_4ГЛР.РеквизитМатНомер, " +
                        "Данные_4ГЛР.РеквизитМатДата, Данные_4ГЛР.РеквизитКоНомер, Данные_4ГЛР.РеквизитКоДата, " +
                        "Данные_4ГЛР.Площадь, Данные_4ГЛР.КолКвартал, Данные_4ГЛР.КолВыдел, Данные_4ГЛР.ПлощадьКроме " +
                        @" FROM Данные_4ГЛР " +
                        @"  WHERE (((Данные_4ГЛР.КодСубъектаРФ)='" + mySub + "')" +
                        @" AND ((Данные_4ГЛР.КодЛесничества)='" + myLesn + "'))" +
                        @" ORDER BY Данные_4ГЛР.НаименованиеУчЛесничества;";

                    // As in the loop branch, the count includes the ' ИТОГО' row, and count − 5
                    // rows are inserted when count exceeds 4.
                    count = 0;
                    cmd = new OleDbCommand(strSQL, cn);
                    rdrCount = cmd.ExecuteReader();
                    while (rdrCount.Read()) count = checked(count + 1);
                    rdrCount.Close();

                    // добавлены строки для создания таблицы для вставки данных
                    if (count > 4)
                    {
                        for (int z = 0; z <= checked(count - 6); z = checked(z + 1))
                        {
                            object myRow = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(
                                NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[]
                                {
                                        19,
                                        1
                                }, null, null, null), null, "EntireRow", new object[0], null, null, null));
                            NewLateBinding.LateCall(myRow, null, "Insert", new object[]
                            {
                                    1
                            }, new string[]
                            {
                                    "CopyOrigin"
                            }, null, null, true);
                        }
                    }

                    // Cell A18 uses the local forestry name instead of a reader column, because no
                    // reader stays open in this branch.
                    NewLateBinding.LateSetComplex(
                        NewLateBinding.LateGet(mdlПараметры.myWS, null, "cells", new object[]
                        {
                            18,
                            1
                        }, null, null, null), null, "value", new object[]
                        {
                            "Лесничество " + strЛесничеств
                        }, null, null, false, true);

                    My.MyProject.Forms.L_Выполнение_ПБ.LabelFile.Text =
                        "Заполняется отчёт по лесничеству \r\n" + strЛесничеств;

                    strSQL = "SELECT ПериодОтчета.ДатаОтчета FROM ПериодОтчета;";
                    cmd = new OleDbCommand(strSQL, cn);
                    L_program.rdr = cmd.ExecuteReader();
                    L_program.rdr.Close();

                    strSQL =
                        "SELECT  Данные_4ГЛР.РеквизитМатНомер, " +
                        "Данные_4ГЛР.РеквизитМатДата, Данные_4ГЛР.РеквизитКоНомер, Данные_4ГЛР.РеквизитКоДата, " +
                        "Данные_4ГЛР.Площадь, Данные_4ГЛР.КолКвартал, Данные_4ГЛР.КолВыдел " +
                        @" FROM Данные_4ГЛР " +
                        @"  WHERE (((Данные_4ГЛР.КодСубъектаРФ)='" + mySub + "')" +
                        @" AND ((Данные_4ГЛР.КодЛесничества)='" + myLesn + "') and (Данные_4ГЛР.НаименованиеУчЛесничества=' ИТОГО'));";
                    // The total row goes to row 18 from column 2, next to the label, and the
                    // detail rows go from row 19, column 1.
                    L_program.CFRXLOut(RuntimeHelpers.GetObjectValue(mdlПараметры.myWS), strSQL, 18, 2);

                    strSQL =
                        "SELECT Данные_4ГЛР.НаименованиеУчЛесничества, " +
                        "'x' as РеквизитМатНомер, 'x' as РеквизитМатДата, 'x' as РеквизитКоНомер, 'x' as РеквизитКоДата, " +
                        "Данные_4ГЛР.Площадь, Данные_4ГЛР.КолКвартал, Данные_4ГЛР.КолВыдел " +
                        @" FROM Данные_4ГЛР " +
                        @"  WHERE (((Данные_4ГЛР.КодСубъектаРФ)='" + mySub + "')" +
                        @" AND ((Данные_4ГЛР.КодЛесничества)='" + myLesn + "') and (Данные_4ГЛР.НаименованиеУчЛесничества<>' ИТОГО'))" +
                        @" ORDER BY Данные_4ГЛР.НаименованиеУчЛесничества;";
                    L_program.CFRXLOut(RuntimeHelpers.GetObjectValue(mdlПараметры.myWS), strSQL, 19, 1);

                    string myDate =
                        Conversions.ToString(Year(DateAndTime.Now)) + "_" + Conversions.ToString(Month(DateAndTime.Now)) +
                                             "_" + Conversions.ToString(Day(DateAndTime.Now));

                    object myPath = Operators.ConcatenateObject(
                        Operators.ConcatenateObject(
                            Operators.ConcatenateObject(
                                Operators.ConcatenateObject(
                                    Directory.GetCurrentDirectory() + "\\Выходные_документы\\" + myDate + "\\ФГИС_04_ГЛР_",
                                    L_program.Кавычки(strЛесничеств)),
                                "_"), My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text), ".xlsx");
                    // The same dated folder and file-name scheme as the loop branch is used, and
                    // an existing file is removed before SaveAs.
                    if ((Dir(Conversions.ToString(myPath), FileAttribute.Normal) ?? "") != "")
                        Kill(Conversions.ToString(myPath));

                    object[] saveArgs = new object[]
                    {
                        myPath
                    };
                    bool[] saveCopyBack = new bool[]
                    {
                        true
                    };
                    NewLateBinding.LateCall(mdlПараметры.myWB, null, "SaveAs", saveArgs, new string[]
                    {
                        "Filename"
                    }, null, saveCopyBack, true);
                    if (saveCopyBack[0]) myPath = RuntimeHelpers.GetObjectValue(saveArgs[0]);

                    // Close is called here with no SaveChanges argument, unlike the false passed
                    // in the loop branch.
                    NewLateBinding.LateCall(mdlПараметры.myWB, null, "close", new object[0], null, null, null, true);
                    mdlПараметры.myWS = null;
                    mdlПараметры.myWB = null;
                    My.MyProject.Forms.L_Выполнение_ПБ.Close();
                }

                // Excel is quit only on the normal path; the catch block instead clears the shared
                // references and relies on KillEXCEL_V.
                NewLateBinding.LateCall(XL, null, "quit", new object[0], null, null, null, true);
                XL = null;

                L_program.KillEXCEL_V(true);
                // Closing here before returning keeps the connection from staying open after a
                // successful run.
                cn.Close();
                return;
            }
            catch (Exception ex)
            {
                // SetProjectError and ClearProjectError record the exception in the Visual Basic
                // Err object for the length of the handler.
                ProjectData.SetProjectError(ex);
                // The connection is closed first; closing an already closed OleDbConnection does
                // nothing, so this holds wherever the exception was raised.
                cn.Close();
                Interaction.MsgBox(ex.Message);
                // The progress form is closed whether or not it was shown, and the shared workbook
                // and sheet references are cleared so that the next report starts without them.
                My.MyProject.Forms.L_Выполнение_ПБ.Close();
                mdlПараметры.myWS = null;
                mdlПараметры.myWB = null;
                L_program.KillEXCEL_V(true);
                ProjectData.ClearProjectError();
            }
        }
    }
}
