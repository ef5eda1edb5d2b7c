/*
 * Shows fixed text only; the answer comes back solely as the DialogResult of OK or Cancel, which
 * Enter and Esc also give.
 */
namespace InterOpVALMEVIO.Dlg
{
    /// <summary>
    /// 导入项目前提示将转换全部族
    /// </summary>
    public class ConvertAllFamilyDlg : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label labelTips;
        private System.Windows.Forms.Button OkBtn;
        private System.Windows.Forms.Button CancelBtn;

        public ConvertAllFamilyDlg()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.labelTips = new System.Windows.Forms.Label();
            this.OkBtn = new System.Windows.Forms.Button();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelTips
            // 
            this.labelTips.Location = new System.Drawing.Point(16, 16);
            this.labelTips.Name = "labelTips";
            this.labelTips.Size = new System.Drawing.Size(300, 40);
            this.labelTips.TabIndex = 0;
            this.labelTips.Text = "将转换文件中的全部族，转换时间可能较长。是否继续？";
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
            // ConvertAllFamilyDlg
            // 
            this.AcceptButton = this.OkBtn;
            this.CancelButton = this.CancelBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(332, 108);
            this.Controls.Add(this.labelTips);
            this.Controls.Add(this.OkBtn);
            this.Controls.Add(this.CancelBtn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConvertAllFamilyDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "提示";
            this.ResumeLayout(false);
        }
    }
}
