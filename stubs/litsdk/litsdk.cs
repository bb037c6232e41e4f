/*
 * Stand-in for litsdk, the SDK of the host RPA designer. No registry serves it and it is the host's,
 * so this file writes only the members that litext calls, each doing its real work, so that the
 * plug-in builds, opens its screens and runs without the host.
 *
 * 宿主SDK litsdk 的替身：只有 litext 调用的成员。
 * 变量引用格式：{#变量名}，ActivityContext.ReplaceVar 把它换成变量的值（List 以逗号连接）。
 * ShowVarName 的前三个参数依次提供：String 变量、List 变量、Int 变量；
 * SelectVarName / SelectMultVarName 的第四个参数是宿主其他种类的变量（表格等），替身里没有这类变量，不提供任何变量；
 * InsertVarName 的第四个参数是插入变量引用的文本框。
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace litsdk
{
    public enum VariableType
    {
        Int,
        String,
        List
    }

    public class Variable
    {
        public string Name { get; set; }
        public VariableType VariableType { get; set; }
        public int IntValue { get; set; }
        public string StrValue { get; set; } = "";
        public List<string> ListValue { get; set; } = new List<string>();
    }

    public class ActivityContext
    {
        public List<Variable> Variables { get; set; } = new List<Variable>();

        //把 {#变量名} 换成变量的值
        public string ReplaceVar(string text)
        {
            foreach (Variable item in Variables)
            {
                string value = item.VariableType == VariableType.Int ? item.IntValue.ToString()
                    : item.VariableType == VariableType.List ? string.Join(",", item.ListValue) : item.StrValue;
                text = text.Replace("{#" + item.Name + "}", value);
            }
            return text;
        }
    }

    public enum ActivityGroup
    {
        Code
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityInfoAttribute : Attribute
    {
        public string Name { get; set; }
    }

    public abstract class Activity
    {
        public abstract string Name { get; set; }

        public abstract ActivityGroup Group { get; }

        public abstract void Execute(ActivityContext context);

        public abstract void Validate(ActivityContext context);

        public abstract void ShowConfig();

        //配置界面的测试按钮：在给定的上下文上运行动作
        public void TestExecute(ActivityContext context)
        {
            Execute(context);
        }
    }

    public abstract class ProcessActivity : Activity
    {
    }

    public static class API
    {
        private static readonly ActivityContext designContext = new ActivityContext();

        //设计器的上下文，每次都是同一个对象
        public static ActivityContext GetDesignActivityContext()
        {
            return designContext;
        }

        public static void WriteLog(string log)
        {
            Console.WriteLine(log);
        }

        //模态对话框：显示前 SetActivity，确定时 SaveActivity，取消时不保存
        public static void ShowConfigForm(Activity activity, ILitUI ui)
        {
            using (Form form = new Form())
            {
                Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
                Button btnOK = new Button { Text = "确定", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
                Button btnCancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
                buttons.Controls.Add(btnOK);
                buttons.Controls.Add(btnCancel);
                form.ClientSize = new Size(ui.Width, ui.Height + buttons.Height);
                ui.Dock = DockStyle.Fill;
                form.Controls.Add(ui);
                form.Controls.Add(buttons);
                form.Text = activity.Name;
                form.AcceptButton = btnOK;
                form.CancelButton = btnCancel;
                form.StartPosition = FormStartPosition.CenterScreen;
                ui.SetActivity(activity);
                if (form.ShowDialog() == DialogResult.OK)
                {
                    ui.SaveActivity?.Invoke();
                }
            }
        }

        //设计器上下文里按类型提供的变量名
        internal static List<string> OfferedVarNames(bool str, bool list, bool num)
        {
            return designContext.Variables.FindAll(f => (str && f.VariableType == VariableType.String)
                || (list && f.VariableType == VariableType.List)
                || (num && f.VariableType == VariableType.Int)).ConvertAll(f => f.Name);
        }
    }

    //每个配置界面的基类：Panel1 放动作自己的控件，Panel2 放动作名称
    public class ILitUI : UserControl
    {
        public SplitContainer scActivityUI;
        public TextBox tbActivityName;
        public Action SaveActivity;

        public ILitUI()
        {
            scActivityUI = new SplitContainer { Orientation = Orientation.Horizontal, FixedPanel = FixedPanel.Panel2, IsSplitterFixed = true, Size = new Size(600, 280) };
            tbActivityName = new TextBox { Location = new Point(106, 8), Size = new Size(307, 21) };
            Size = scActivityUI.Size;
            scActivityUI.Dock = DockStyle.Fill;
            Controls.Add(scActivityUI);
            scActivityUI.SplitterDistance = 235;
            scActivityUI.Panel2.Controls.Add(new Label { Text = "名称", AutoSize = true, Location = new Point(23, 12) });
            scActivityUI.Panel2.Controls.Add(tbActivityName);
        }

        public virtual void SetActivity(Activity activity)
        {
        }
    }

    //选择一个变量
    public class SelectVarName : UserControl
    {
        private readonly ComboBox cbVarName = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        private bool[] types = { true, true, true };

        public SelectVarName()
        {
            Controls.Add(cbVarName);
            cbVarName.DropDown += delegate { LoadVarNames(); };
        }

        public string VarName
        {
            get { return cbVarName.SelectedItem as string ?? ""; }
            set
            {
                if (!string.IsNullOrEmpty(value) && !cbVarName.Items.Contains(value))
                {
                    cbVarName.Items.Add(value);
                }
                cbVarName.SelectedItem = string.IsNullOrEmpty(value) ? null : value;
            }
        }

        public void ShowVarName(bool str, bool list, bool num, bool other)
        {
            types = new[] { str, list, num };
            LoadVarNames();
        }

        private void LoadVarNames()
        {
            string name = VarName;
            cbVarName.Items.Clear();
            cbVarName.Items.AddRange(API.OfferedVarNames(types[0], types[1], types[2]).ToArray());
            VarName = name;
        }
    }

    //勾选多个变量
    public class SelectMultVarName : UserControl
    {
        private readonly TextBox tbVarNames = new TextBox { Dock = DockStyle.Fill, ReadOnly = true };
        private readonly Button btnSelect = new Button { Text = "...", Dock = DockStyle.Right, Width = 30 };
        private readonly ContextMenuStrip menu = new ContextMenuStrip();
        private List<string> varNames = new List<string>();
        private bool[] types = { true, true, true };

        public SelectMultVarName()
        {
            Controls.Add(tbVarNames);
            Controls.Add(btnSelect);
            btnSelect.Click += delegate { ShowMenu(); };
        }

        public List<string> VarNames
        {
            get { return new List<string>(varNames); }
            set
            {
                varNames = value == null ? new List<string>() : new List<string>(value);
                tbVarNames.Text = string.Join(",", varNames);
            }
        }

        public void ShowVarName(bool str, bool list, bool num, bool other)
        {
            types = new[] { str, list, num };
        }

        private void ShowMenu()
        {
            menu.Items.Clear();
            foreach (string name in API.OfferedVarNames(types[0], types[1], types[2]))
            {
                ToolStripMenuItem item = new ToolStripMenuItem(name) { CheckOnClick = true, Checked = varNames.Contains(name) };
                item.CheckedChanged += delegate
                {
                    varNames.Remove(name);
                    if (item.Checked)
                    {
                        varNames.Add(name);
                    }
                    tbVarNames.Text = string.Join(",", varNames);
                };
                menu.Items.Add(item);
            }
            menu.Show(btnSelect, 0, btnSelect.Height);
        }
    }

    //小按钮：把所选变量的引用插入文本框
    public class InsertVarName : UserControl
    {
        private readonly Button btnInsert = new Button { Text = "+", Dock = DockStyle.Fill, FlatStyle = FlatStyle.Flat, Padding = Padding.Empty, Font = new Font(FontFamily.GenericSansSerif, 6F) };
        private readonly ContextMenuStrip menu = new ContextMenuStrip();
        private bool[] types = { true, true, true };
        private TextBox textBox;

        public InsertVarName()
        {
            Controls.Add(btnInsert);
            btnInsert.Click += delegate { ShowMenu(); };
        }

        public void ShowVarName(bool str, bool list, bool num, TextBox textBox)
        {
            types = new[] { str, list, num };
            this.textBox = textBox;
        }

        //在光标处插入文本
        private static void InsertTextBox(TextBox textBox, string text)
        {
            int start = textBox.SelectionStart;
            textBox.Text = textBox.Text.Insert(start, text);
            textBox.SelectionStart = start + text.Length;
        }

        //弹出变量菜单，所选变量的引用插入文本框
        public void ShowMenu()
        {
            menu.Items.Clear();
            foreach (string name in API.OfferedVarNames(types[0], types[1], types[2]))
            {
                menu.Items.Add(name, null, delegate { InsertTextBox(textBox, "{#" + name + "}"); });
            }
            menu.Show(btnInsert, 0, btnInsert.Height);
        }
    }
}
