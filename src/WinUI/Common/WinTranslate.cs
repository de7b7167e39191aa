/*
 * Translates the visible text of WinForms and DevExpress forms, controls, menus, grids, ribbons
 * and bars, and the text of message boxes, from a SQLite language database. It also records source
 * texts it has not seen before into that database. Each UI path collects texts into an array in
 * traversal order and usually records them through InsertToDb, inside the transaction the
 * constructor opens. XlateText then resolves the array in one batch through a four-level lookup
 * chain, and the results are written back by index. Lookup tables and message texts are cached in
 * static hashtables shared by every instance. TranslateForm or CloseDbConnect must end the
 * transaction: it commits when rows were written and rolls back otherwise.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SQLite;
using System.Windows.Forms;
using Pribetix.Platform.Interface;
using Pribetix.Core.Log;
using DevExpress.XtraTreeList;
using DevExpress.XtraGrid;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;

namespace Pribetix.WinUI.Common
{
    public class WinTranslate : ITranslate<Form, DialogResult, MessageBoxButtons, MessageBoxIcon, MessageBoxDefaultButton, IWin32Window>
    {
        /// <summary>
        /// Points at Language.db3 in the startup folder. WAL journaling lets the short-lived
        /// reading connections proceed while dbConnect's transaction is open, and BusyTimeout=20000
        /// makes a connection that finds the database locked keep retrying for up to 20000 ms.
        /// </summary>
        private string dbPath = string.Concat("Data Source=", System.IO.Path.Combine(Application.StartupPath, "Language.db3"),
                                              ";Journal Mode=WAL;BusyTimeout=20000");

        /// <summary>
        /// When compCode is null or empty, the company-specific levels of the lookup chain are
        /// skipped and only the '***' company rows are used.
        /// </summary>
        private string compCode;
        private string appName;
        /// <summary>
        /// The value "C", in any case, reads the CNText/CnMsg columns; any other value reads
        /// OthText/OthMsg.
        /// </summary>
        private string langType;
        private string msgTitle;

        /// <summary>
        /// When false, InsertToDb returns at once, so translation still runs but no new source
        /// texts are recorded.
        /// </summary>
        public bool isInsert = true;

        /// <summary>
        /// Static cache from key to a Hashtable that maps a lowercase item name to its translated
        /// text. The keys are compCode+formName, formName, "***"+compCode and "***". A table is
        /// loaded once per key for the process and nothing here removes it. The keys contain
        /// neither the language nor the application, so a loaded table serves every later lookup
        /// with the same key.
        /// </summary>
        static Hashtable frmTable = new Hashtable();
        /// <summary>
        /// Static cache from message code to the message text before %% substitution, filled on
        /// first use by XlateMessage.
        /// </summary>
        static Hashtable msgHashtable = new Hashtable();
        /// <summary>
        /// Connection and transaction opened by the constructor and used by every InsertToDb call.
        /// nInsert counts the rows inserted or deleted on them and decides between commit and
        /// rollback in CloseDbConnect.
        /// </summary>
        private SQLiteConnection dbConnect;
        private SQLiteTransaction dbTransaction;
        private int nInsert = 0;
        /// <summary>
        /// Opens the connection and begins the transaction immediately, so every instance holds
        /// both until CloseDbConnect runs, either directly or through TranslateForm.
        /// </summary>
        public WinTranslate(string appName, string msgTitle,string langType,string compCode)
        {
            this.appName = appName;
            this.msgTitle = msgTitle;
            this.langType = langType;
            this.compCode = compCode;
            dbConnect = new SQLiteConnection(dbPath);
            dbConnect.Open();
            dbTransaction = dbConnect.BeginTransaction();
        }

        /// <summary>
        /// 为了兼容，先不区分程序
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="rptId"></param>
        public static void TranslateRptGridControl(GridControl grid, string rptId)
        {
            // Nothing is looked up here. Each caption is read, a blank caption is replaced by the
            // column's FieldName, and the result is written back by index, so the only visible
            // effect is that blank headers show field names. For example, Caption "" with
            // FieldName "Qty" becomes "Qty". The method is static and uses no instance state and
            // no database.
            if (grid == null || grid.MainView == null) return;
            var gv = grid.MainView as DevExpress.XtraGrid.Views.Grid.GridView;

            if (gv == null) return;
            var columnsCaption = new string[gv.Columns.Count];
            for (var i = 0; i < columnsCaption.Length; i++)
            {
                var caption = gv.Columns[i].Caption;
                if (string.IsNullOrWhiteSpace(caption)) caption = gv.Columns[i].FieldName;
                columnsCaption[i] = caption;
            }

            for (var i = 0; i < columnsCaption.Length; i++)
            {
                if (i > gv.Columns.Count) return;
                gv.Columns[i].Caption = columnsCaption[i];
            }
        }

        /// <summary>
        /// Changing the company code affects only keys and queries built after the change; tables
        /// already in frmTable stay cached.
        /// </summary>
        public string CompCode
        {
            get
            {
                return compCode;
            }
            set
            {
                compCode = value;
            }
        }

        public string AppName
        {
            get
            {
                return appName;
            }
            set
            {
                appName = value;
            }
        }

        /// <summary>
        /// Setting this changes which text column later queries read, but tables already cached in
        /// frmTable keep the texts they were loaded with.
        /// </summary>
        public string LanguageType
        {
            get
            {
                return langType;
            }
            set
            {
                langType = value;
            }
        }

        public string MsgTitle
        {
            get
            {
                return msgTitle;
            }
            set
            {
                msgTitle = value;
            }
        }

        #region IControlTranslate

        /// <summary>
        /// Column captions, or field names when a caption is blank, are recorded under application
        /// '***' with no form. They are then translated with the form's lookup chain and written
        /// back by index. While the constructor's transaction is still open they are recorded in it,
        /// for TranslateForm or CloseDbConnect to commit; otherwise it uses its own connection and
        /// transaction and closes them before translating.
        /// </summary>
        public void TranslateGridControl(string formName, GridControl grid)
        {
            if (grid == null || grid.MainView == null) return;
            var gv = grid.MainView as DevExpress.XtraGrid.Views.Grid.GridView;

            if (gv == null) return;
            // A committed or rolled-back transaction reports no connection, so this detects that
            // CloseDbConnect has already run and opens a fresh connection and transaction for the
            // recording loop.
            var ownConnect = dbTransaction.Connection == null;
            if (ownConnect)
            {
                dbConnect = new SQLiteConnection(dbPath);
                dbConnect.Open();
                dbTransaction = dbConnect.BeginTransaction();
            }

            var columnsCaption = new string[gv.Columns.Count];
            for (var i = 0; i < columnsCaption.Length; i++)
            {
                var caption = gv.Columns[i].Caption;
                if (string.IsNullOrWhiteSpace(caption)) caption = gv.Columns[i].FieldName;
                columnsCaption[i] = caption;
                // Passing application '***' with an empty form name makes InsertToDb check for and
                // insert the shared-level row instead of an application/form row.
                InsertToDb("***", "", caption, caption);
            }
            // XlateText reads through its own connections and the static cache, so this connection
            // can be closed before translating.
            if (ownConnect) CloseDbConnect();
            XlateText(formName, columnsCaption);
            for (var i = 0; i < columnsCaption.Length; i++)
            {
                if (i > gv.Columns.Count) return;
                gv.Columns[i].Caption = columnsCaption[i];
            }
        }

        /// <summary>
        /// TraverseControls stores controls under keys ctrl0, ctrl1, … in visiting order, so
        /// reading them back by index rebuilds that order for recording, the batch lookup and the
        /// write-back. A UserControl root is one of the types TraverseControls skips, so only its
        /// descendants are collected.
        /// </summary>
        public void TranslateControl(string formName, Control userControl)
        {
            var controls = new Hashtable();

            TraverseControls(userControl, controls);

            var ctrlTexts = new string[controls.Count];
            var updCtrls = new Control[controls.Count];
            for (var i = 0; i < ctrlTexts.Length; i++)
            {
                // The cast holds because the Control overload of TraverseControls adds only
                // Control instances to this table.
                updCtrls[i] = (Control)controls["ctrl" + i.ToString()];
                InsertToDb(appName, formName, updCtrls[i].Text, updCtrls[i].Text);
                ctrlTexts[i] = updCtrls[i].Text;
            }

            XlateText(formName, ctrlTexts);

            for (var i = 0; i < ctrlTexts.Length; i++)
            {
                updCtrls[i].Text = ctrlTexts[i];
            }
        }

        /// <summary>
        /// Translates the whole form tree and then ends the constructor's transaction. After this
        /// returns, TranslateGridControl is the only method here that opens a new connection for
        /// recording.
        /// </summary>
        public void TranslateForm(string formName, Form frm)
        {
            TranslateControl(frm, true, formName);
            CloseDbConnect();
        }

        /// <summary>
        /// Commits when InsertToDb inserted or deleted at least one row, and otherwise rolls back
        /// the empty transaction; either way the connection is closed and disposed. nInsert is not
        /// reset, so a transaction later reopened by TranslateGridControl commits even if it wrote
        /// nothing.
        /// </summary>
        public void CloseDbConnect()
        {
            if (nInsert > 0)
                dbTransaction.Commit();
            else
                dbTransaction.Rollback();
            dbConnect.Close();
            dbConnect.Dispose();
        }

        /// <summary>
        /// Column headers are translated in one batch and written back by position; unlike the
        /// control and menu paths, nothing is recorded to the database.
        /// </summary>
        public void TranslateListView(string formName, ListView listView)
        {
            int count = listView.Columns.Count;

            string[] ctrlTexts = new string[count];
            for (int i = 0; i < count; i++)
            {
                ctrlTexts[i] = listView.Columns[i].Text;
            }

            XlateText(formName, ctrlTexts);
            for (int i = 0; i < count; i++)
            {
                listView.Columns[i].Text = ctrlTexts[i];
            }
        }

        /// <summary>
        /// The combo box's current text is translated as a whole word. Items are translated by
        /// position; images, icons and an item whose translation is empty keep their original value.
        /// </summary>
        public void TranslateComboBox(string formName, ComboBox comboBox)
        {
            int count = comboBox.Items.Count;

            string[] tmpstr = new string[count];
            // The current text goes through XlateWord, so it is matched whole on its lowercase
            // form, without the ';' split and trimming that XlateText applies to items.
            comboBox.Text = XlateWord(formName, comboBox.Text);
            for (int i = 0; i < count; i++)
            {
                // An image or icon leaves a null slot. XlateText looks a null entry up under an
                // empty name, which GetfromDB never stores, so the slot stays null and the
                // write-back below skips it.
                if (!(comboBox.Items[i] is System.Drawing.Image)
                    & !(comboBox.Items[i] is System.Drawing.Icon))
                    tmpstr[i] = comboBox.Items[i].ToString();
            }
            XlateText(formName, tmpstr);

            for (int i = 0; i < count; i++)
            {
                if (!string.IsNullOrEmpty(tmpstr[i])) comboBox.Items[i] = tmpstr[i];
            }
        }

        /// <summary>
        /// Button texts and tooltips are translated as two separate batches and written back
        /// together by button index. Nothing is recorded.
        /// </summary>
        public void TranslateToolBar(string formName, ToolBar toolbar)
        {
            string[] ctrlTexts = new string[toolbar.Buttons.Count];
            string[] tipTexts = new string[toolbar.Buttons.Count];

            for (int i = 0; i < ctrlTexts.Length; i++)
            {
                ctrlTexts[i] = toolbar.Buttons[i].Text;
            }
            for (int i = 0; i < tipTexts.Length; i++)
            {
                tipTexts[i] = toolbar.Buttons[i].ToolTipText;
            }

            XlateText(formName, ctrlTexts);
            XlateText(formName, tipTexts);
            for (int i = 0; i < ctrlTexts.Length; i++)
            {
                toolbar.Buttons[i].Text = ctrlTexts[i];
                toolbar.Buttons[i].ToolTipText = tipTexts[i];
            }
        }
        #endregion

        #region XlateUI
        /// <summary>
        /// Menu items are flattened in pre-order, with the MainMenu itself not included; each is
        /// recorded, the batch is translated, and the texts are written back by index.
        /// </summary>
        private void TranslateMainMenu(string formName, MainMenu mainMenu)
        {
            if (mainMenu == null) return;

            var controls = new Hashtable();
            TraverseControls(mainMenu, controls);

            var ctrlTexts = new string[controls.Count];
            var updCtrls = new MenuItem[controls.Count];

            for (int i = 0; i < ctrlTexts.Length; i++)
            {
                updCtrls[i] = (MenuItem)controls["ctrl" + i.ToString()];
                InsertToDb(appName, formName, updCtrls[i].Text, updCtrls[i].Text);
                ctrlTexts[i] = updCtrls[i].Text;
            }

            XlateText(formName, ctrlTexts);

            for (var i = 0; i < ctrlTexts.Length; i++)
            {
                updCtrls[i].Text = ctrlTexts[i];
            }
        }


        /// <summary>
        /// Items and all their submenus are flattened in pre-order and translated as one batch,
        /// without recording. A menu with no items returns before any lookup.
        /// </summary>
        public void TranslateContextMenu(string formName, ContextMenu contextMenu)
        {
            var controls = new Hashtable();

            if (contextMenu.MenuItems.Count == 0)
                return;

            foreach (MenuItem mi in contextMenu.MenuItems)
            {
                TraverseControls(mi, controls);
            }

            string[] ctrlTexts = new string[controls.Count];
            MenuItem[] updCtrls = new MenuItem[controls.Count];

            for (int i = 0; i < ctrlTexts.Length; i++)
            {
                updCtrls[i] = (MenuItem)controls["ctrl" + i.ToString()];
                ctrlTexts[i] = updCtrls[i].Text;
            }

            XlateText(formName, ctrlTexts);

            for (var i = 0; i < ctrlTexts.Length; i++)
            {
                updCtrls[i].Text = ctrlTexts[i];
            }
        }

        /// <summary>
        /// Translates item by item through XlateWord, recursing into items that have children;
        /// nothing is recorded. An exception is logged and stops the rest of this item's subtree
        /// only.
        /// </summary>
        protected void TranslateMenuItem(MenuItem mi, string FormName)
        {
            try
            {
                mi.Text = XlateWord(FormName, mi.Text);

                foreach (MenuItem menuItem in mi.MenuItems)
                {
                    if (menuItem.MenuItems.Count > 0)
                    {
                        TranslateMenuItem(menuItem, FormName);
                    }
                    else
                    {

                        menuItem.Text = XlateWord(FormName, menuItem.Text);
                    }
                }
            }
            catch (Exception ex)
            {
                XTrace.WriteException(ex);
            }
        }

        /// <summary>
        /// The first matching type check wins, so the order of the branches matters. The ribbon,
        /// list view, toolbar and split container get their own handling, and every other non-null
        /// control gets a full subtree pass through TranslateControl(string, Control). Context-menu
        /// items are translated first whatever the type. Exceptions are logged and swallowed, so
        /// the caller's loop over siblings continues.
        /// </summary>
        private void TranslateControl(Control ctrl, string FormName)
        {
            try
            {
                if (ctrl.ContextMenu != null)
                {
                    foreach (MenuItem mi in ctrl.ContextMenu.MenuItems)
                    {
                        TranslateMenuItem(mi, FormName);
                    }
                }
                if (ctrl is UserControl)
                {
                    TranslateControl(FormName,  ctrl);
                }
                else if (ctrl is DevExpress.XtraBars.Ribbon.RibbonControl)
                {
                    TranslateRibbon(FormName, ctrl);
                }
                else if (ctrl is ListView)
                {
                    TranslateListView(FormName, (ctrl as ListView));
                }
                else if (ctrl is ToolBar)
                {
                    TranslateToolBar(FormName, (ToolBar)ctrl);
                }
                else if (ctrl is DevExpress.XtraEditors.SplitContainerControl)
                {
                    var splitCtrl = ctrl as DevExpress.XtraEditors.SplitContainerControl;
                    // Each panel goes through the non-form overload, which dispatches the panel
                    // and then walks its children.
                    TranslateControl(splitCtrl.Panel1, false, FormName);
                    TranslateControl(splitCtrl.Panel2, false, FormName);
                }
                else if (ctrl is DevExpress.XtraEditors.GroupControl)
                {
                    TranslateControl(FormName, ctrl);
                }
                else if (ctrl != null)
                {
                    TranslateControl(FormName, ctrl);
                }
            }
            catch (Exception ex)
            {
                XTrace.WriteException(ex);
            }
        }
        #endregion

        #region TranslateComponents


        /// <summary>
        /// For a form, this first handles the bar items in its component container, then its
        /// MainMenu, then every text-bearing control found by TraverseControls, each recorded and
        /// batch-translated. Any other control goes through the type dispatch. Afterwards each
        /// direct child is dispatched, and a child that has children gets this overload again, so
        /// nested containers are revisited level by level. An exception is logged and ends the pass
        /// over the remaining children of this control.
        /// </summary>
        protected void TranslateControl(Control ctrl, bool isForm, string formName)
        {
            try
            {
                if (isForm)
                {
                    var form = ctrl as Form;
                    TranslateComponents(formName, form);
                    TranslateMainMenu(formName, form.Menu);
                    if (form != null)
                    {
                        var controls = new Hashtable();
                        TraverseControls(form, controls);

                        var ctrlTexts = new string[controls.Count];
                        var updCtrls = new Control[controls.Count];

                        for (int i = 0; i < ctrlTexts.Length; i++)
                        {
                            updCtrls[i] = (Control)controls["ctrl" + i.ToString()];
                            InsertToDb(appName, formName, updCtrls[i].Text, updCtrls[i].Text);
                            ctrlTexts[i] = updCtrls[i].Text;
                        }

                        XlateText(formName, ctrlTexts);

                        for (var i = 0; i < ctrlTexts.Length; i++)
                        {
                            updCtrls[i].Text = ctrlTexts[i];
                        }
                    }
                }
                else
                {
                    TranslateControl(ctrl, formName);
                }
                foreach (Control ctrli in ctrl.Controls)
                {
                    TranslateControl(ctrli, formName);
                    if (ctrli.Controls.Count > 0) TranslateControl(ctrli, false, formName);
                }
            }
            catch (Exception ex)
            {
                XTrace.WriteException(ex);
            }
        }

        /// <summary>
        /// The MainMenu itself is not added; its top-level items and their descendants go through
        /// the MenuItem overload.
        /// </summary>
        private void TraverseControls(MainMenu ctrl, Hashtable controls)
        {
            if (ctrl.MenuItems.Count == 0)
                return;
            foreach (MenuItem mi in ctrl.MenuItems)
            {
                TraverseControls(mi, controls);
            }
        }

        /// <summary>
        /// Adding the item before its children gives pre-order. Keys use the current count, so they
        /// run ctrl0, ctrl1, … without gaps. Example: File with Open and Save, then Edit, gives
        /// ctrl0 File, ctrl1 Open, ctrl2 Save, ctrl3 Edit.
        /// </summary>
        private void TraverseControls(MenuItem ctrl, Hashtable controls)
        {
            controls.Add("ctrl" + controls.Count.ToString(), ctrl);

            if (ctrl.MenuItems.Count == 0)
                return;

            foreach (MenuItem mi in ctrl.MenuItems)
            {
                TraverseControls(mi, controls);
            }
        }
        /// <summary>
        /// 翻译主设置
        /// </summary>
        /// <param name="ctrl"></param>
        private void TranslateRibbon(string formName, Control ctrl)
        {
            // Only BarButtonItem slots are filled; other slots stay null, XlateText leaves them
            // null, and the write-back skips them because it checks the same type. Captions are
            // recorded; hints are translated but not recorded.
            if (ctrl is DevExpress.XtraBars.Ribbon.RibbonControl)
            {
                DevExpress.XtraBars.Ribbon.RibbonControl ribbon = ctrl as DevExpress.XtraBars.Ribbon.RibbonControl;
                var ctrlTexts = new string[ribbon.Items.Count];
                var tipTexts = new string[ribbon.Items.Count];

                for (int i = 0; i < ribbon.Items.Count; i++)
                {
                    if (ribbon.Items[i] is DevExpress.XtraBars.BarButtonItem)
                    {
                        ctrlTexts[i] = ribbon.Items[i].Caption;
                        InsertToDb(appName, formName, ribbon.Items[i].Caption, ribbon.Items[i].Caption);
                        tipTexts[i] = ribbon.Items[i].Hint;
                    }
                }

                XlateText(formName, ctrlTexts);
                XlateText(formName, tipTexts);

                for (int i = 0; i < ribbon.Items.Count; i++)
                {
                    if (ribbon.Items[i] is DevExpress.XtraBars.BarButtonItem)
                    {
                        ribbon.Items[i].Caption = ctrlTexts[i];
                        ribbon.Items[i].Hint = tipTexts[i];
                    }
                }
            }
        }

        /// <summary>
        /// BarButtonItem captions and hints from every BarManager in the form's component container
        /// are gathered into parallel lists and translated in two batches. They are written back by
        /// a running counter n, so both loops must visit components and items in the same order. A
        /// form whose Container is null returns before any lookup.
        /// </summary>
        private void TranslateComponents(string formName, Form ctrl)
        {
            if (ctrl != null)
            {
                var captionList = new System.Collections.Generic.List<string>();
                var tipsList = new System.Collections.Generic.List<string>();

                if (ctrl.Container == null) return;

                for (int i = 0; i < ctrl.Container.Components.Count; i++)
                {
                    if (ctrl.Container.Components[i] is BarManager)
                    {
                        BarManager bar = (BarManager)ctrl.Container.Components[i];
                        for (int j = 0; j < bar.Items.Count; j++)
                        {
                            if (bar.Items[j] is BarButtonItem)
                            {
                                captionList.Add(bar.Items[j].Caption);
                                tipsList.Add(bar.Items[j].Hint);
                                InsertToDb(appName, formName, bar.Items[j].Caption, bar.Items[j].Caption);
                            }
                        }
                    }
                }
                var captionArray = captionList.ToArray();
                var tipsArray = tipsList.ToArray();
                XlateText(formName, captionArray);
                XlateText(formName, tipsArray);
                var n = 0;
                for (int i = 0; i < ctrl.Container.Components.Count; i++)
                {
                    if (ctrl.Container.Components[i] is BarManager)
                    {
                        BarManager bar = (BarManager)ctrl.Container.Components[i];
                        for (int j = 0; j < bar.Items.Count; j++)
                        {
                            if (bar.Items[j] is BarButtonItem)
                            {
                                // Guards the write-back if more buttons are found than were
                                // gathered in the first pass.
                                if (n < captionArray.Length)
                                {
                                    bar.Items[j].Caption = captionArray[n];
                                    bar.Items[j].Hint = tipsArray[n];
                                }
                                n += 1;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The control is added unless it is one of the listed editor types (text boxes, combo
        /// boxes, user controls and DevExpress edits), whose Text is neither recorded nor
        /// translated. Children are visited either way, in pre-order, so a label inside a
        /// UserControl is still collected.
        /// </summary>
        private void TraverseControls(Control ctrl, Hashtable controls)
        {
            if (!(ctrl is TextBox || ctrl is ComboBox
                || ctrl is UserControl || ctrl is DevExpress.XtraEditors.TextEdit
                || ctrl is DevExpress.XtraEditors.BaseEdit
                || ctrl is DevExpress.XtraEditors.MemoEdit || ctrl is DevExpress.XtraEditors.MemoExEdit || ctrl is DevExpress.XtraEditors.ComboBoxEdit))

                controls.Add("ctrl" + controls.Count.ToString(), ctrl);

            if (ctrl.Controls.Count == 0)
                return;

            foreach (Control child in ctrl.Controls)
            {
                TraverseControls(child, controls);
            }
        }
        #endregion

        #region XlateDB

        /// <summary>
        /// Runs the query on its own connection and fills items with column 1, the item name
        /// lowercased, as the key and column 2 as the text; column 0 is not read. Rows with an
        /// empty name or text are skipped.
        /// </summary>
        private void GetfromDB(string sql, Hashtable items, params SQLiteParameter[] parameters)
        {
            SQLiteConnection dbconn = new SQLiteConnection(dbPath);
            try
            {
                SQLiteCommand cmd = new SQLiteCommand(sql, dbconn);
                cmd.Parameters.AddRange(parameters);
                dbconn.Open();
                SQLiteDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    string name = dr.GetString(1);
                    string caption = dr.GetString(2);
                    if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(caption))
                    {
                        // The first row for a lowercase name wins, so "Save" and "SAVE" in one
                        // result share a single entry, and Hashtable.Add never sees a duplicate
                        // key.
                        if (!items.ContainsKey(name.ToLower()))
                            items.Add(name.ToLower(), caption);//先判断是否存在，2013-04-11

                    }
                }
                dr.Close();
                dbconn.Close();
            }
            finally
            {
                if (dbconn != null) dbconn.Dispose();
            }
        }

        /// <summary>
        /// Records a source text for later translation. Every query runs on dbConnect and so inside
        /// the constructor's transaction. The default query looks for the row of this application
        /// and form under company '***'. An empty FormName switches it to the shared row under
        /// application '***'.
        /// </summary>
        private void InsertToDb(string appName, string FormName, string ctrlName, string ctrlText)
        {
            if (!isInsert) return;
            if (string.IsNullOrEmpty(ctrlName)) return;
            var dataFind = false;
            //中文提升到通用级 2013-04-09
            var sql = "select FormName FROM LangXlate WHERE AppName=@AppName and ItemName = @ItemName and FormName = @FormName and Comp_code ='***'";
            if (string.IsNullOrEmpty(FormName))
                sql = "select FormName FROM LangXlate WHERE AppName='***' and ItemName = @ItemName and Comp_code ='***'";
            SQLiteCommand cmd = new SQLiteCommand(sql, dbConnect);
            cmd.Parameters.AddWithValue("@AppName", appName ?? "");
            cmd.Parameters.AddWithValue("@ItemName", ctrlName);
            cmd.Parameters.AddWithValue("@FormName", FormName ?? "");
            var rd = cmd.ExecuteReader();
            if (rd.Read())
            {
                dataFind = true;
            }
            rd.Close();
            // Promotion step, used when an application/form row exists: if a shared '***' row with
            // the same item name also exists, the application/form row is deleted and only the
            // shared one remains. The delete counts in nInsert so that CloseDbConnect commits it.
            // Example: rows (A, F, "Save") and ('***', "Save") leave only ('***', "Save"). This
            // step is skipped when the form name equals the item name.
            if (appName != "***" && FormName != ctrlName && dataFind)
            {
                //表示找到记录二个程序都找到,删除原来的记录
                sql = "select FormName FROM LangXlate WHERE AppName='***' and ItemName = @ItemName and Comp_code ='***'";
                cmd.CommandText = sql;
                rd = cmd.ExecuteReader();
                var sharedFind = false;
                if (rd.Read())
                {
                    sharedFind = true;
                }
                rd.Close();
                if (sharedFind)
                {
                    sql = "delete from langxlate WHERE AppName=@AppName and ItemName = @ItemName and FormName = @FormName and Comp_code ='***'";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                    dataFind = false;
                    nInsert++;
                }
            }
            // With no application/form row left, an existing shared row also counts as found, so a
            // text already known at the shared level is not duplicated under this form. Continuing
            // the example, the shared "Save" sets dataFind and nothing is inserted.
            if ((!string.IsNullOrEmpty(FormName) && FormName != ctrlName && !dataFind))
            {
                sql = "select FormName FROM LangXlate WHERE AppName='***' and ItemName = @ItemName and Comp_code ='***'";
                cmd.CommandText = sql;
                rd = cmd.ExecuteReader();
                if (rd.Read())
                {
                    dataFind = true;
                }
                rd.Close();
            }
            // Inserts under company '***' with the source text as both OthText and CNText, so both
            // languages show the original text until the row is edited. Example: new item "Print"
            // on form F of app A gives ('***', A, F, "Print", "Print", "Print").
            if (!dataFind)
            {
                sql = "insert into langxlate(Comp_code,AppName,FormName,ItemName,OthText,CNText) values('***',@AppName,@FormName,@ItemName,@CtrlText,@CtrlText);";
                nInsert++;
                SQLiteCommand insertCmd = new SQLiteCommand(sql, dbConnect);
                insertCmd.Parameters.AddWithValue("@AppName", appName ?? "");
                insertCmd.Parameters.AddWithValue("@FormName", FormName ?? "");
                insertCmd.Parameters.AddWithValue("@ItemName", ctrlName);
                insertCmd.Parameters.AddWithValue("@CtrlText", ctrlText ?? "");
                insertCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Translates the array in place. Each non-empty entry is split at ';'; the left part is
        /// trimmed and lowercased as the key, and the right part is kept as a suffix. Entries try
        /// up to four cached tables, and the first match wins: company rows for this app and form
        /// (key compCode+formName), '***' rows for this app and form (key formName), company rows
        /// under app '***', and global '***' rows. Unmatched entries keep their original text.
        /// Example: "Name;abc" with "name"→"Nom" in the form table becomes "Nom ;abc".
        /// </summary>
        public void XlateText(string formName, string[] ctrlText)
        {
            var strFormFind = new Hashtable();
            var itemName = string.Empty;
            var rightText = string.Empty;
            var orgs = compCode + formName;
            var count = ctrlText.Length;
            var items = new string[count]; //需要转换的英文字段名
            var nameAndRightText = new string[count];//需要转换的英文字段名（含右边的字段）

            var signs = new bool[count];
            for (int i = 0; i < count; i++)
            {
                // Empty strings are marked done and never looked up. A null entry is not empty: it
                // is split as "", and because no table holds an empty key it stays null.
                if (ctrlText[i] == "")
                    signs[i] = true;
                else
                {
                    SplitCaption(ctrlText[i], out itemName, out rightText);
                    items[i] = itemName.Trim().ToLower();

                    nameAndRightText[i] = rightText;
                    signs[i] = false;
                }
            }
            string sql;
            if (langType.ToUpper() == "C") sql = "SELECT FormName,ItemName,CNText FROM LangXlate WHERE AppName=@AppName and FormName = @FormName and Comp_code =@CompCode";
            else
                sql = "SELECT FormName,ItemName,OTHText FROM LangXlate WHERE AppName=@AppName and FormName = @FormName and Comp_code =@CompCode";

            if (!string.IsNullOrEmpty(compCode))
            {
                Hashtable comptable = new Hashtable();
                // A table is read from the database only the first time any instance uses its key;
                // later calls here and in XlateWord reuse it.
                if (!frmTable.ContainsKey(orgs))
                {
                    GetfromDB(sql, comptable, new SQLiteParameter("@AppName", appName), new SQLiteParameter("@FormName", formName), new SQLiteParameter("@CompCode", compCode));
                    frmTable.Add(orgs, comptable);
                }
                else
                {
                    comptable = frmTable[orgs] as Hashtable;
                }

                for (int i = 0; i < count; i++)
                {

                    if (!signs[i] && comptable.ContainsKey(items[i]))
                    {
                        ctrlText[i] = (string)comptable[items[i]] + nameAndRightText[i];
                        signs[i] = true;
                    }
                }
            }
            if (!frmTable.ContainsKey(formName))
            {
                if (langType.ToUpper() == "C")
                    sql = "SELECT FormName,ItemName,CNText FROM LangXlate WHERE AppName=@AppName and FormName = @FormName and Comp_code ='***'";
                else
                    sql = "SELECT FormName,ItemName,OTHText FROM LangXlate WHERE AppName=@AppName and FormName = @FormName and Comp_code ='***'";
                GetfromDB(sql, strFormFind, new SQLiteParameter("@AppName", appName), new SQLiteParameter("@FormName", formName));
                frmTable.Add(formName, strFormFind);
            }
            else
                strFormFind = frmTable[formName] as Hashtable;
            for (int i = 0; i < count; i++)
            {

                if (!signs[i] && strFormFind.ContainsKey(items[i]))
                {
                    ctrlText[i] = (string)strFormFind[items[i]] + nameAndRightText[i];
                    signs[i] = true;
                }
            }
            // findItems becomes non-empty exactly when at least one entry is still untranslated,
            // and only then are the two shared tables loaded and consulted.
            var findItems = "";
            for (var i = 0; i < count; i++)
            {
                if (!signs[i]) findItems = findItems + ",'" + items[i] + "'";
            }
            if (findItems != "")
            {
                if (!string.IsNullOrEmpty(compCode))
                {
                    var comptable = new Hashtable();
                    if (!frmTable.ContainsKey("***" + compCode))
                    {
                        if (langType.ToUpper() == "C") sql = "SELECT FormName,ItemName,CNText FROM LangXlate WHERE AppName='***' and Comp_code =@CompCode";
                        else sql = "SELECT FormName,ItemName,OTHText FROM LangXlate WHERE AppName='***' and Comp_code =@CompCode";
                        GetfromDB(sql, comptable, new SQLiteParameter("@CompCode", compCode));
                        frmTable.Add("***" + compCode, comptable);
                    }
                    else
                    {
                        comptable = frmTable["***" + compCode] as Hashtable;
                    }

                    for (var i = 0; i < count; i++)
                    {
                        if (!signs[i] && comptable.ContainsKey(items[i]))
                        {
                            ctrlText[i] = (string)comptable[items[i]] + nameAndRightText[i];
                            signs[i] = true;
                        }
                    }
                }
                var comptable2 = new Hashtable();
                if (!frmTable.ContainsKey("***"))
                {
                    if (langType.ToUpper() == "C")
                        sql = "SELECT FormName,ItemName,CNText FROM LangXlate WHERE AppName='***' and Comp_code ='***'";
                    else
                        sql = "SELECT FormName,ItemName,OTHText FROM LangXlate WHERE AppName='***' and Comp_code ='***'";
                    GetfromDB(sql, comptable2);
                    frmTable.Add("***", comptable2);
                }
                else
                {
                    comptable2 = frmTable["***"] as Hashtable;
                }
                // The global shared table is the last level, so this loop does not update signs.
                for (var i = 0; i < count; i++)
                {
                    if (!signs[i] && comptable2.ContainsKey(items[i]))
                    {
                        ctrlText[i] = (string)comptable2[items[i]] + nameAndRightText[i];
                    }
                }

            }
        }


        /// <summary>
        /// Runs the same four-level chain as XlateText for one word, matched whole on its lowercase
        /// form without trimming or ';' splitting. It returns the first match, or the word
        /// unchanged. It shares frmTable with XlateText, so whichever runs first loads a table for
        /// both. Example: "Save" with no company or form match but "save"→"Enregistrer" in the
        /// global table returns "Enregistrer".
        /// </summary>
        public string XlateWord(string formName, string word)
        {
            var strFormFind = new Hashtable();
            var orgs = compCode + formName;
            if (!string.IsNullOrEmpty(compCode))
            {
                Hashtable comptable = new Hashtable();
                string sql;
                if (langType.ToUpper() == "C") sql = "SELECT FormName,ItemName,CNText FROM LangXlate WHERE AppName=@AppName and FormName = @FormName and Comp_code =@CompCode";
                else sql = "SELECT FormName,ItemName,OTHText FROM LangXlate WHERE AppName=@AppName and FormName = @FormName and Comp_code =@CompCode";
                if (!frmTable.ContainsKey(orgs))
                {
                    GetfromDB(sql, comptable, new SQLiteParameter("@AppName", appName), new SQLiteParameter("@FormName", formName), new SQLiteParameter("@CompCode", compCode));
                    frmTable.Add(orgs, comptable);
                }
                else comptable = frmTable[orgs] as Hashtable;
                if (comptable.ContainsKey(word.ToLower()))
                    return (string)comptable[word.ToLower()];
            }

            if (!frmTable.ContainsKey(formName))
            {
                string sql;
                if (langType.ToUpper() == "C")
                    sql = "SELECT FormName,ItemName,CNText FROM LangXlate WHERE AppName=@AppName and FormName = @FormName and Comp_code ='***'";
                else
                    sql = "SELECT FormName,ItemName,OTHText FROM LangXlate WHERE AppName=@AppName and FormName = @FormName and Comp_code ='***'";
                GetfromDB(sql, strFormFind, new SQLiteParameter("@AppName", appName), new SQLiteParameter("@FormName", formName));
                frmTable.Add(formName, strFormFind);
            }
            else strFormFind = frmTable[formName] as Hashtable;

            if (strFormFind.ContainsKey(word.ToLower()))
                return (string)strFormFind[word.ToLower()];
            else
            {
                if (!string.IsNullOrEmpty(compCode))
                {
                    Hashtable comptable = new Hashtable();
                    string sql;
                    if (!frmTable.ContainsKey("***" + compCode))
                    {
                        if (langType.ToUpper() == "C") sql = "SELECT FormName,ItemName,CNText  FROM LangXlate WHERE AppName='***' and Comp_code =@CompCode";
                        else sql = "SELECT FormName,ItemName,OTHText FROM LangXlate WHERE AppName='***' and Comp_code =@CompCode";
                        GetfromDB(sql, comptable, new SQLiteParameter("@CompCode", compCode));
                        frmTable.Add("***" + compCode, comptable);
                    }
                    else comptable = frmTable["***" + compCode] as Hashtable;
                    if (comptable.ContainsKey(word.ToLower()))
                        return (string)comptable[word.ToLower()];

                }
                Hashtable compparent = new Hashtable();
                string sql2;
                if (!frmTable.ContainsKey("***"))
                {
                    if (langType.ToUpper() == "C") sql2 = "SELECT FormName,ItemName,CNText FROM LangXlate WHERE AppName='***' and Comp_code ='***'";
                    else sql2 = "SELECT FormName,ItemName,OTHText FROM LangXlate WHERE AppName='***' and Comp_code ='***'";
                    GetfromDB(sql2, compparent);
                    frmTable.Add("***", compparent);
                }
                else compparent = frmTable["***"] as Hashtable;
                if (compparent.ContainsKey(word.ToLower()))
                    return (string)compparent[word.ToLower()];
                else
                    return word;
            }
        }
        #endregion

        #region protected

        /// <summary>
        /// The first segment is the item name. A second segment comes back as " ;" plus that
        /// segment, and any segments after the second are dropped. Example: "Qty;pcs" gives "Qty"
        /// and " ;pcs"; "Qty" gives "Qty" and "". Null is treated as "".
        /// </summary>
        private void SplitCaption(string caption, out string itemName, out string rightText)
        {
            if (caption == null) caption = "";
            var strArray = caption.Split(';');
            itemName = strArray[0];
            if (strArray.Length == 1)
                rightText = "";
            else
                rightText = " ;" + strArray[1];
        }

        #endregion

        #region MessageBox

        #region Message
        /// <summary>
        /// Makes sure the Message table has a row for msgCode under company '***' or the current
        /// company. If neither exists, it inserts one under '***' with msgCode as both CnMsg and
        /// OthMsg, so the message shows its own code until edited. It runs on its own connection,
        /// so the insert does not depend on CloseDbConnect's commit or rollback. It runs on every
        /// XlateMessage call, including cache hits.
        /// </summary>
        private void InsertMessage(string msgCode)
        {
            bool dataFind = false;
            string sql = "SELECT CnMsg from Message where MsgID=@MsgID and comp_code in ('***',@CompCode);";
            SQLiteConnection dbConn = new SQLiteConnection(dbPath);
            try
            {
                SQLiteCommand cmd = new SQLiteCommand(sql, dbConn);
                dbConn.Open();

                SQLiteParameter param = cmd.CreateParameter();
                param.DbType = DbType.String;
                param.ParameterName = "@MsgID";
                param.Direction = ParameterDirection.Input;
                param.Value = msgCode;
                cmd.Parameters.Add(param);
                cmd.Parameters.Add("@CompCode", DbType.String).Value = compCode;

                var dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    dataFind = true;
                }
                dr.Close();
                dbConn.Close();
                if (!dataFind)
                {
                    // The four parameters are added in the column order COMP_CODE, MsgID, CnMsg,
                    // OthMsg.
                    sql = "insert into Message(COMP_CODE,MsgID,CnMsg,OthMsg) values(?,?,?,?);";
                    SQLiteCommand insertCmd = new SQLiteCommand(sql, dbConn);
                    dbConn.Open();
                    insertCmd.Parameters.Add("@Comp_code", DbType.String).Value = "***";
                    insertCmd.Parameters.Add("@MsgID1", DbType.String).Value = msgCode;
                    insertCmd.Parameters.Add("@MsgID2", DbType.String).Value = msgCode;
                    insertCmd.Parameters.Add("@MsgID3", DbType.String).Value = msgCode;
                    insertCmd.ExecuteNonQuery();
                    dbConn.Close();

                    //插入查询操作无需作事务处理
                }
            }
            finally
            {
                if (dbConn != null) dbConn.Dispose();
            }
        }

        /// <summary>
        /// Takes the text from msgHashtable or from the Message table, reading CnMsg for langType
        /// "C" and OthMsg otherwise. It then replaces %%1, %%2, … with the comma-separated parts of
        /// msgAdd, and an empty result falls back to msgCode. The cache holds the text before
        /// substitution, so calls with different msgAdd values share one entry.
        /// </summary>
        public string XlateMessage(string msgCode, string msgAdd)
        {
            InsertMessage(msgCode);
            char splitchar = ',';
            String[] added;
            var resultStr = string.Empty;
            msgAdd = msgAdd.Trim();
            var sql = string.Empty;
            if (msgHashtable.ContainsKey(msgCode))
            {
                resultStr = msgHashtable[msgCode].ToString();
            }
            else
            {
                //缓存中没有该消息，则从数据取出
                if (langType.ToUpper() == "C") sql = "SELECT CnMsg from Message where MsgID=@MsgID and comp_code in ('***',@CompCode);";
                else sql = "SELECT OthMsg from Message where MsgID=@MsgID and comp_code in ('***',@CompCode);";
                SQLiteConnection dbConn = new SQLiteConnection(dbPath);
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand(sql, dbConn);
                    SQLiteParameter param = cmd.CreateParameter();
                    param.ParameterName = "@MsgID";
                    param.DbType = DbType.String;
                    param.Direction = ParameterDirection.Input;
                    param.Value = msgCode;
                    cmd.Parameters.Add(param);
                    cmd.Parameters.Add("@CompCode", DbType.String).Value = compCode;
                    dbConn.Open();
                    var dr = cmd.ExecuteReader();
                    // When both a '***' row and a company row match, the last row read is kept.
                    // The query has no ORDER BY, so which row that is follows SQLite's row order.
                    while (dr.Read())
                    {
                        resultStr = dr.GetString(0);
                    }
                    dr.Close();
                    dbConn.Close();
                }
                finally
                {
                    if (dbConn != null) dbConn.Dispose();
                }

                // Empty results are cached too, so a code without text keeps falling back to
                // msgCode for the rest of the process.
                msgHashtable.Add(msgCode, resultStr);//加入缓存中备查
            }

            //substitute the obj by the added params.如果有替代的参数
            if (msgAdd != "")
            {
                // Example: text "Cannot open %%1 on %%2" with msgAdd "a.txt,Disk1" becomes "Cannot
                // open a.txt on Disk1". Parts are not trimmed, so "a.txt, Disk1" inserts " Disk1".
                // Placeholders beyond the number of parts stay in the text.
                added = msgAdd.Split(splitchar);
                for (int i = 1; i <= added.Length; i++)
                {
                    resultStr = resultStr.Replace("%%" + i, added[i - 1]);
                }
            }

            if (resultStr.Trim() == "") resultStr = msgCode;

            return resultStr;
        }


        #region Messagebox
        /// <summary>
        /// Msg messagebox
        /// </summary>
        /// <param name="msgCode"></param>
        /// <returns></returns>
        public DialogResult ShowMessage(string msgCode)
        {
             // The title goes through XlateWord with AppName in the form-name slot, so it resolves
             // against the form-level rows keyed by that name before the shared ones. This
             // overload trims the message; the other overloads do not.
             string Caption = XlateWord(AppName, msgTitle);
                  string msg = XlateMessage(msgCode, "").Trim();
            DialogResult result = DevExpress.XtraEditors.XtraMessageBox.Show(msg, Caption);
            return result;
        }

        public DialogResult ShowMessage(string msgCode, string msgAdd)
        {
             string Caption = XlateWord(AppName, msgTitle);
                  string msg = XlateMessage(msgCode, msgAdd);
           DialogResult result = DevExpress.XtraEditors.XtraMessageBox.Show(msg, Caption);
            return result;
        }

        public DialogResult ShowMessage(string msgCode, string msgAdd, string title, MessageBoxButtons buttonsType)
        {
             // The explicit title argument is translated in place of msgTitle; the rest follows
             // the same path as the other overloads.
             string Caption = XlateWord(AppName, title);
                  string msg = XlateMessage(msgCode, msgAdd);
            DialogResult result = DevExpress.XtraEditors.XtraMessageBox.Show(msg, Caption, buttonsType);
            return result;
        }

        public DialogResult ShowMessage(string msgCode, string msgAdd, string title, MessageBoxButtons buttonsType
           , MessageBoxIcon iconType)
        {
             string Caption = XlateWord(AppName, title);
                  string msg = XlateMessage(msgCode, msgAdd);
            DialogResult result = DevExpress.XtraEditors.XtraMessageBox.Show(msg, Caption, buttonsType, iconType);
            return result;
        }

        public DialogResult ShowMessage(string msgCode, string msgAdd, string title, MessageBoxButtons buttonsType
           , MessageBoxIcon iconType, MessageBoxDefaultButton btn)
        {
             // The default button is passed through unchanged; only the message and caption are
             // translated.
             string Caption = XlateWord(AppName, title);
                  string msg = XlateMessage(msgCode, msgAdd);
            DialogResult result = DevExpress.XtraEditors.XtraMessageBox.Show(msg, Caption, buttonsType, iconType, btn);
            return result;
        }

        public DialogResult ShowMessage(string msgCode, string msgAdd, MessageBoxButtons buttonsType)
        {
             string Caption = XlateWord(AppName, msgTitle);
                  string msg = XlateMessage(msgCode, msgAdd);
            DialogResult result = DevExpress.XtraEditors.XtraMessageBox.Show(msg, Caption, buttonsType);
            return result;
        }

        public DialogResult ShowMessage(string msgCode, string msgAdd, MessageBoxButtons buttonsType, MessageBoxIcon iconType)
        {
             string Caption = XlateWord(AppName, msgTitle);
                  string msg = XlateMessage(msgCode, msgAdd);
            DialogResult result = DevExpress.XtraEditors.XtraMessageBox.Show(msg, Caption, buttonsType, iconType);
            return result;
        }

        public DialogResult ShowMessage(IWin32Window owner, string msgCode, string msgAdd,
           MessageBoxButtons buttonsType, MessageBoxIcon iconType, MessageBoxDefaultButton defaultButton)
        {
             // The owner window is passed to the box, which is otherwise built the same way as the
             // overloads without an owner.
             string Caption = XlateWord(AppName, msgTitle);
                  string msg = XlateMessage(msgCode, msgAdd);
            DialogResult result = DevExpress.XtraEditors.XtraMessageBox.Show(owner, msg, Caption, buttonsType, iconType, defaultButton);
            return result;
        }

        public DialogResult ShowMessage(string msgCode, string msgAdd, MessageBoxButtons buttonsType, MessageBoxIcon iconType,
           MessageBoxDefaultButton defaultButton)
        {
             string Caption = XlateWord(AppName, msgTitle);
                  string msg = XlateMessage(msgCode, msgAdd);
            DialogResult result = DevExpress.XtraEditors.XtraMessageBox.Show(msg, Caption, buttonsType, iconType, defaultButton);
            return result;
        }
        #endregion
        #endregion
        #endregion
    }
}
