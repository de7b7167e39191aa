/*
 * Checks WinTranslate against a real Language.db3. The static constructor clears both tables once
 * and seeds them. The tests then translate forms, controls, grids, words and messages, and either
 * compare the results with the prefixed texts or count the rows the translator recorded. Rows for
 * one item are seeded at four levels (company plus app plus form, any company plus app plus form,
 * company alone, and neither), each with a different text, so the returned text shows which level
 * answered. Tests that may write new rows first close the constructor's transaction through
 * Closed.
 */
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using Pribetix.WinUI.Common;
using Xunit;

namespace Pribetix.Tests
{
    /// <summary>
    /// WinTranslate caches what it reads in static tables, so every row is put into the
    /// Language.db3 of the output folder before the first test, and each test has forms of its own.
    /// Language "C" reads CNText ("C-" + text), any other OthText ("T-" + text).
    /// </summary>
    public class WinTranslateTests
    {
        const string App = "App";
        const string Comp = "C01";

        static WinTranslateTests()
        {
            // xunit starts its first System.Threading.Timer as the program ends; under Mono that can
            // meet the runtime's shutdown and abort the run after every test passed. Start one now.
            Task.Delay(1).Wait();
            // Runs once, before the class is first used, so the counts asserted later start from
            // the rows seeded here plus whatever the tests record.
            Exec("delete from LangXlate; delete from Message;");
            foreach (var word in new[] { "Caption", "Label", "Split", "Group", "Check", "Uc", "Column", "Tool", "Tip",
                "Ribbon", "RibbonHint", "Menu", "SubMenu", "Ctx", "Bar", "BarHint", "Save" })
                Row("***", App, "FrmMain", word, word);
            foreach (var word in new[] { "Name", "Inner" }) Row("***", App, "FrmUc", word, word);
            Row("***", App, "FrmGrid", "Amount", "Amount");
            foreach (var word in new[] { "Col", "ComboText", "Item1", "ToolText", "ToolTipText", "CtxMenu", "CtxSub" })
                Row("***", App, "FrmSingle", word, word);
            Row("***", App, "FrmEdit", "Typed", "Typed");
            Row("***", App, "App", "Notice", "Notice");
            Row("***", App, "FrmLangC", "Hello", "Hello");
            Row("***", App, "FrmLangE", "Hello", "Hello");
            // For FrmLevels, "one" exists at all four levels, "two" from the second level down,
            // "three" from the third, and "four" only in the last. Each level stores L1 to L4 as
            // its text.
            Row(Comp, App, "FrmLevels", "one", "L1");
            foreach (var word in new[] { "one", "two" }) Row("***", App, "FrmLevels", word, "L2");
            foreach (var word in new[] { "one", "two", "three" }) Row(Comp, "***", "", word, "L3");
            foreach (var word in new[] { "one", "two", "three", "four", "Qty" }) Row("***", "***", "", word, "L4");
            // Eight positional values fill the two rows in order. M001 belongs to any company, and
            // M002 only to company C01, which is the company every WinTranslate here is given.
            Exec("insert into Message(COMP_CODE,MsgID,CnMsg,OthMsg) values(?,?,?,?),(?,?,?,?)",
                "***", "M001", "已存 %%1 / %%2", "Saved %%1 of %%2", Comp, "M002", "删除 %%1", "Delete %%1?");
        }

