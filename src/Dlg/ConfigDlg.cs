/*
 * Binds four checkboxes to the shared ConvertConfig instance. The constructor calls Init and
 * copies the import and export flags into the boxes, and the OK handler copies them back and calls
 * Save. Both sides go through GetInstance, so OK changes that same object in place as well as the
 * file. Closing is left to the buttons' DialogResult values, and AcceptButton and CancelButton map
 * Enter and Esc to them.
 */
using System;
using System.Windows.Forms;

namespace InterOpVALMEVIO.Dlg
{
    /// <summary>
    /// 配置对话框: shows the settings that ConvertConfig can write back. OK sets them and saves
    /// InterOpRevitConfig.xml; Cancel leaves the file and the loaded settings unchanged.
    /// </summary>
    public class ConfigDlg : System.Windows.Forms.Form
    {
        private System.Windows.Forms.GroupBox groupFrom;
        private System.Windows.Forms.GroupBox groupTo;
        private System.Windows.Forms.CheckBox chkFromHoldDimension;
        private System.Windows.Forms.CheckBox chkFromOnlyGeometry;
        private System.Windows.Forms.CheckBox chkToHoldDimension;
        private System.Windows.Forms.CheckBox chkToOnlyGeometry;
        private System.Windows.Forms.Button OkBtn;
        private System.Windows.Forms.Button CancelBtn;
        private System.ComponentModel.IContainer components = null;

        public ConfigDlg()
        {
            InitializeComponent();

            // 读取配置文件
            ConvertConfig config = ConvertConfig.GetInstance();
            config.Init();
            this.chkFromHoldDimension.Checked = config.FromVALMEVIO.HoldDimension;
            this.chkFromOnlyGeometry.Checked = config.FromVALMEVIO.OnlyConvertGeometry;
            this.chkToHoldDimension.Checked = config.ToVALMEVIO.HoldDimension;
            this.chkToOnlyGeometry.Checked = config.ToVALMEVIO.OnlyConvertGeometry;
        }

        /// <summary>
        /// Cancel has no Click handler, so the instance is changed only when OK is pressed.
        /// </summary>
        private void OkBtn_Click(object sender, EventArgs e)
        {
            // 保存配置; the button's DialogResult then closes the dialog.
            ConvertConfig config = ConvertConfig.GetInstance();
            config.FromVALMEVIO.HoldDimension = this.chkFromHoldDimension.Checked;
            config.FromVALMEVIO.OnlyConvertGeometry = this.chkFromOnlyGeometry.Checked;
            config.ToVALMEVIO.HoldDimension = this.chkToHoldDimension.Checked;
            config.ToVALMEVIO.OnlyConvertGeometry = this.chkToOnlyGeometry.Checked;
            // Save comes after all four assignments, so the file receives every flag of this
            // dialog together.
            config.Save();
        }

        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so it stays null; the base call still
            // disposes the child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.groupFrom = new System.Windows.Forms.GroupBox();
            this.groupTo = new System.Windows.Forms.GroupBox();
            this.chkFromHoldDimension = new System.Windows.Forms.CheckBox();
            this.chkFromOnlyGeometry = new System.Windows.Forms.CheckBox();
            this.chkToHoldDimension = new System.Windows.Forms.CheckBox();
            this.chkToOnlyGeometry = new System.Windows.Forms.CheckBox();
            this.OkBtn = new System.Windows.Forms.Button();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.groupFrom.SuspendLayout();
            this.groupTo.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupFrom
            // 
            this.groupFrom.Controls.Add(this.chkFromHoldDimension);
            this.groupFrom.Controls.Add(this.chkFromOnlyGeometry);
            this.groupFrom.Location = new System.Drawing.Point(12, 12);
            this.groupFrom.Name = "groupFrom";
            this.groupFrom.Size = new System.Drawing.Size(260, 70);
            this.groupFrom.TabIndex = 0;
            this.groupFrom.TabStop = false;
            this.groupFrom.Text = "导入";
            // 
            // chkFromHoldDimension
            // 
            this.chkFromHoldDimension.AutoSize = true;
            this.chkFromHoldDimension.Location = new System.Drawing.Point(16, 20);
            this.chkFromHoldDimension.Name = "chkFromHoldDimension";
            this.chkFromHoldDimension.TabIndex = 0;
            this.chkFromHoldDimension.Text = "保持尺寸信息";
            this.chkFromHoldDimension.UseVisualStyleBackColor = true;
            // 
            // chkFromOnlyGeometry
            // 
            this.chkFromOnlyGeometry.AutoSize = true;
            this.chkFromOnlyGeometry.Location = new System.Drawing.Point(16, 44);
            this.chkFromOnlyGeometry.Name = "chkFromOnlyGeometry";
            this.chkFromOnlyGeometry.TabIndex = 1;
            this.chkFromOnlyGeometry.Text = "只转换构件几何信息";
            this.chkFromOnlyGeometry.UseVisualStyleBackColor = true;
            // 
            // groupTo
            // 
            this.groupTo.Controls.Add(this.chkToHoldDimension);
            this.groupTo.Controls.Add(this.chkToOnlyGeometry);
            this.groupTo.Location = new System.Drawing.Point(12, 92);
            this.groupTo.Name = "groupTo";
            this.groupTo.Size = new System.Drawing.Size(260, 70);
            this.groupTo.TabIndex = 1;
            this.groupTo.TabStop = false;
            this.groupTo.Text = "导出";
            // 
            // chkToHoldDimension
            // 
            this.chkToHoldDimension.AutoSize = true;
            this.chkToHoldDimension.Location = new System.Drawing.Point(16, 20);
            this.chkToHoldDimension.Name = "chkToHoldDimension";
            this.chkToHoldDimension.TabIndex = 0;
            this.chkToHoldDimension.Text = "保持尺寸信息";
            this.chkToHoldDimension.UseVisualStyleBackColor = true;
            // 
            // chkToOnlyGeometry
            // 
            this.chkToOnlyGeometry.AutoSize = true;
            this.chkToOnlyGeometry.Location = new System.Drawing.Point(16, 44);
            this.chkToOnlyGeometry.Name = "chkToOnlyGeometry";
            this.chkToOnlyGeometry.TabIndex = 1;
            this.chkToOnlyGeometry.Text = "只转换构件几何信息";
            this.chkToOnlyGeometry.UseVisualStyleBackColor = true;
            // 
            // OkBtn
            // 
            this.OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkBtn.Location = new System.Drawing.Point(104, 174);
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.Size = new System.Drawing.Size(80, 26);
            this.OkBtn.TabIndex = 2;
            this.OkBtn.Text = "确定";
            this.OkBtn.UseVisualStyleBackColor = true;
            this.OkBtn.Click += new System.EventHandler(this.OkBtn_Click);
            // 
            // CancelBtn
            // 
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelBtn.Location = new System.Drawing.Point(192, 174);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(80, 26);
            this.CancelBtn.TabIndex = 3;
            this.CancelBtn.Text = "取消";
            this.CancelBtn.UseVisualStyleBackColor = true;
            // 
            // ConfigDlg
            // 
            this.AcceptButton = this.OkBtn;
            this.CancelButton = this.CancelBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 212);
            this.Controls.Add(this.groupFrom);
            this.Controls.Add(this.groupTo);
            this.Controls.Add(this.OkBtn);
            this.Controls.Add(this.CancelBtn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "配置";
            this.groupFrom.ResumeLayout(false);
            this.groupFrom.PerformLayout();
            this.groupTo.ResumeLayout(false);
            this.groupTo.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
