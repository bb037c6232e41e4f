/*
 * Runs the PHP and Python interpreters found on the machine against scripts written into their
 * script folders, and checks error output, validation and the Python editor. FromTemplate builds a
 * script from a resource template, and AssertChangesIntStringAndList runs one with a short and a
 * 31,000-character string, expecting n+1, s+"!" and l plus "c". Without an interpreter, Validate
 * throws and these tests fail.
 */
using litext.Properties;
using litsdk;
using PythonActivityUi;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace litext.Tests
{
    public class ScriptActivityTests
    {
        //用模板新建脚本，把标出的位置换成 code
        private static string FromTemplate(string dir, string file, string template, string code)
        {
            // The whole template line holding the marker text is replaced; First throws if no line
            // has it.
            string marker = template.Split('\n').First(f => f.Contains("在这里编写代码"));
            File.WriteAllText(dir + file, template.Replace(marker, code), Encoding.UTF8);
            return file;
        }

        //短的变量放在参数里，长的经临时文件传递；脚本在等待结束时不能卡住
        private static void AssertChangesIntStringAndList(Action<ActivityContext> execute)
        {
            // The first string checks that non-ASCII text, spaces, '&' and '+' survive the round
            // trip.
            foreach (string text in new[] { "中文 a&b+c", new string('x', 31000) })
            {
                ActivityContext context = new ActivityContext
                {
                    Variables =
                    {
                        new Variable { Name = "n", VariableType = VariableType.Int, IntValue = 5 },
                        new Variable { Name = "s", VariableType = VariableType.String, StrValue = text },
                        new Variable { Name = "l", VariableType = VariableType.List, ListValue = { "a", "b" } }
                    }
                };
                // Wait returns false after 60 seconds, turning a hung script into a failed
                // assertion instead of a stuck run.
                Assert.True(Task.Run(() => execute(context)).Wait(60000), "脚本运行没有结束");
                // 5 + 1 = 6, the text plus "!", and "c" appended to ["a","b"].
                Assert.Equal(6, context.Variables[0].IntValue);
                Assert.Equal(text + "!", context.Variables[1].StrValue);
                Assert.Equal(new[] { "a", "b", "c" }, context.Variables[2].ListValue);
            }
        }

        [Fact]
        public void Php_ScriptFromTemplate_ChangesIntStringAndList()
        {
            PHPActivity activity = new PHPActivity { VarList = { "n", "s", "l" } };
            activity.PhpFile = FromTemplate(PHPActivity.PHPDir, "test_change.php", Resource.PhpText, "$variables['n'] += 1; $variables['s'] .= '!'; $variables['l'][] = 'c';");
            AssertChangesIntStringAndList(context =>
            {
                activity.Validate(context);
                activity.Execute(context);
            });
        }

        [Fact]
        public void Php_OutputThatIsNotJson_ThrowsWithTheOutput()
        {
            // No VarList is set; the script prints plain text, which must appear in the exception
            // message.
            File.WriteAllText(PHPActivity.PHPDir + "test_bad.php", "<?php echo 'no json here';");
            Exception ex = Assert.Throws<Exception>(() => new PHPActivity { PhpFile = "test_bad.php" }.Execute(new ActivityContext()));
            Assert.Contains("no json here", ex.Message);
        }

        [Fact]
        public void Php_ValidateWithoutFile_Throws()
        {
            // This needs a PHP interpreter to be found; otherwise Validate reports the interpreter
            // first and the assertion fails.
            Exception ex = Assert.Throws<Exception>(() => new PHPActivity().Validate(new ActivityContext()));
            Assert.Equal("请选择PHP文件", ex.Message);
        }

        [Fact]
        public void Python_ScriptFromTemplate_ChangesIntStringAndList()
        {
            PythonActivity activity = new PythonActivity { VarList = { "n", "s", "l" } };
            // The script writes 100,000 characters to stderr before changing variables; with the
            // timeout, this checks that the run finishes even with that much error output.
            activity.PyFile = FromTemplate(PythonActivity.PythonDir, "test_change.py", Resource.python, "sys.stderr.write('x' * 100000); variables['n'] += 1; variables['s'] += '!'; variables['l'].append('c')");
            AssertChangesIntStringAndList(context =>
            {
                activity.Validate(context);
                activity.Execute(context);
            });
        }

        [Fact]
        public void PythonEditor_KeepsFileVariablesAndName()
        {
            // test_editor.py exists, and the other two are removed so their later appearance shows
            // the editor noticed them; File.Delete does not throw on a missing file.
            string dir = PythonActivity.PythonDir;
            File.WriteAllText(dir + "test_editor.py", "");
            File.Delete(dir + "test_editor2.py");
            File.Delete(dir + "test_editor3.py");
            PythonActivity activity = new PythonActivity { PyFile = "test_editor.py", VarList = { "n", "l" }, Name = "py" };
            using (PythonActivityEditor editor = new PythonActivityEditor())
            {
                //界面还没有句柄时新建脚本，监视线程不能出错，之后新建的脚本仍进入列表
                File.WriteAllText(dir + "test_editor2.py", "");
                // The pause gives the watcher time to see test_editor2.py before the window handle
                // exists.
                Thread.Sleep(1000);
                // Reading Handle forces the window handle to be created.
                IntPtr handle = editor.Handle;
                File.WriteAllText(dir + "test_editor3.py", "");
                ComboBox files = editor.scActivityUI.Panel1.Controls.OfType<ComboBox>().Single();
                // This polls for up to 100 × 50 ms = 5 s, with DoEvents running messages posted to
                // the UI thread so the list can update.
                for (int i = 0; i < 100 && !files.Items.Contains("test_editor3.py"); i++)
                {
                    Thread.Sleep(50);
                    Application.DoEvents();
                }
                Assert.Contains("test_editor3.py", files.Items.Cast<string>());
                editor.SetActivity(activity);
                // SaveActivity must keep the file, the variable list and the name that SetActivity
                // loaded.
                editor.SaveActivity();
            }
            Assert.Equal("test_editor.py", activity.PyFile);
            Assert.Equal(new[] { "n", "l" }, activity.VarList);
            Assert.Equal("py", activity.Name);
        }
    }
}
