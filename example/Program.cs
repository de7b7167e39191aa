/*
 * Seeds Language.db3 with the example's translations, builds a small form with a label, a button,
 * a list view and a main menu, and has WinTranslate translate it under the form name FrmExample
 * before running it. Seeding comes first so the rows are already in the table when the translator
 * reads them. The first command-line argument picks the language, or "E" when none is given, and
 * the button shows message EX001 with the user's name filled in.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;
using Pribetix.WinUI.Common;

namespace Pribetix.Example
{
    /// <summary>
    /// One form translated by WinTranslate. The language comes from the command line: "C" shows
    /// the Chinese texts, any other language the German ones.
    /// </summary>
    static class Program
    {
        const string App = "Example";
        const string FormName = "FrmExample";

        [STAThread]
        static void Main(string[] args)
        {
            AddTranslations();

            var form = new Form { Text = "Translation example", Width = 320, Height = 240 };
            var label = new Label { Text = "Hello", Left = 10, Top = 10 };
            var button = new Button { Text = "Greet", Left = 10, Top = 40 };
            var list = new ListView { View = View.Details, Left = 10, Top = 75, Width = 280 };
            list.Columns.Add("Name", 200);
            form.Controls.AddRange(new Control[] { label, button, list });
            form.Menu = new MainMenu(new[] { new MenuItem("File", new[] { new MenuItem("Exit", (s, e) => form.Close()) }) });

            // Notice is the message box title that AddTranslations stores with App as its form
            // name. "E" is not "C", so without an argument the German OthText column is read.
            var translate = new WinTranslate(App, "Notice", args.Length > 0 ? args[0] : "E", "01");
            // Called after every control and the menu are attached, so that all of them are
            // reached.
            translate.TranslateForm(FormName, form);
            // Fills %%1 of message EX001 with the user name, so for a user name u1 the German text
            // becomes "Hallo, u1!".
            button.Click += (s, e) => translate.ShowMessage("EX001", Environment.UserName);
            Application.Run(form);
        }

        /// <summary>
        /// Puts the translations of the form's texts, the message box title and one message into
        /// Language.db3 where they are missing.
        /// </summary>
        static void AddTranslations()
        {
            // Each row is a form name, the untranslated text that serves as the lookup key, the
            // Chinese text and the German text. The last row files the title Notice under App
            // instead of a form.
            var texts = new[,]
            {
                { FormName, "Translation example", "翻译示例", "Übersetzungsbeispiel" },
                { FormName, "Hello", "你好", "Hallo" },
                { FormName, "Greet", "问候", "Grüßen" },
                { FormName, "Name", "名称", "Name" },
                { FormName, "File", "文件", "Datei" },
                { FormName, "Exit", "退出", "Beenden" },
                { App, "Notice", "提示", "Hinweis" }
            };
            using (var conn = new SQLiteConnection("Data Source=" + Path.Combine(Application.StartupPath, "Language.db3")))
            {
                conn.Open();
                for (var i = 0; i < texts.GetLength(0); i++)
                {
                    // Company '***' with the existence check means a second run inserts nothing
                    // and keeps rows already in the table.
                    var cmd = new SQLiteCommand("insert into LangXlate(Comp_code,AppName,FormName,ItemName,CNText,OthText) " +
                        "select '***',@App,@Form,@Item,@Cn,@Oth where not exists (select 1 from LangXlate " +
                        "where Comp_code='***' and AppName=@App and FormName=@Form and ItemName=@Item)", conn);
                    cmd.Parameters.AddWithValue("@App", App);
                    cmd.Parameters.AddWithValue("@Form", texts[i, 0]);
                    cmd.Parameters.AddWithValue("@Item", texts[i, 1]);
                    cmd.Parameters.AddWithValue("@Cn", texts[i, 2]);
                    cmd.Parameters.AddWithValue("@Oth", texts[i, 3]);
                    cmd.ExecuteNonQuery();
                }
                // Unlike the text rows, a message is skipped when its MsgID exists under any
                // company code.
                var msg = new SQLiteCommand("insert into Message(COMP_CODE,MsgID,CnMsg,OthMsg) " +
                    "select '***',@Id,@Cn,@Oth where not exists (select 1 from Message where MsgID=@Id)", conn);
                msg.Parameters.AddWithValue("@Id", "EX001");
                msg.Parameters.AddWithValue("@Cn", "你好，%%1！");
                msg.Parameters.AddWithValue("@Oth", "Hallo, %%1!");
                msg.ExecuteNonQuery();
            }
        }
    }
}
