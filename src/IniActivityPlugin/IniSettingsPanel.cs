/*
 * Provides the settings panel for an INI activity. SetActivity copies the activity's file path,
 * read mode, name and section/key/variable rows into the controls. The list view then serves as
 * the working copy: the right-hand fields add or replace rows keyed by section plus key, and the
 * links delete rows or load them back for editing. SaveIniActivity, registered as the SaveActivity
 * delegate, writes everything back into the same activity. SetActivity must therefore run before
 * any save.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using litext;
using litsdk;

namespace IniActivityPlugin
{
    class IniSettingsPanel : ILitUI
    {
        //! 当前活动
        IniActivity iActivity;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblNotification1;
        private System.Windows.Forms.LinkLabel lblDelLine;
        private System.Windows.Forms.LinkLabel lblInsertVarName;
        private System.Windows.Forms.LinkLabel lblModifyLine;
        private System.Windows.Forms.ListView lvConfig;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.RadioButton rbConfig;
        private System.Windows.Forms.RadioButton rbIni;
        private System.Windows.Forms.TextBox tbIniFile;
        private System.Windows.Forms.Label lblType;
        private litsdk.SelectVarName tbSelectVarName;
        private System.Windows.Forms.TextBox tbKey_WriteValue;
        private System.Windows.Forms.TextBox tbSection_WriteValue;
        private System.Windows.Forms.Label lblVarName;
        private System.Windows.Forms.Label lbltbKey_WriteValue;
        private System.Windows.Forms.Label lbltbSection_WriteValue;
        private System.Windows.Forms.LinkLabel lblAutoChoiceIniFile;
        private System.Windows.Forms.Button btnWriteValue;
        private litsdk.InsertVarName tbInsertVarName;
        private System.Windows.Forms.LinkLabel lblBrowser;
        private litsdk.InsertVarName tbVarName_WriteText;
        private litsdk.InsertVarName tbVarName_WriteValue;

        public IniSettingsPanel()
        {
            InitializeComponent();

            // 变量选择框
            tbSelectVarName.ShowVarName(true, false, true, false);
            tbInsertVarName.ShowVarName(true, false, true, tbIniFile);
            tbVarName_WriteValue.ShowVarName(true, false, false, tbSection_WriteValue);
            tbVarName_WriteText.ShowVarName(true, false, false, tbKey_WriteValue);

            // Registers the save routine so that the list rows and fields are copied back into
            // iActivity.
            SaveActivity = new Action(SaveIniActivity);
        }

        public override void SetActivity(Activity act)
        {
            // The as cast yields null for any other activity type, and the next line then throws a
            // NullReferenceException.
            iActivity = act as IniActivity;
            tbIniFile.Text = iActivity.IniFile;
            // The two radio buttons are set from the one flag, so exactly one is checked;
            // SaveIniActivity reads only rbIni back.
            rbIni.Checked = iActivity.ReadIni;
            rbConfig.Checked = !iActivity.ReadIni;

            // 显示参数列表
            foreach (var item in iActivity.IniConfigs)
            {
                // Row layout is Text = section, SubItems[1] = key, SubItems[2] = variable;
                // bAdd_Click, lblModifyLine_Click and SaveIniActivity all index rows this way.
                var li = new ListViewItem(item.Section);

                lvConfig.Items.Add(li);
                li.SubItems.Add(item.Key);

                li.SubItems.Add(item.VarName);
            }

            // 显示动作名称
            tbActivityName.Text = iActivity.Name;
        }

        void lblAutoChoiceIniFile_Click(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // 将变量名插入到INI/配置文件名
            tbInsertVarName.ShowMenu();
        }

        // 添加按钮UI
        void bAdd_Click(object sender, EventArgs e)
        {
            // Section and key are trimmed but the variable name is taken as is, so " a " and "a"
            // count as the same section.
            IniConfig cfg = new IniConfig()
            {
                Section = tbSection_WriteValue.Text.Trim(),
                Key = tbKey_WriteValue.Text.Trim(),
                VarName = tbSelectVarName.VarName
            };

            // Each failed check throws to the catch below, which shows the message; the list is
            // left unchanged.
            try
            {
                // 配置节是否为空
                if (cfg.Section == "")
                {
                    throw new Exception("配置段名为空");
                }

                // 配置项是否为空
                if (cfg.Key == "")
                {
                    throw new Exception("配置项名称为空");
                }

                // 变量是否为空
                if (cfg.VarName == "")
                {
                    throw new Exception("变量名为空");
                }

                // Rows are matched on section and key with case-sensitive string equality. With
                // row (A, k, x), adding (A, k, y) changes the variable to y, while adding (A, j,
                // y) or (a, k, y) appends a new row.
                ListViewItem li = null;
                // 替代配置节
                // [1]遍历
                foreach (ListViewItem item in lvConfig.Items)
                {
                    // 如果名称一致，则替换
                    if (item.Text == cfg.Section && item.SubItems[1].Text == cfg.Key)
                    {
                        // 当前替代到该位置
                        li = item;
                        break;
                    }
                }

                // 没有相同的名称
                if (li == null) // 添加
                {
                    li = new ListViewItem(new string[] { cfg.Section, cfg.Key, cfg.VarName });
                    lvConfig.Items.Add(li);
                }
                else // 替代
                {
                    li.SubItems[2].Text = cfg.VarName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "提示");
            }
        }

        void lvConfig_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Delete and Properties are enabled only for a single selected row, matching the
            // handlers' use of SelectedItems[0].
            lblDelLine.Enabled = lblModifyLine.Enabled = lvConfig.SelectedItems.Count == 1;
        }

        // 插入New按钮UI
        void lblInsertVarName_Click(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Only the entry fields are cleared; the list is not touched.
            tbSection_WriteValue.Clear();
            tbKey_WriteValue.Clear();
            // 清除变量
            tbSelectVarName.VarName = "";
        }

        // 删除UI
        void lblDelLine_Click(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Guards the SelectedItems[0] access below when the link is clicked with nothing
            // selected.
            if (lvConfig.SelectedItems.Count <= 0)
            {
                return;
            }
            // 删除选中的列
            lvConfig.SelectedItems[0].Remove();
        }

        // 载入到属性配置UI
        void lblModifyLine_Click(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // 找到当前项
            if (lvConfig.SelectedItems.Count <= 0)
            {
                return;
            }

            // Loads the row into the entry fields; pressing Add without changing section or key
            // then replaces this row's variable.
            var li = lvConfig.SelectedItems[0];
            // 节名
            tbSection_WriteValue.Text = li.Text;
            // 键名
            tbKey_WriteValue.Text = li.SubItems[1].Text;
            // 变量
            tbSelectVarName.VarName = li.SubItems[2].Text;
        }

        // 添加双击功能
        void lvConfig_DoubleClick(object sender, EventArgs e)
        {
            // Both arguments are passed as null because lblModifyLine_Click never reads them.
            lblModifyLine_Click(null, null);
        }

        // 文件打开UI
        private void lbBrowser_Click(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "INI文件(*.ini)|*.ini";
            // A cancelled dialog leaves the current path unchanged.
            if (ofd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            // 完整的路径
            tbIniFile.Text = ofd.FileName;
        }

        // 释放指针
        protected override void Dispose(bool disposing)
        {
            // Owned components are disposed only on an explicit Dispose, not when called from a
            // finalizer.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        // UI初始化
        private void InitializeComponent()
        {
            #region
            this.lblNotification1 = new System.Windows.Forms.Label();
            this.lblType = new System.Windows.Forms.Label();
            this.tbIniFile = new System.Windows.Forms.TextBox();
            this.rbIni = new System.Windows.Forms.RadioButton();
            this.rbConfig = new System.Windows.Forms.RadioButton();
            this.lvConfig = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.lblModifyLine = new System.Windows.Forms.LinkLabel();
            this.lblDelLine = new System.Windows.Forms.LinkLabel();
            this.lblInsertVarName = new System.Windows.Forms.LinkLabel();
            this.tbSection_WriteValue = new System.Windows.Forms.TextBox();
            this.tbKey_WriteValue = new System.Windows.Forms.TextBox();
            this.tbSelectVarName = new litsdk.SelectVarName();
            this.lbltbSection_WriteValue = new System.Windows.Forms.Label();
            this.lbltbKey_WriteValue = new System.Windows.Forms.Label();
            this.lblVarName = new System.Windows.Forms.Label();
            this.lblAutoChoiceIniFile = new System.Windows.Forms.LinkLabel();
            this.btnWriteValue = new System.Windows.Forms.Button();
            this.lblBrowser = new System.Windows.Forms.LinkLabel();
            this.tbInsertVarName = new litsdk.InsertVarName();
            this.tbVarName_WriteValue = new litsdk.InsertVarName();
            this.tbVarName_WriteText = new litsdk.InsertVarName();
            ((System.ComponentModel.ISupportInitialize)(this.scActivityUI)).BeginInit();
            this.scActivityUI.Panel1.SuspendLayout();
            this.scActivityUI.Panel2.SuspendLayout();
            this.scActivityUI.SuspendLayout();
            this.SuspendLayout();
            // 
            // tbActivityName
            // 
            this.tbActivityName.TabIndex = 7;
            // 
            // 添加/删除控件
            // 
            this.scActivityUI.Panel1.Controls.Add(this.tbVarName_WriteText);
            this.scActivityUI.Panel1.Controls.Add(this.tbVarName_WriteValue);
            this.scActivityUI.Panel1.Controls.Add(this.tbInsertVarName);
            this.scActivityUI.Panel1.Controls.Add(this.lblBrowser);
            this.scActivityUI.Panel1.Controls.Add(this.btnWriteValue);
            this.scActivityUI.Panel1.Controls.Add(this.lblVarName);
            this.scActivityUI.Panel1.Controls.Add(this.lbltbKey_WriteValue);
            this.scActivityUI.Panel1.Controls.Add(this.lbltbSection_WriteValue);
            this.scActivityUI.Panel1.Controls.Add(this.tbSelectVarName);
            this.scActivityUI.Panel1.Controls.Add(this.tbKey_WriteValue);
            this.scActivityUI.Panel1.Controls.Add(this.tbSection_WriteValue);
            this.scActivityUI.Panel1.Controls.Add(this.lblAutoChoiceIniFile);
            this.scActivityUI.Panel1.Controls.Add(this.lblDelLine);
            this.scActivityUI.Panel1.Controls.Add(this.lblInsertVarName);
            this.scActivityUI.Panel1.Controls.Add(this.lblModifyLine);
            this.scActivityUI.Panel1.Controls.Add(this.lvConfig);
            this.scActivityUI.Panel1.Controls.Add(this.rbConfig);
            this.scActivityUI.Panel1.Controls.Add(this.rbIni);
            this.scActivityUI.Panel1.Controls.Add(this.tbIniFile);
            this.scActivityUI.Panel1.Controls.Add(this.lblType);
            this.scActivityUI.Panel1.Controls.Add(this.lblNotification1);
            // 
            // lblNotification1
            // 
            this.lblNotification1.AutoSize = true;
            this.lblNotification1.Location = new System.Drawing.Point(23, 18);
            this.lblNotification1.Name = "lblNotification1";
            this.lblNotification1.Size = new System.Drawing.Size(53, 12);
            this.lblNotification1.TabIndex = 0;
            this.lblNotification1.Text = "INI/配置";
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Location = new System.Drawing.Point(23, 52);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(53, 12);
            this.lblType.TabIndex = 0;
            this.lblType.Text = "操作";
            // 
            // tbIniFile
            // 
            this.tbIniFile.Location = new System.Drawing.Point(97, 14);
            this.tbIniFile.Name = "tbIniFile";
            this.tbIniFile.Size = new System.Drawing.Size(322, 21);
            this.tbIniFile.TabIndex = 0;
            // 
            // rbIni
            // 
            this.rbIni.AutoSize = true;
            this.rbIni.Location = new System.Drawing.Point(97, 49);
            this.rbIni.Name = "rbIni";
            this.rbIni.Size = new System.Drawing.Size(47, 16);
            this.rbIni.TabIndex = 1;
            this.rbIni.TabStop = true;
            this.rbIni.Text = "INI文件";
            this.rbIni.UseVisualStyleBackColor = true;
            // 
            // rbConfig
            // 
            this.rbConfig.AutoSize = true;
            this.rbConfig.Location = new System.Drawing.Point(166, 49);
            this.rbConfig.Name = "rbConfig";
            this.rbConfig.Size = new System.Drawing.Size(47, 16);
            this.rbConfig.TabIndex = 2;
            this.rbConfig.TabStop = true;
            this.rbConfig.Text = "加载配置";
            this.rbConfig.UseVisualStyleBackColor = true;
            // 
            // lvConfig
            // 
            this.lvConfig.Columns.AddRange(new ColumnHeader[] { this.columnHeader1, this.columnHeader3, this.columnHeader2 });
            this.lvConfig.FullRowSelect = true;
            this.lvConfig.HideSelection = false;
            this.lvConfig.Location = new System.Drawing.Point(97, 80);
            this.lvConfig.Name = "lvConfig";
            this.lvConfig.Size = new System.Drawing.Size(247, 93);
            this.lvConfig.TabIndex = 3;
            this.lvConfig.UseCompatibleStateImageBehavior = false;
            this.lvConfig.View = System.Windows.Forms.View.Details;
            this.lvConfig.SelectedIndexChanged += new System.EventHandler(this.lvConfig_SelectedIndexChanged);
            this.lvConfig.DoubleClick += new System.EventHandler(this.lvConfig_DoubleClick);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "配置段";
            this.columnHeader1.Width = 73;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "动作变量";
            this.columnHeader3.Width = 77;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "变量";
            this.columnHeader2.Width = 89;
            // 
            // lblModifyLine
            // 
            this.lblModifyLine.AutoSize = true;
            this.lblModifyLine.Location = new System.Drawing.Point(315, 189);
            this.lblModifyLine.Name = "lblModifyLine";
            this.lblModifyLine.Size = new System.Drawing.Size(29, 12);
            this.lblModifyLine.TabIndex = 4;
            this.lblModifyLine.TabStop = true;
            this.lblModifyLine.Text = "属性";
            this.lblModifyLine.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblModifyLine_Click);
            // 
            // lblDelLine
            // 
            this.lblDelLine.AutoSize = true;
            this.lblDelLine.Location = new System.Drawing.Point(95, 189);
            this.lblDelLine.Name = "lblDelLine";
            this.lblDelLine.Size = new System.Drawing.Size(29, 12);
            this.lblDelLine.TabIndex = 4;
            this.lblDelLine.TabStop = true;
            this.lblDelLine.Text = "删除";
            this.lblDelLine.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblDelLine_Click);
            // 
            // lblInsertVarName
            // 
            this.lblInsertVarName.AutoSize = true;
            this.lblInsertVarName.Location = new System.Drawing.Point(280, 189);
            this.lblInsertVarName.Name = "lblInsertVarName";
            this.lblInsertVarName.Size = new System.Drawing.Size(29, 12);
            this.lblInsertVarName.TabIndex = 4;
            this.lblInsertVarName.TabStop = true;
            this.lblInsertVarName.Text = "添加";
            this.lblInsertVarName.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblInsertVarName_Click);
            // 
            // tbSection_WriteValue
            // 
            this.tbSection_WriteValue.Location = new System.Drawing.Point(415, 82);
            this.tbSection_WriteValue.Name = "tbSection_WriteValue";
            this.tbSection_WriteValue.Size = new System.Drawing.Size(100, 21);
            this.tbSection_WriteValue.TabIndex = 3;
            // 
            // tbKey_WriteValue
            // 
            this.tbKey_WriteValue.Location = new System.Drawing.Point(415, 117);
            this.tbKey_WriteValue.Name = "tbKey_WriteValue";
            this.tbKey_WriteValue.Size = new System.Drawing.Size(100, 21);
            this.tbKey_WriteValue.TabIndex = 4;
            // 
            // tbSelectVarName
            // 
            this.tbSelectVarName.Location = new System.Drawing.Point(415, 150);
            this.tbSelectVarName.Name = "tbSelectVarName";
            this.tbSelectVarName.Size = new System.Drawing.Size(126, 23);
            this.tbSelectVarName.TabIndex = 5;
            this.tbSelectVarName.VarName = "";
            // 
            // lbltbSection_WriteValue
            // 
            this.lbltbSection_WriteValue.AutoSize = true;
            this.lbltbSection_WriteValue.Location = new System.Drawing.Point(366, 86);
            this.lbltbSection_WriteValue.Name = "lbltbSection_WriteValue";
            this.lbltbSection_WriteValue.Size = new System.Drawing.Size(41, 12);
            this.lbltbSection_WriteValue.TabIndex = 7;
            this.lbltbSection_WriteValue.Text = "配置段";
            // 
            // lbltbKey_WriteValue
            // 
            this.lbltbKey_WriteValue.AutoSize = true;
            this.lbltbKey_WriteValue.Location = new System.Drawing.Point(366, 123);
            this.lbltbKey_WriteValue.Name = "lbltbKey_WriteValue";
            this.lbltbKey_WriteValue.Size = new System.Drawing.Size(41, 12);
            this.lbltbKey_WriteValue.TabIndex = 7;
            this.lbltbKey_WriteValue.Text = "配置项";
            // 
            // lblVarName
            // 
            this.lblVarName.AutoSize = true;
            this.lblVarName.Location = new System.Drawing.Point(366, 154);
            this.lblVarName.Name = "lblVarName";
            this.lblVarName.Size = new System.Drawing.Size(41, 12);
            this.lblVarName.TabIndex = 7;
            this.lblVarName.Text = "变量";
            // 
            // lblAutoChoiceIniFile
            // 
            this.lblAutoChoiceIniFile.AutoSize = true;
            this.lblAutoChoiceIniFile.Location = new System.Drawing.Point(450, 18);
            this.lblAutoChoiceIniFile.Name = "lblAutoChoiceIniFile";
            this.lblAutoChoiceIniFile.Size = new System.Drawing.Size(65, 12);
            this.lblAutoChoiceIniFile.TabIndex = 4;
            this.lblAutoChoiceIniFile.TabStop = true;
            this.lblAutoChoiceIniFile.Text = "自动选择文件";
            this.lblAutoChoiceIniFile.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblAutoChoiceIniFile_Click);
            // 
            // btnWriteValue
            // 
            this.btnWriteValue.Location = new System.Drawing.Point(429, 184);
            this.btnWriteValue.Name = "btnWriteValue";
            this.btnWriteValue.Size = new System.Drawing.Size(75, 23);
            this.btnWriteValue.TabIndex = 6;
            this.btnWriteValue.Text = "添加";
            this.btnWriteValue.UseVisualStyleBackColor = true;
            this.btnWriteValue.Click += new System.EventHandler(this.bAdd_Click);
            // 
            // lblBrowser
            // 
            this.lblBrowser.AutoSize = true;
            this.lblBrowser.Location = new System.Drawing.Point(519, 18);
            this.lblBrowser.Name = "lblBrowser";
            this.lblBrowser.Size = new System.Drawing.Size(41, 12);
            this.lblBrowser.TabIndex = 15;
            this.lblBrowser.TabStop = true;
            this.lblBrowser.Text = "浏览文件...";
            this.lblBrowser.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lbBrowser_Click);
            // 
            // tbInsertVarName
            // 
            this.tbInsertVarName.Location = new System.Drawing.Point(426, 17);
            this.tbInsertVarName.Name = "tbInsertVarName";
            this.tbInsertVarName.Size = new System.Drawing.Size(16, 16);
            this.tbInsertVarName.TabIndex = 16;
            // 
            // tbVarName_WriteValue
            // 
            this.tbVarName_WriteValue.Location = new System.Drawing.Point(521, 85);
            this.tbVarName_WriteValue.Name = "tbVarName_WriteValue";
            this.tbVarName_WriteValue.Size = new System.Drawing.Size(16, 16);
            this.tbVarName_WriteValue.TabIndex = 17;
            // 
            // tbVarName_WriteText
            // 
            this.tbVarName_WriteText.Location = new System.Drawing.Point(521, 119);
            this.tbVarName_WriteText.Name = "tbVarName_WriteText";
            this.tbVarName_WriteText.Size = new System.Drawing.Size(16, 16);
            this.tbVarName_WriteText.TabIndex = 18;
            // 
            // IniSettingsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "IniSettingsPanel";
            this.scActivityUI.Panel1.ResumeLayout(false);
            this.scActivityUI.Panel1.PerformLayout();
            this.scActivityUI.Panel2.ResumeLayout(false);
            this.scActivityUI.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scActivityUI)).EndInit();
            this.scActivityUI.ResumeLayout(false);
            this.ResumeLayout(false);
            #endregion

        }

        // 活动保存UI
        private void SaveIniActivity()
        {
            // Name and path are trimmed; ReadIni is false whenever rbIni is unchecked.
            iActivity.Name = tbActivityName.Text.Trim();
            iActivity.IniFile = tbIniFile.Text.Trim();
            iActivity.ReadIni = rbIni.Checked;
            // 清空
            iActivity.IniConfigs.Clear();

            // 遍历
            foreach (ListViewItem li in lvConfig.Items)
            {

                // IniConfigs is rebuilt from the list rows in display order, so deleted rows
                // vanish and duplicates cannot appear, since bAdd_Click keeps section plus key
                // unique.
                var cfg = new IniConfig()
                {
                    Section = li.Text,
                    Key = li.SubItems[1].Text,
                    VarName = li.SubItems[2].Text
                };

                // 添加数据到节点中
                iActivity.IniConfigs.Add(cfg);
            }
        }
    }
}