        [Fact]
        public void TranslateForm_TranslatesEveryPartAndRecordsUnknownTexts()
        {
            var form = new Form { Text = "Caption" };
            var label = new Label { Text = "Label", ContextMenu = new ContextMenu(new[] { new MenuItem("Ctx") }) };
            var split = new SplitContainerControl();
            split.Panel1.Controls.Add(new Label { Text = "Split" });
            var group = new GroupControl { Text = "Group" };
            group.Controls.Add(new CheckBox { Text = "Check" });
            var user = new UserControl();
            user.Controls.Add(new Button { Text = "Uc" });
            var panel = new Panel();
            // The part before the semicolon is looked up and the rest is kept, giving "T-Save ;F2"
            // with a space before the semicolon.
            panel.Controls.Add(new Button { Text = "Save;F2" });
            var list = new ListView();
            list.Columns.Add("Column");
            var tool = new ToolBar();
            tool.Buttons.Add(new ToolBarButton("Tool") { ToolTipText = "Tip" });
            var ribbon = new RibbonControl();
            ribbon.Items.Add(new BarButtonItem { Caption = "Ribbon", Hint = "RibbonHint" });
            var unknown = new Label { Text = "Unknown" };
            form.Controls.AddRange(new Control[] { label, split, group, user, panel, list, tool, ribbon, unknown });
            form.Menu = new MainMenu(new[] { new MenuItem("Menu", new[] { new MenuItem("SubMenu") }) });
            // The BarManager is not a control of the form; it is only placed in the same Container
            // as the form, and its items are still expected to be translated.
            var bars = new BarManager();
            bars.Items.Add(new BarButtonItem { Caption = "Bar", Hint = "BarHint" });
            var container = new Container();
            container.Add(form);
            container.Add(bars);

            new WinTranslate(App, "Notice", "E", Comp).TranslateForm("FrmMain", form);

            // The last expectation shows that a text without any row stays as it is.
            Assert.Equal(new[] { "T-Caption", "T-Label", "T-Ctx", "T-Split", "T-Group", "T-Check", "T-Uc", "T-Save ;F2",
                "T-Column", "T-Tool", "T-Tip", "T-Ribbon", "T-RibbonHint", "T-Menu", "T-SubMenu", "T-Bar", "T-BarHint", "Unknown" },
                new[] { form.Text, label.Text, label.ContextMenu.MenuItems[0].Text, split.Panel1.Controls[0].Text, group.Text,
                group.Controls[0].Text, user.Controls[0].Text, panel.Controls[0].Text, list.Columns[0].Text,
                tool.Buttons[0].Text, tool.Buttons[0].ToolTipText, ribbon.Items[0].Caption, ribbon.Items[0].Hint,
                form.Menu.MenuItems[0].Text, form.Menu.MenuItems[0].MenuItems[0].Text, bars.Items[0].Caption,
                bars.Items[0].Hint, unknown.Text });
            // An unknown text is recorded under company '***' and the given app and form, with the
            // text itself as both the Chinese and the other text.
            Assert.Equal(1L, Scalar("select count(*) from LangXlate where Comp_code='***' and AppName=? and FormName=?" +
                " and ItemName='Unknown' and CNText='Unknown' and OthText='Unknown'", App, "FrmMain"));
        }

        [Fact]
        public void TranslateForm_LeavesEditorsAlone()
        {
            var form = new Form();
            var label = new Label { Text = "Typed" };
            form.Controls.Add(label);
            var editors = new Control[] { new TextBox(), new ComboBox(), new TextEdit(), new MemoEdit(), new MemoExEdit(), new ComboBoxEdit() };
            foreach (var editor in editors)
            {
                editor.Text = "Typed";
                form.Controls.Add(editor);
            }

            new WinTranslate(App, "Notice", "E", Comp).TranslateForm("FrmEdit", form);

            Assert.Equal("T-Typed", label.Text);
            // Text typed into Windows Forms or DevExpress editors is kept, although the label with
            // the same text and a matching row is translated.
            Assert.All(editors, editor => Assert.Equal("Typed", editor.Text));
        }

        [Fact]
        public void TranslateForm_RecordsNothingWithInsertOff()
        {
            var form = new Form { Text = "NotRecorded" };
            // With isInsert false, the unknown form title must leave no row behind.
            var translate = new WinTranslate(App, "Notice", "E", Comp) { isInsert = false };

            translate.TranslateForm("FrmNoInsert", form);

            Assert.Equal(0L, Scalar("select count(*) from LangXlate where ItemName='NotRecorded'"));
        }

