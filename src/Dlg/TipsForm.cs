/*
 * Subclasses pass the text through the protected constructor, which sets it after
 * InitializeComponent creates the label; Enter and Esc both press OK.
 */
namespace InterOpVALMEVIO.Dlg
{
    /// <summary>
    /// 一条提示和一个确定按钮的对话框，提示文字由子类给出
    /// </summary>
    public class TipsForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label labelTips;
        private System.Windows.Forms.Button OkBtn;

        protected TipsForm(string sTips)
        {
            InitializeComponent();
            this.labelTips.Text = sTips;
            this.Name = GetType().Name;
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
            // TipsForm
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
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "提示";
            this.ResumeLayout(false);
        }
    }
}
