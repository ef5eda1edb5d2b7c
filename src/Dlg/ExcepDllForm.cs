namespace InterOpVALMEVIO.Dlg
{
    /// <summary>
    /// 找不到转换库时的提示
    /// </summary>
    public class ExcepDllForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label labelTips;
        private System.Windows.Forms.Button OkBtn;

        public ExcepDllForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.labelTips = new System.Windows.Forms.Label();
            this.OkBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelTips
            // 
            this.labelTips.Location = new System.Drawing.Point(16, 16);
            this.labelTips.Name = "labelTips";
            this.labelTips.Size = new System.Drawing.Size(300, 40);
            this.labelTips.TabIndex = 0;
            this.labelTips.Text = "找不到转换所需的动态库，请检查安装目录下的转换组件是否完整。";
            // 
            // OkBtn
            // 
            this.OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkBtn.Location = new System.Drawing.Point(229, 68);
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.Size = new System.Drawing.Size(87, 28);
            this.OkBtn.TabIndex = 1;
            this.OkBtn.Text = "确定";
            this.OkBtn.UseVisualStyleBackColor = true;
            // 
            // ExcepDllForm
            // 
            this.AcceptButton = this.OkBtn;
            this.CancelButton = this.OkBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(332, 108);
            this.Controls.Add(this.labelTips);
            this.Controls.Add(this.OkBtn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExcepDllForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "提示";
            this.ResumeLayout(false);
        }
    }
}