        [Fact]
        public void TranslateControl_TranslatesTheControlAndEverythingUnderIt()
        {
            var user = new UserControl();
            var panel = new Panel();
            panel.Controls.Add(new Label { Text = "Inner" });
            user.Controls.AddRange(new Control[] { new Label { Text = "Name" }, panel });
            var translate = new WinTranslate(App, "Notice", "E", Comp);

            translate.TranslateControl("FrmUc", user);
            translate.CloseDbConnect();

            Assert.Equal("T-Name", user.Controls[0].Text);
            Assert.Equal("T-Inner", panel.Controls[0].Text);
        }

        [Fact]
        public void TranslateGridControl_RecordsAndTranslatesCaptionsOrFieldNames()
        {
            var view = new GridView();
            view.Columns.Add(new GridColumn { Caption = "Amount", FieldName = "amt" });
            // A blank caption makes the field name Qty the lookup text. Qty has a row only at the
            // last level, so the caption becomes T-L4.
            view.Columns.Add(new GridColumn { Caption = " ", FieldName = "Qty" });
            var later = new GridView();
            later.Columns.Add(new GridColumn { Caption = "Amount" });
            var report = new GridView();
            report.Columns.Add(new GridColumn { Caption = "", FieldName = "Price" });
            var translate = new WinTranslate(App, "Notice", "E", Comp);

            translate.TranslateGridControl("FrmGrid", new GridControl { MainView = view });
            // The form translated between the two grids must still get its unknown title GridForm
            // recorded under App and FrmGrid, as the third assertion checks.
            translate.TranslateForm("FrmGrid", new Form { Text = "GridForm" });
            translate.TranslateGridControl("FrmGrid", new GridControl { MainView = later });
            // In this static report variant, with an empty caption and no row for Price, the
            // caption ends up as the field name.
            WinTranslate.TranslateRptGridControl(new GridControl { MainView = report }, "R1");

            Assert.Equal(new[] { "T-Amount", "T-L4", "T-Amount" }, view.Columns.Concat(later.Columns).Select(column => column.Caption));
            // Although Amount was translated from its FrmGrid row, the grid also records it once
            // at the level with no company, app or form.
            Assert.Equal(1L, Scalar("select count(*) from LangXlate where Comp_code='***' and AppName='***' and FormName='' and ItemName='Amount'"));
            Assert.Equal(1L, Scalar("select count(*) from LangXlate where AppName=? and FormName='FrmGrid' and ItemName='GridForm'", App));
            Assert.Equal("Price", report.Columns[0].Caption);
        }

        [Fact]
        public void SingleControls_AreTranslated()
        {
            var list = new ListView();
            list.Columns.Add("Col");
            var combo = new ComboBox { Text = "ComboText" };
            // Only the items with a row are translated; "Other" keeps its text.
            combo.Items.AddRange(new object[] { "Item1", "Other" });
            var tool = new ToolBar();
            tool.Buttons.Add(new ToolBarButton("ToolText") { ToolTipText = "ToolTipText" });
            var menu = new ContextMenu(new[] { new MenuItem("CtxMenu", new[] { new MenuItem("CtxSub") }) });
            var translate = new WinTranslate(App, "Notice", "E", Comp);

            translate.TranslateListView("FrmSingle", list);
            translate.TranslateComboBox("FrmSingle", combo);
            translate.TranslateToolBar("FrmSingle", tool);
            translate.TranslateContextMenu("FrmSingle", menu);
            translate.CloseDbConnect();

            Assert.Equal(new[] { "T-Col", "T-ComboText", "T-Item1", "Other", "T-ToolText", "T-ToolTipText", "T-CtxMenu", "T-CtxSub" },
                new[] { list.Columns[0].Text, combo.Text, combo.Items[0], combo.Items[1], tool.Buttons[0].Text,
                tool.Buttons[0].ToolTipText, menu.MenuItems[0].Text, menu.MenuItems[0].MenuItems[0].Text });
        }

