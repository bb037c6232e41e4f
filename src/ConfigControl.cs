/*
 * Edits a C# code activity: SetActivity copies its name and code into the text boxes and keeps the
 * activity, and SaveCodeActivity, stored in SaveActivity, writes them back. SetActivity must run
 * first, since saving uses that activity.
 */
using litsdk;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace litext
{
    //C#代码动作的配置界面
    internal class ConfigControl : ILitUI
    {
        private CSharpActivity activity;

        private Label lblCode;

        private TextBox tbCode;

        public ConfigControl()
        {
            InitializeComponent();
            SaveActivity = new Action(SaveCodeActivity);
        }

        public override void SetActivity(Activity act)
        {
            activity = act as CSharpActivity;
            tbActivityName.Text = activity.Name;
            tbCode.Text = activity.Code;
        }

        private void SaveCodeActivity()
        {
            activity.Name = tbActivityName.Text;
            activity.Code = tbCode.Text;
        }

        /// <summary>
        /// The code label and box go into scActivityUI.Panel1 of the base control, so they sit
        /// above the name row.
        /// </summary>
        private void InitializeComponent()
        {
            lblCode = new Label();
            tbCode = new TextBox();
            scActivityUI.Panel1.SuspendLayout();
            SuspendLayout();
            scActivityUI.Panel1.Controls.Add(tbCode);
            scActivityUI.Panel1.Controls.Add(lblCode);
            lblCode.AutoSize = true;
            lblCode.Location = new Point(23, 8);
            lblCode.Name = "lblCode";
            lblCode.Text = "C#代码（变量 context，变量引用会先被替换）：";
            tbCode.AcceptsReturn = true;
            tbCode.AcceptsTab = true;
            tbCode.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tbCode.Font = new Font(FontFamily.GenericMonospace, 9F);
            tbCode.Location = new Point(23, 28);
            tbCode.Multiline = true;
            tbCode.Name = "tbCode";
            tbCode.ScrollBars = ScrollBars.Both;
            tbCode.Size = new Size(554, 200);
            tbCode.WordWrap = false;
            Name = "ConfigControl";
            scActivityUI.Panel1.ResumeLayout(false);
            scActivityUI.Panel1.PerformLayout();
            ResumeLayout(false);
        }
    }
}
