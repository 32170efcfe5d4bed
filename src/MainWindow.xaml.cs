/*
 * Matches rows on the first sheet of a transaction workbook against rows on the first sheet of a
 * master workbook, using a composite key of up to three text columns named in the window. Both
 * workbooks are then written out as copies with _NEW inserted before the .xls extension. The match
 * button runs Areainit, CheckSData and MatchMain in that order. Header names in row 1 are resolved
 * to column numbers held in the shared c* fields. Each transaction row gets a status mark and,
 * when matched, can add to or subtract from a master number column, with chosen values copied
 * between the sheets. The P1–P3 buttons load or save the form settings in one of three text files
 * beside the executable, depending on a READ/SAVE toggle.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Reflection;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Collections.Generic;
using ClosedXML.Excel;
using Microsoft.Win32;

using static S36A.ClassEBM;

namespace S36A
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The parameter files are located in the folder of the running assembly, not the current
        /// working directory.
        /// </summary>
        static readonly string ExPath = Assembly.GetExecutingAssembly().Location;
        static readonly string ExDir = Path.GetDirectoryName(ExPath);

        /// <summary>
        /// View-model whose LogMes text backs the log box; LMesADD appends to it.
        /// </summary>
        public MVBind ABind;

        /// <summary>
        /// Sheet column numbers (1-based) resolved from header names; 0 means no header matched.
        /// The T fields refer to the transaction sheet and the M fields to the master sheet. K1–K3
        /// are keys, MC is the master calculation column, TCO and TCR are the transaction order and
        /// result columns, and E1/E2 are the update columns.
        /// </summary>
        int cTK1 = 0;
        int cTK2 = 0;
        int cTK3 = 0;
        int cMK1 = 0;
        int cMK2 = 0;
        int cMK3 = 0;
        int cStatus = 0;
        int cMC = 0;
        int cTCO = 0;
        int cTCR = 0;
        int cTE1 = 0;
        int cTE2 = 0;
        int cME1 = 0;
        int cME2 = 0;

        /// <summary>
        /// Output paths are derived from the input paths in CheckSData and used only by the SaveAs
        /// calls at the end of MatchMain.
        /// </summary>
        string pfile_tran = "";
        string pfile_mast = "";
        string pfile_outtran = "";
        string pfile_outmast = "";

        /// <summary>
        /// Header names read from the text boxes by CheckSData; the ColName*Set methods look these
        /// up in row 1 of each sheet.
        /// </summary>
        string ckeyname1 = "";
        string ckeyname2 = "";
        string ckeyname3 = "";
        string statusName = "";
        /// <summary>
        /// "A" adds, "S" subtracts and "N" skips calculation. It is set from the radio buttons, or
        /// from field 12 of a parameter file.
        /// </summary>
        string flagCalculation = "";
        string targetsItemName = "";
        string orderItemName = "";
        string resultItemName = "";
        string mastUpdateName1 = "";
        string mastUpdateName2 = "";
        string paraname = "";

        /// <summary>
        /// One entry per header cell. CUse is set to 1 when the column is claimed as a key, status,
        /// calculation or update column, which keeps ColCopySet from using it.
        /// </summary>
        List<ColName> colNameTran = new List<ColName>();
        List<ColName> colNameMast = new List<ColName>();
        /// <summary>
        /// Pairs of same-named columns whose master value is copied into the transaction row on
        /// every match.
        /// </summary>
        List<ColCopy> colCopys = new List<ColCopy>();

        /// <summary>
        /// One entry per master data row: the joined key text and its row number. The transaction
        /// loop searches this list instead of rescanning the sheet.
        /// </summary>
        List<MastKeyRow> mastKeyRows = new List<MastKeyRow>();
        /// <summary>
        /// Prefix for every error line, so several errors collected into one string each start on a
        /// new log line.
        /// </summary>
        readonly string ehead = "\r\n ERROR ";

        /// <summary>
        /// Turned on in CheckSData when the parameter name starts with TEST. It enables the
        /// TEST1–TEST4 diagnostic log lines.
        /// </summary>
        public bool testprint = false;

        Encoding encode1 = Encoding.GetEncoding("utf-8");
        /// <summary>
        /// pfile_param0 is the file ParaRead and ParaSave use; each P button points it at one of
        /// the three files below before calling them.
        /// </summary>
        public string pfile_param0 = ExDir + @"\S36AParam1.txt";
        public string pfile_param1 = ExDir + @"\S36AParam1.txt";
        public string pfile_param2 = ExDir + @"\S36AParam2.txt";
        public string pfile_param3 = ExDir + @"\S36AParam3.txt";

        /// <summary>
        /// True means the P buttons load settings; false means they save them. ChangeRSBotton_Click
        /// flips it.
        /// </summary>
        public bool paramread = true;

        public MainWindow()
        {
            InitializeComponent();

            ABind = new MVBind() { LogMes = "..." };
            DataContext = ABind;
            LMesADD("以前の設定内容を P1,P2,P3 のボタンで読込できます。");
        }

        // エラーチェック終了待ち＝＝，メッセージ出力用
        private void DoEvents()
        {
            // Runs the dispatcher queue until the Background-priority callback below clears the
            // frame, so that layout and rendering queued ahead of it happen first. This lets the
            // log box repaint during the long synchronous match without returning from the click
            // handler.
            DispatcherFrame tFrame = new DispatcherFrame();
            DispatcherOperationCallback callback = new DispatcherOperationCallback(ExitFrames);
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, callback, tFrame);
            Dispatcher.PushFrame(tFrame);
        }
        /// <summary>
        /// Callback queued by DoEvents. Setting Continue to false ends the nested PushFrame loop
        /// and returns control to the caller.
        /// </summary>
        private object ExitFrames(object obj)
        {
            ((DispatcherFrame)obj).Continue = false;
            return null;
        }

        // ログ メッセージ追加
        public void LMesADD(string mes)
        {
            // Each log line starts on a new line with a millisecond timestamp, e.g. "14:03:07.125
            // cancel".
            DateTime dt = DateTime.Now;
            string tm = dt.ToString("HH:mm:ss.fff");
            string ums = "\r\n" + tm + "    " + mes;
            ABind.LogMes += ums;
            DataContext = ABind;
        }

        // ボタン　参照　トランファイル
        private void TranOpenButton_Click(object sender, RoutedEventArgs e)
        {
            LMesADD("Tran Excel Open Button --");
            // The path is cleared before the dialog opens, so cancelling leaves the text box empty
            // rather than keeping the old path.
            pfile_tran = "";
            OpenFileDialog dialog = new OpenFileDialog();

            dialog.Title = "ファイルを開く";
            // Only *.xlsx files are listed; the part before the bar is just the label shown.
            dialog.Filter = "エクセルファイル(*.xls)|*.xlsx";

            bool? ret = dialog.ShowDialog();

            if (ret == true)
            {
                pfile_tran = dialog.FileName;
                BoxTran.Text = pfile_tran;
                LMesADD("file:" + pfile_tran);
            }
            else
            {
                BoxTran.Text = pfile_tran;
                LMesADD("cancel");
            }
        }
        // ボタン　参照　マスターファイル
        private void MastOpenButton_Click(object sender, RoutedEventArgs e)
        {
            LMesADD("Master Excel Open Button --");
            pfile_mast = "";
            OpenFileDialog dialog = new OpenFileDialog();

            dialog.Title = "ファイルを開く";
            dialog.Filter = "エクセルファイル(*.xls)|*.xlsx";

            bool? ret = dialog.ShowDialog();

            if (ret == true)
            {
                pfile_mast = dialog.FileName;
                BoxMast.Text = pfile_mast;
                LMesADD("file:" + pfile_mast);
            }
            else
            {
                BoxMast.Text = pfile_mast;
                LMesADD("cancel");
            }
        }

        // ボタン  照  合
        private void MatchButton_Click(object sender, RoutedEventArgs e)
        {
            LMesADD("エクセルシート照合の処理を開始。");
            // The column fields must be reset before each run. The ColName*Set methods assign a
            // field only when a header matches, so a column number from a previous run would
            // otherwise survive.
            Areainit();

            // MatchMain runs only when every form value passes the checks.
            if (CheckSData())
            {
                MatchMain();
            }

            LMesADD("エクセルシート照合の処理を終了。");
        }

        public void Areainit()
        {
            cTK1 = 0;
            cTK2 = 0;
            cTK3 = 0;
            cMK1 = 0;
            cMK2 = 0;
            cMK3 = 0;
            cStatus = 0;
            cMC = 0; 
            cTCO = 0;
            cTCR = 0;
            cTE1 = 0;
            cTE2 = 0;
            cME1 = 0;
            cME2 = 0;
            return;
        }


        // パラメータ チェック
        public bool CheckSData()
        {
            bool ret = true;
            string ums = "";
            LMesADD("CheckSData start --");
            // Four spaces are appended so that Substring(0,4) below cannot throw, even when the
            // name box is blank.
            paraname = BoxPName.Text.Trim() + "    ";
            pfile_tran = BoxTran.Text.Trim();
            pfile_mast = BoxMast.Text.Trim();
            ckeyname1 = BoxKey1.Text.Trim();
            ckeyname2 = BoxKey2.Text.Trim();
            ckeyname3 = BoxKey3.Text.Trim();
            statusName = BoxMRName.Text.Trim();
            targetsItemName = BoxMastCalName.Text.Trim();
            orderItemName = BoxTranCalName.Text.Trim();
            resultItemName = BoxTranOutName.Text.Trim();
            mastUpdateName1 = BoxMastUpdateName1.Text.Trim();
            mastUpdateName2 = BoxMastUpdateName2.Text.Trim();
            testprint = false;
            if (paraname.Substring(0,4) == "TEST")
            {
                testprint = true;
            }

            // Every ".xls" in the path becomes "_NEW.xls", e.g. C:\d\stock.xlsx becomes
            // C:\d\stock_NEW.xlsx.
            pfile_outtran = pfile_tran.Replace(".xls", "_NEW.xls");
            pfile_outmast = pfile_mast.Replace(".xls", "_NEW.xls");

            // Errors are collected into one string rather than returned one at a time, so a single
            // click reports every problem.
            ums += (pfile_tran == "" ? ehead + "tran path blank" : "");
            ums += (pfile_mast == "" ? ehead + "mast path blank" : "");

            int a;
            // Keys must be filled in order. Key1 is required, and Key3 without Key2 is reported.
            // Any name that parses as an integer is reported as an error, so header names cannot
            // be plain numbers.
            if (ckeyname1 != "")
            {
                ums += (int.TryParse(ckeyname1, out a) ? ehead + "Key1 number" : "");

                if (ckeyname2 != "")
                {
                    ums += (int.TryParse(ckeyname2, out a) ? ehead + "Key2 number" : "");

                    if (ckeyname3 != "")
                    {
                        ums += (int.TryParse(ckeyname3, out a) ? ehead + "Key3 number" : "");
                    }
                }
                else
                {
                    ums += (ckeyname3 != "" ? ehead + "Key2 blank" : "");
                }
            }
            else
            {
                ums += (ckeyname1 == "" ? ehead + "Key1 blank" : "");
            }

            ums += (statusName == "" ? ehead + "statusName blank" : "");
            // The status name is always required, and neither it nor the calculation names may be
            // plain integers.
            ums += (int.TryParse(statusName, out a) ? ehead + "statusName number" : "");

            // If no radio button is checked, flagCalculation keeps whatever value it had from the
            // last run or parameter load.
            if (RadioBAdd.IsChecked.Value)
            { flagCalculation = "A"; }
            if (RadioBSubt.IsChecked.Value)
            { flagCalculation = "S"; }
            if (RadioBNo.IsChecked.Value)
            { flagCalculation = "N"; }

            // The three calculation column names are required only when adding or subtracting.
            if (flagCalculation != "N")
            {
                ums += (targetsItemName == "" ? ehead + "targetsItemName blank" : "");
                ums += (int.TryParse(targetsItemName, out a) ? ehead + "targetsItemName number" : "");
                ums += (orderItemName == "" ? ehead + "orderItemName blank" : "");
                ums += (int.TryParse(orderItemName, out a) ? ehead + "orderItemName number" : "");
                ums += (resultItemName == "" ? ehead + "resultItemName blank" : "");
                ums += (int.TryParse(resultItemName, out a) ? ehead + "resultItemName number" : "");
            }

            // The update names are optional, but when given they must not parse as an integer.
            ums += (int.TryParse(mastUpdateName1, out a) ? ehead + "mastUpdateName1 number" : "");
            ums += (int.TryParse(mastUpdateName2, out a) ? ehead + "mastUpdateName2 number" : "");

            if (ums != "")
            {
                LMesADD("CheckSData exception" + ums);
                ret = false;
            }

            LMesADD("CheckSData end");
            return ret;
        }


        // 照合Main
        public void MatchMain()
        {
            LMesADD("matchMain start --");
            try
            {
                int s, t;
                // Any exception from here on, including the deliberate throws for bad headers or
                // non-numeric cells, jumps to the catch below. The workbooks are then never saved,
                // so a failed run writes no output files.
                XLWorkbook bookTran = new XLWorkbook(pfile_tran);
                XLWorkbook bookMast = new XLWorkbook(pfile_mast);

                // Only the first worksheet of each workbook is used. The last used cell gives the
                // column count for the header scan and the last row for the data loops.
                IXLWorksheet sheetTran = bookTran.Worksheet(1);
                IXLCell l1 = sheetTran.LastCellUsed();
                int sheetTranUCol = l1.Address.ColumnNumber;
                int sheetTranURow = l1.Address.RowNumber;
                LMesADD("SheetTranUCol「" + sheetTranUCol.ToString() + "」");
                LMesADD("SheetTranURow「" + sheetTranURow.ToString() + "」");

                colNameTran.Clear();
                // Every transaction header cell up to the last used column must be non-blank text,
                // or the run stops.
                for (s = 1; s <= sheetTranUCol; s++)
                {
                    IXLCell fc1 = sheetTran.Cell(1, s);
                    if (fc1.DataType != XLDataType.Text)
                    { throw new Exception("column tran title item not text"); }
                    string tfname = (string)fc1.Value;
                    if (tfname == "")
                    { throw new Exception("column tran title item blank"); }
                    colNameTran.Add(new ColName() { CNo = s, CName = tfname, CUse = 0 });
                }
                // The loop leaves s one past the last column, so decrementing gives the header
                // count, e.g. 5 columns end with s = 6 and log 5.
                s--;
                LMesADD("list colNameTran = " + s.ToString());
                ColNameTranSet();

                IXLWorksheet sheetMast = bookMast.Worksheet(1);
                IXLCell l2 = sheetMast.LastCellUsed();
                int sheetMastUCol = l2.Address.ColumnNumber;
                int sheetMastURow = l2.Address.RowNumber;
                LMesADD("SheetMastUCol「" + sheetMastUCol.ToString() + "」");
                LMesADD("SheetMastURow「" + sheetMastURow.ToString() + "」");

                colNameMast.Clear();
                // Unlike the transaction headers, master headers are only checked for being text,
                // not for being blank.
                for (s = 1; s <= sheetMastUCol; s++)
                {
                    IXLCell fc1 = sheetMast.Cell(1, s);
                    if (fc1.DataType != XLDataType.Text)
                    { throw new Exception("column mast title item name number"); }
                    string tfname = (string)fc1.Value;
                    colNameMast.Add(new ColName() { CNo = s, CName = tfname, CUse = 0 });
                }
                s--;
                LMesADD("list colNameMast = " + s.ToString());
                // Lets the log box redraw and scrolls it to the newest line before the longer
                // steps that follow.
                DoEvents();
                BoxLog.ScrollToEnd();

                // ColCopySet depends on the CUse marks set by both ColName*Set calls.
                // ItemnameFCheck then stops the run when any configured name was not found.
                ColNameMastSet();
                ColCopySet();
                if (!ItemnameFCheck())
                {
                    return;
                }
                mastKeyRows.Clear();

                // Row 1 holds headers, so data rows start at 2.
                for (t = 2; t <= sheetMastURow; t++)
                {
                    string mkey1 = "";
                    string mkey2 = "";
                    string mkey3 = "";

                    if (cMK1 != 0)
                    {
                        IXLCell mc1 = sheetMast.Cell(t, cMK1);
                        // Only text cells count toward a key. A number or date in a key column
                        // contributes an empty string, so such rows all share the same key part.
                        mkey1 = (mc1.DataType == XLDataType.Text ? ((string)mc1.Value) : "");
                    }
                    if (cMK2 != 0)
                    {
                        IXLCell mc1 = sheetMast.Cell(t, cMK2);
                        mkey2 = (mc1.DataType == XLDataType.Text ? ((string)mc1.Value) : "");
                    }
                    if (cMK3 != 0)
                    {
                        IXLCell mc1 = sheetMast.Cell(t, cMK3);
                        mkey3 = (mc1.DataType == XLDataType.Text ? ((string)mc1.Value) : "");
                    }

                    // Key parts are joined with "_" and unused keys stay empty, e.g. keys "A01"
                    // and "X" with no Key3 give "A01_X_". The transaction side builds its key the
                    // same way.
                    string mkeys = mkey1 + "_" + mkey2 + "_" + mkey3;

                    mastKeyRows.Add(new MastKeyRow() { Keys = mkeys, MRow = t });
                }

                if (testprint)
                {
                    foreach (var xmkr in mastKeyRows)
                    {
                        LMesADD("TEST4 k=" + xmkr.Keys + ", r=" + xmkr.MRow.ToString());
                    }
                }


                DoEvents();
                BoxLog.ScrollToEnd();


                LMesADD("TranURow loop start ");
                int mc = 0;
                // Each transaction row is first marked "-" and changed to "M" only if its key is
                // found in the master list.
                for (s = 2; s <= sheetTranURow; s++)
                {
                    sheetTran.Cell(s,cStatus).Value = "-";

                    string tkey1 = "";
                    string tkey2 = "";
                    string tkey3 = "";
                    if (cTK1 != 0)
                    {
                        IXLCell tc1 = sheetTran.Cell(s, cTK1);
                        tkey1 = (tc1.DataType == XLDataType.Text ? ((string)tc1.Value) : "");
                    }
                    if (cTK2 != 0)
                    {
                        IXLCell tc1 = sheetTran.Cell(s, cTK2);
                        tkey2 = (tc1.DataType == XLDataType.Text ? ((string)tc1.Value) : "");
                    }
                    if (cTK3 != 0)
                    {
                        IXLCell tc1 = sheetTran.Cell(s, cTK3);
                        tkey3 = (tc1.DataType == XLDataType.Text ? ((string)tc1.Value) : "");
                    }
                    string dTK = tkey1 + "_" + tkey2 + "_" + tkey3;

                    LMesADD("mastKeyRows.Find start ");
                    // FindLastIndex only tests whether any master row has this key. The row
                    // actually used comes from Find, which returns the first entry in list order,
                    // so with duplicate master keys the lowest row number wins.
                    int fmrl = mastKeyRows.FindLastIndex(x => x.Keys == dTK);
                    t = (fmrl == -1 ? 0 : mastKeyRows.Find(x => x.Keys == dTK).MRow);
                    
                    // t is reused here as the matched master row, with 0 meaning no match, since
                    // data rows start at 2.
                    if (t != 0)
                    {
                        LMesADD("matched key=" + dTK);
                        double mcalv = 0, tcalv = 0;

                        mc++;
                        sheetTran.Cell(s, cStatus).Value = "M";
                        // The master cell is updated in memory, so several transaction rows
                        // matching the same master row act cumulatively on its running value.
                        if (flagCalculation != "N")
                        {
                            LMesADD("flagCalculation != N start ");

                            IXLCell mc1 = sheetMast.Cell(t, cMC);
                            if (mc1.DataType != XLDataType.Number)
                            { throw new Exception("master cal item not Number row:" + t.ToString()); }
                            mcalv = (double)mc1.Value;

                            IXLCell tc2 = sheetTran.Cell(s, cTCO);
                            if (tc2.DataType != XLDataType.Number)
                            { throw new Exception("tran cal item not Number row:" + s.ToString()); }
                            // Both cells must already hold numbers, or the whole run is aborted.
                            sheetTran.Cell(s, cTCR).Value = sheetTran.Cell(s, cTCO);
                            tcalv = (double)sheetTran.Cell(s, cTCO).Value;

                            // Add: master becomes master plus order, and the result column
                            // receives the order value, e.g. master 6, order 4 gives master 10 and
                            // result 4.
                            if (flagCalculation == "A")
                            {
                                mc1.Value = tcalv + mcalv;
                                sheetTran.Cell(s, cTCR).Value = tcalv;
                            }
                            if (flagCalculation == "S")
                            {
                                // Subtract caps the order at the current master value. For
                                // example, master 6 with two orders of 4 gives master 2 and result
                                // 4 on the first row, then master 0 and result 2 on the second.
                                tcalv = (tcalv > mcalv ? mcalv : tcalv);
                                mc1.Value = mcalv - tcalv;
                                sheetTran.Cell(s, cTCR).Value = tcalv;
                            }
                        }

                        LMesADD("copy to master start ");
                        // Each update column is copied from the transaction row into the master
                        // row only when it was found in both sheets.
                        if (cME1 > 0 & cTE1 > 0)
                        {
                            sheetMast.Cell(t, cME1).Value = sheetTran.Cell(s, cTE1).Value;
                        }
                        if (cME2 > 0 & cTE2 > 0)
                        {
                            sheetMast.Cell(t, cME2).Value = sheetTran.Cell(s, cTE2).Value;
                        }
                        LMesADD("copy to tran start ");
                        // Copies master values into the transaction row for every same-named
                        // column not claimed by a key, status, calculation or update role.
                        foreach(var colc in colCopys)
                        {
                            sheetTran.Cell(s, colc.ColT).Value = sheetMast.Cell(t, colc.ColM).Value;
                        }
                    }
                }
                LMesADD("matching cout:" + mc.ToString());

                DoEvents();
                BoxLog.ScrollToEnd();

                LMesADD("book saveas start ");
                // The inputs are never overwritten in place; results go to the _NEW paths derived
                // in CheckSData.
                bookTran.SaveAs(pfile_outtran);
                bookMast.SaveAs(pfile_outmast);

                LMesADD("matchMain end");
            }
            catch (Exception rex)
            {
                LMesADD("matchMain exception --" + ehead + rex.Message);
            }
        }


        // 項目名チェック　テーブルにカラム番号セット
        public void ColNameTranSet()
        {
            LMesADD("ColNameTranSet start --");
            foreach (var colfname in colNameTran)
            {
                // If a header name appears more than once, the later column overwrites the earlier
                // number. The status cell is written by column number, so the last duplicate is
                // the one used.
                if (colfname.CName == ckeyname1) { cTK1 = colfname.CNo; }
                if (colfname.CName == ckeyname2) { cTK2 = colfname.CNo; }
                if (colfname.CName == ckeyname3) { cTK3 = colfname.CNo; }
                if (colfname.CName == statusName) { cStatus = colfname.CNo; }
                if (colfname.CName == orderItemName) { cTCO = colfname.CNo; }
                if (colfname.CName == resultItemName) { cTCR = colfname.CNo; }
                if (colfname.CName == mastUpdateName1) { cTE1 = colfname.CNo; }
                if (colfname.CName == mastUpdateName2) { cTE2 = colfname.CNo; }

                // Marks claimed columns so ColCopySet will not overwrite them with master values.
                if (colfname.CName == ckeyname1) { colfname.CUse = 1; }
                if (colfname.CName == ckeyname2) { colfname.CUse = 1; }
                if (colfname.CName == ckeyname3) { colfname.CUse = 1; }
                if (colfname.CName == statusName) { colfname.CUse = 1; }
                if (colfname.CName == orderItemName) { colfname.CUse = 1; }
                if (colfname.CName == resultItemName) { colfname.CUse = 1; }
                if (colfname.CName == mastUpdateName1) { colfname.CUse = 1; }
                if (colfname.CName == mastUpdateName2) { colfname.CUse = 1; }
            }

            if (testprint)
            {
                foreach (var xmkr in colNameTran)
                {
                    LMesADD("TEST1 no=" + xmkr.CNo.ToString() + ", name=" + xmkr.CName.ToString()
                          + ", use=" + xmkr.CUse.ToString());
                }
            }
        }
        // 項目名チェック　テーブルにカラム番号セット
        public void ColNameMastSet()
        {
            LMesADD("ColNameMastSet start --");
            foreach (var colname in colNameMast)
            {
                // Same lookup as on the transaction side, but for the master key, calculation and
                // update columns; the status column exists only in the transaction sheet.
                if (colname.CName == ckeyname1) { cMK1 = colname.CNo; }
                // A blank key must not take a master column whose header is blank.
                if (colname.CName == ckeyname2 & ckeyname2 != "") { cMK2 = colname.CNo; }
                if (colname.CName == ckeyname3 & ckeyname3 != "") { cMK3 = colname.CNo; }
                if (colname.CName == targetsItemName) { cMC = colname.CNo; }
                if (colname.CName == mastUpdateName1) { cME1 = colname.CNo; }
                if (colname.CName == mastUpdateName2) { cME2 = colname.CNo; }

                // These CUse marks are set for completeness; ColCopySet only checks CUse on the
                // transaction side.
                if (colname.CName == ckeyname1) { colname.CUse = 1; }
                if (colname.CName == ckeyname2) { colname.CUse = 1; }
                if (colname.CName == ckeyname3) { colname.CUse = 1; }
                if (colname.CName == targetsItemName) { colname.CUse = 1; }
                if (colname.CName == mastUpdateName1) { colname.CUse = 1; }
                if (colname.CName == mastUpdateName2) { colname.CUse = 1; }
            }

            if (testprint)
            {
                foreach (var xmkr in colNameMast)
                {
                    LMesADD("TEST2 no=" + xmkr.CNo.ToString() + ", name=" + xmkr.CName.ToString()
                          + ", use=" + xmkr.CUse.ToString());
                }
            }
        }

        // 項目名認識チェック
        public bool ItemnameFCheck()
        {
            LMesADD("ItemnameFCheck start --");
            string ums = "";
            // Each name given in the form must resolve to a column in the sheet that needs it;
            // blank optional names are not checked.
            ums += (cTK1 == 0 & ckeyname1 != "" ? ehead + "None in the file KEY1" : "");
            ums += (cTK2 == 0 & ckeyname2 != "" ? ehead + "None in the Tran.. KEY2" : "");
            ums += (cTK3 == 0 & ckeyname3 != "" ? ehead + "None in the Tran.. KEY3" : "");
            ums += (cMK1 == 0 & ckeyname1 != "" ? ehead + "None in the Mast.. KEY1" : "");
            ums += (cMK2 == 0 & ckeyname2 != "" ? ehead + "None in the Mast.. KEY2" : "");
            ums += (cMK3 == 0 & ckeyname3 != "" ? ehead + "None in the Mast.. KEY3" : "");
            ums += (cStatus == 0 & statusName != "" ? ehead + "None in the Tran.. statusName" : "");
            // The calculation columns are needed only when adding or subtracting.
            ums += (cMC == 0 & flagCalculation != "N" ? ehead + "None in the Mast.. targetsItemName" : "");
            ums += (cTCO == 0 & flagCalculation != "N" ? ehead + "None in the Tran.. orderItemName" : "");
            ums += (cTCR == 0 & flagCalculation != "N" ? ehead + "None in the Tran.. resultItemName" : "");
            // An update name must exist in both sheets, since its value is copied across from one
            // to the other.
            ums += (cTE1 == 0 & mastUpdateName1 != "" ? ehead + "None in the Tran.. mastUpdateName1" : "");
            ums += (cME1 == 0 & mastUpdateName1 != "" ? ehead + "None in the Mast.. mastUpdateName1" : "");
            ums += (cTE2 == 0 & mastUpdateName2 != "" ? ehead + "None in the Tran.. mastUpdateName2" : "");
            ums += (cME2 == 0 & mastUpdateName2 != "" ? ehead + "None in the Mast.. mastUpdateName2" : "");

            if (ums != "")
            {
                LMesADD("ItemnameFCheck exception" + ums);
                return false;
            }
            return true;
        }

        // ColCopyじゅうばん
        public void ColCopySet()
        {
            LMesADD("ColCopySet start --");
            // Rebuilt on every run from the current header lists.
            colCopys.Clear();
            int cnt1 = 0, cnt2 = 0, cnt3 = 0, cnt4 = 0;
            // For each unclaimed transaction column, the first master column with the same name
            // becomes its copy source. Because the break stops the inner search, each transaction
            // column gets at most one pair.
            foreach (var tcol in colNameTran)
            {
                cnt1++;
                if(tcol.CUse == 0)
                {
                    cnt2++;
                    foreach (var mcol in colNameMast)
                    {
                        cnt3++;
                        if(tcol.CName == mcol.CName)
                        {
                            cnt4++;
                            colCopys.Add(new ColCopy() { ColM = mcol.CNo, ColT = tcol.CNo });
                            break;
                        }
                    }
                }
            }

            if (testprint)
            {
                // The counters record transaction columns seen, unclaimed columns, name
                // comparisons made and pairs created.
                LMesADD("TEST3 c1=" + cnt1.ToString() + ", c2=" + cnt2.ToString()
                      + ", c3=" + cnt3.ToString() + ", c4=" + cnt4.ToString());
                foreach (var xcpys in colCopys)
                {
                    LMesADD("TEST3 m=" + xcpys.ColM.ToString() + ", t=" + xcpys.ColT.ToString());
                }
            }
        }
        // ボタン パラメータ設定 P1"
        private void P1Button_Click(object sender, RoutedEventArgs e)
        {
            // All three P buttons share this pattern, differing only in which file they select.
            pfile_param0 = pfile_param1;
            if (paramread)
            {
                ParaRead();
                LMesADD("以前の設定内容を P1 のボタンから読込ました");
            }
            else
            {
                ParaSave();
                LMesADD("今回の設定内容を P1 のボタンに保存しました");
            }
        }
        // ボタン パラメータ設定 P2"
        private void P2Button_Click(object sender, RoutedEventArgs e)
        {
            pfile_param0 = pfile_param2;
            if (paramread)
            {
                ParaRead();
                LMesADD("以前の設定内容を P2 のボタンから読込ました");
            }
            else
            {
                ParaSave();
                LMesADD("今回の設定内容を P2 のボタンに保存しました");
            }
        }
        // ボタン パラメータ設定 P3"
        private void P3Button_Click(object sender, RoutedEventArgs e)
        {
            pfile_param0 = pfile_param3;
            if (paramread)
            {
                ParaRead();
                LMesADD("以前の設定内容を P3 のボタンから読込ました");
            }
            else
            {
                ParaSave();
                LMesADD("今回の設定内容を P3 のボタンに保存しました");
            }
        }
        
        // パラメータ　READ
        public void ParaRead()
        {
            try
            {
                // Reads only the first line of the file. A missing file, or a line with fewer than
                // 13 fields, raises an exception that is logged. Any boxes filled before the
                // failing field keep their new text.
                using (var srdl = new StreamReader(pfile_param0, encode1))
                {
                    string wkrl = srdl.ReadLine();
                    // Fields are positional and separated by '^', in the same order ParaSave
                    // writes them, so a value containing '^' would shift every later field.
                    string[] wkaz = wkrl.Split('^');
                    BoxPName.Text = wkaz[0];
                    BoxTran.Text = wkaz[1];
                    BoxMast.Text = wkaz[2];
                    BoxKey1.Text = wkaz[3];
                    BoxKey2.Text = wkaz[4];
                    BoxKey3.Text = wkaz[5];
                    BoxMRName.Text = wkaz[6];
                    BoxMastCalName.Text = wkaz[7];
                    BoxTranCalName.Text = wkaz[8];
                    BoxTranOutName.Text = wkaz[9];
                    BoxMastUpdateName1.Text = wkaz[10];
                    BoxMastUpdateName2.Text = wkaz[11];
                    // Only "A", "S" and "N" change the radio buttons; any other value leaves them
                    // as they were.
                    flagCalculation = wkaz[12];

                    if (flagCalculation == "A")
                    {
                        RadioBAdd.IsChecked = true;
                    }
                    if (flagCalculation == "S")
                    {
                        RadioBSubt.IsChecked = true;
                    }
                    if (flagCalculation == "N")
                    {
                        RadioBNo.IsChecked = true;
                    }
                }
                LMesADD("R/Sのボタンで保存(SAVE)に変更できます。");
            }
            catch (Exception trex)
            {
                LMesADD("ParaRead exception --" + ehead + trex.Message);
            }
        }

        // パラメータ　SAVE
        public void ParaSave()
        {
            try
            {
                // The flag is refreshed from the radio buttons so the saved value matches what is
                // on screen.
                if (RadioBAdd.IsChecked.Value)
                { flagCalculation = "A"; }
                if (RadioBSubt.IsChecked.Value)
                { flagCalculation = "S"; }
                if (RadioBNo.IsChecked.Value)
                { flagCalculation = "N"; }

                string save1 = "";

                save1 += BoxPName.Text + "^";
                save1 += BoxTran.Text + "^";
                save1 += BoxMast.Text + "^";
                save1 += BoxKey1.Text + "^";
                save1 += BoxKey2.Text + "^";
                save1 += BoxKey3.Text + "^";
                save1 += BoxMRName.Text + "^";
                save1 += BoxMastCalName.Text + "^";
                save1 += BoxTranCalName.Text + "^";
                save1 += BoxTranOutName.Text + "^";
                save1 += BoxMastUpdateName1.Text + "^";
                save1 += BoxMastUpdateName2.Text + "^";
                // The trailing separators only add empty fields after the flag; ParaRead ignores
                // everything past index 12.
                save1 += flagCalculation + "^^^^^^^^^";

                // Passing false overwrites the file, so each P slot holds only the latest saved
                // settings.
                using (var swex = new StreamWriter(pfile_param0, false, encode1))
                {
                    swex.WriteLine(save1);
                    swex.Close();
                }
                LMesADD("R/Sのボタンで読込(READ)に変更できます。");
            }
            catch (Exception sex)
            {
                LMesADD("ParaSave exception --" + ehead + sex.Message);
            }
        }

        // ボタン 読込・保存 切替
        private void ChangeRSBotton_Click(object sender, RoutedEventArgs e)
        {
            // Flips between loading and saving for the P buttons and shows the current mode on the
            // label.
            if (paramread)
            {
                paramread = false;
                LabelRS.Content = "SAVE";
                LMesADD("現在の設定内容を P1,P2,P3 のボタンで保存できます。");
            }
            else
            {
                paramread = true;
                LabelRS.Content = "READ";
                LMesADD("以前の設定内容を P1,P2,P3 のボタンで読込できます。");
            }
        }
    }
}