        [Fact]
        public void XlateTextAndWord_TakeTheFirstOfFourLevels()
        {
            var translate = Closed("E");
            // Shows the matching rules: "One" matches the lowercase row, " three " is trimmed,
            // "two;tail" keeps its suffix after a space, and "five" and the empty text stay
            // unchanged.
            var texts = new[] { "One", "two;tail", " three ", "four", "five", "" };

            translate.XlateText("FrmLevels", texts);

            Assert.Equal(new[] { "T-L1", "T-L2 ;tail", "T-L3", "T-L4", "five", "" }, texts);
            Assert.Equal(new[] { "T-L1", "T-L2", "T-L3", "T-L4", "five" },
                new[] { "one", "two", "three", "four", "five" }.Select(word => translate.XlateWord("FrmLevels", word)));
        }

        [Fact]
        public void Language_C_ReadsChineseAndAnyOtherReadsOtherText()
        {
            // Separate form names keep the two translators from sharing cached results.
            var chinese = Closed("C");
            var other = Closed("E");

            Assert.Equal("C-Hello", chinese.XlateWord("FrmLangC", "Hello"));
            Assert.Equal("T-Hello", other.XlateWord("FrmLangE", "Hello"));
        }

        [Fact]
        public void XlateMessage_FillsTheParametersOfTheCompanysMessage()
        {
            var translate = Closed("E");

            // "3,5" is split at the comma into %%1 and %%2. " Tom " is trimmed before filling
            // M002, which only company C01 has.
            Assert.Equal("Saved 3 of 5", translate.XlateMessage("M001", "3,5"));
            Assert.Equal("Delete Tom?", translate.XlateMessage("M002", " Tom "));
        }

        [Fact]
        public void XlateMessage_RegistersAnUnknownCode()
        {
            var translate = Closed("E");

            // An unknown code comes back unchanged and is stored under company '***' with the code
            // as both texts.
            Assert.Equal("M404", translate.XlateMessage("M404", ""));
            Assert.Equal(1L, Scalar("select count(*) from Message where COMP_CODE='***' and MsgID='M404' and CnMsg='M404' and OthMsg='M404'"));
        }

        [Fact]
        public void ShowMessage_ShowsTheTranslatedMessageAndReturnsTheButton()
        {
            var translate = Closed("E");
            string caption = null;
            // The timer ticks on this thread while the modal message box runs its message loop.
            // The first tick that finds open forms reads their caption, answers each with No and
            // stops the timer.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                foreach (var box in Application.OpenForms.Cast<Form>().ToList())
                {
                    caption = box.Text;
                    box.DialogResult = DialogResult.No;
                    timer.Stop();
                }
            };
            timer.Start();

            var result = translate.ShowMessage("M001", "1,2", MessageBoxButtons.YesNo);

            timer.Dispose();
            Assert.Equal(DialogResult.No, result);
            // The title key Notice is translated through its row with App as both app and form
            // name.
            Assert.Equal("T-Notice", caption);
        }

        /// <summary>
        /// A WinTranslate whose constructor transaction is already closed, so that its own writes
        /// (new message codes) do not wait for that transaction's lock.
        /// </summary>
        static WinTranslate Closed(string langType)
        {
            var translate = new WinTranslate(App, "Notice", langType, Comp);
            translate.CloseDbConnect();
            return translate;
        }

        static void Row(string comp, string app, string form, string item, string text)
        {
            Exec("insert into LangXlate(Comp_code,AppName,FormName,ItemName,CNText,OthText) values(?,?,?,?,?,?)",
                comp, app, form, item, "C-" + text, "T-" + text);
        }

        static void Exec(string sql, params object[] values)
        {
            // Reuses Scalar and drops its result.
            Scalar(sql, values);
        }

        static object Scalar(string sql, params object[] values)
        {
            // Each call opens and closes its own connection, so no state is held between calls.
            using (var conn = new SQLiteConnection("Data Source=" + Path.Combine(Application.StartupPath, "Language.db3")))
            using (var cmd = new SQLiteCommand(sql, conn))
            {
                // Parameters are unnamed and bind to the ? marks in the order the values are
                // given.
                foreach (var value in values) cmd.Parameters.Add(new SQLiteParameter { Value = value });
                conn.Open();
                // count(*) comes back as a long, hence the 1L and 0L in the assertions.
                return cmd.ExecuteScalar();
            }
        }
    }
}
