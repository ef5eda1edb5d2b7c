/*
 * Offers one checkbox, checked by default, whose state the caller reads through
 * IsHoldDimensionChecked after closing; nothing is stored here, so each new dialog starts checked
 * again.
 */
namespace InterOpVALMEVIO.Dlg
{
    /// <summary>
    /// 导出族前的设置
    /// </summary>
    public class ConvertFamilyToValmevioConfigDlg : System.Windows.Forms.Form
    {
        private System.Windows.Forms.CheckBox checkBoxHoldDimension;
        private System.Windows.Forms.Button OkBtn;
        private System.Windows.Forms.Button CancelBtn;

        public ConvertFamilyToValmevioConfigDlg()
        {
            InitializeComponent();
        }

        public bool IsHoldDimensionChecked()
        {
            return checkBoxHoldDimension.Checked;
        }

        private void InitializeComponent()
        {
            this.checkBoxHoldDimension = new System.Windows.Forms.CheckBox();
            this.OkBtn = new System.Windows.Forms.Button();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // checkBoxHoldDimension
            // 
            this.checkBoxHoldDimension.AutoSize = true;
            this.checkBoxHoldDimension.Checked = true;
            this.checkBoxHoldDimension.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxHoldDimension.Location = new System.Drawing.Point(18, 24);
            this.checkBoxHoldDimension.Name = "checkBoxHoldDimension";
            this.checkBoxHoldDimension.TabIndex = 0;
            this.checkBoxHoldDimension.Text = "保持尺寸信息不变";
            this.checkBoxHoldDimension.UseVisualStyleBackColor = true;
            // 
            // OkBtn
            // 
            this.OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkBtn.Location = new System.Drawing.Point(136, 68);
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.Size = new System.Drawing.Size(87, 28);
            this.OkBtn.TabIndex = 1;
            this.OkBtn.Text = "确定";
            this.OkBtn.UseVisualStyleBackColor = true;
            // 
            // CancelBtn
            // 
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelBtn.Location = new System.Drawing.Point(229, 68);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(87, 28);
            this.CancelBtn.TabIndex = 2;
            this.CancelBtn.Text = "取消";
            this.CancelBtn.UseVisualStyleBackColor = true;
            // 
            // ConvertFamilyToValmevioConfigDlg
            // 
            this.AcceptButton = this.OkBtn;
            this.CancelButton = this.CancelBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(332, 108);
            this.Controls.Add(this.checkBoxHoldDimension);
            this.Controls.Add(this.OkBtn);
            this.Controls.Add(this.CancelBtn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConvertFamilyToValmevioConfigDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "导出设置";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
