/*
 * Tests IniActivity on temp files: reading into each variable type, writing with other lines
 * preserved and missing sections created, path validation, and the settings panel round trip.
 * NewContext gives four variables, with dir holding the temp file's folder so paths can use a
 * variable reference.
 */
using IniActivityPlugin;
using litsdk;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace litext.Tests
{
    public class IniActivityTests
    {
        private static ActivityContext NewContext(string file)
        {
            return new ActivityContext
            {
                Variables =
                {
                    new Variable { Name = "dir", VariableType = VariableType.String, StrValue = Path.GetDirectoryName(file) },
                    new Variable { Name = "s", VariableType = VariableType.String, StrValue = "new" },
                    new Variable { Name = "n", VariableType = VariableType.Int, IntValue = 7 },
                    new Variable { Name = "l", VariableType = VariableType.List, ListValue = { "a", "b" } }
                }
            };
        }

        [Fact]
        public void Read_IntoStringIntAndList_AndMissingKeyThrows()
        {
            // GetTempFileName creates an empty file with a unique name, which is then overwritten.
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "[db]", "name = main", "port=5432", "", "[Hosts]", "list=h1,h2" });
            ActivityContext context = NewContext(file);
            // The path only opens if Execute first resolves the "{#dir}" reference.
            IniActivity activity = new IniActivity { IniFile = "{#dir}" + Path.DirectorySeparatorChar + Path.GetFileName(file) };
            activity.IniConfigs.Add(new IniConfig { Section = "db", Key = "name", VarName = "s" });
            // "PORT" against "port=5432" and "hosts" against "[Hosts]" test case-insensitive
            // matching; "name = main" tests trimming.
            activity.IniConfigs.Add(new IniConfig { Section = "db", Key = "PORT", VarName = "n" });
            activity.IniConfigs.Add(new IniConfig { Section = "hosts", Key = "list", VarName = "l" });
            activity.Validate(context);
            activity.Execute(context);
            Assert.Equal("main", context.Variables[1].StrValue);
            Assert.Equal(5432, context.Variables[2].IntValue);
            Assert.Equal(new[] { "h1", "h2" }, context.Variables[3].ListValue);

            // Section "[Hosts]" has no "name" key, so the fourth row must throw after the first
            // three read again.
            activity.IniConfigs.Add(new IniConfig { Section = "hosts", Key = "name", VarName = "s" });
            Assert.Throws<Exception>(() => activity.Execute(context));
            File.Delete(file);
        }

        [Fact]
        public void Write_KeepsOtherLines_AndCreatesAMissingFile()
        {
            string file = Path.GetTempFileName();
            // Expected: the comment before the first section stays, "name=old" is replaced in
            // place, "port=7" goes after "user=root" and before the blank line, and "[added]" with
            // its key goes at the end.
            File.WriteAllLines(file, new[] { "; comment", "[db]", "name=old", "user=root", "", "[other]", "keep=1" });
            IniActivity activity = new IniActivity { IniFile = file, ReadIni = false };
            activity.IniConfigs.Add(new IniConfig { Section = "db", Key = "name", VarName = "s" });
            activity.IniConfigs.Add(new IniConfig { Section = "db", Key = "port", VarName = "n" });
            activity.IniConfigs.Add(new IniConfig { Section = "added", Key = "list", VarName = "l" });
            activity.Execute(NewContext(file));
            Assert.Equal(new[] { "; comment", "[db]", "name=new", "user=root", "port=7", "", "[other]", "keep=1", "[added]", "list=a,b" }, File.ReadAllLines(file));

            File.Delete(file);
            // With the file gone, writing starts empty: "[db]" is appended, then "name=new" and
            // "port=7" go at the list end, where FindKey stops, then "[added]" and "list=a,b".
            activity.Execute(NewContext(file));
            Assert.Equal(new[] { "[db]", "name=new", "port=7", "[added]", "list=a,b" }, File.ReadAllLines(file));
            File.Delete(file);
        }

        [Fact]
        public void Validate_EmptyPath_Throws()
        {
            Exception ex = Assert.Throws<Exception>(() => new IniActivity().Validate(new ActivityContext()));
            Assert.Equal("INI文件路径为空", ex.Message);
        }

        [Fact]
        public void Panel_KeepsFileOperationAndRows()
        {
            IniActivity activity = new IniActivity { Name = "ini", IniFile = "a.ini", ReadIni = true };
            activity.IniConfigs.Add(new IniConfig { Section = "db", Key = "name", VarName = "s" });
            using (IniSettingsPanel panel = new IniSettingsPanel())
            {
                // SetActivity followed by SaveActivity must give back the same name, path, mode
                // and rows.
                panel.SetActivity(activity);
                //“自动选择文件”只弹出变量菜单，不改文件路径
                LinkLabel link = panel.scActivityUI.Panel1.Controls.OfType<LinkLabel>().Single(f => f.Text == "自动选择文件");
                // The protected OnLinkClicked raises LinkClicked as a real click would, without
                // the panel being shown.
                typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                panel.SaveActivity();
            }
            Assert.Equal("ini", activity.Name);
            Assert.Equal("a.ini", activity.IniFile);
            Assert.True(activity.ReadIni);
            // Assert.Single fails if saving dropped or duplicated rows.
            IniConfig row = Assert.Single(activity.IniConfigs);
            Assert.Equal(new[] { "db", "name", "s" }, new[] { row.Section, row.Key, row.VarName });
        }
    }
}
