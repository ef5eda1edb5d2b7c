/*
 * Shows DataHelper's report list in a read-only grid and lets the user save it as CSV. The
 * constructor binds the list, renames the generated columns and sizes them as shares of the grid
 * width. It then reparents the window to Utility.MainWindowHandle and starts a 40 ms repaint
 * timer. Closing re-shows the button that was passed in.
 */
using InterOpVALMEVIO.CreateProject;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace InterOpVALMEVIO.Dlg
{
    /// <summary>
    /// 导入报告类
    /// </summary>
    public class ReporterForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// This is the list returned by DataHelper. It is bound to the grid and passed by ref to
        /// CsvFileUtility.Save.
        /// </summary>
        private System.Collections.ArrayList m_dataList;
        /// <summary>
        /// The caller's button, shown again in FormClosing.
        /// </summary>
        private System.Windows.Forms.Button m_showBtn;
        private System.Windows.Forms.DataGridView reportDataView;
        private System.Windows.Forms.Button OkBtn;
        private System.Windows.Forms.SaveFileDialog saveCsvDlg;
        private System.Windows.Forms.Button saveCsvBtn;
        private System.Windows.Forms.Timer freshTimmer;
        private System.ComponentModel.IContainer components = null;


        [DllImport("user32.dll", EntryPoint = "SetParent")]
        public static extern IntPtr SetParent(IntPtr childPtr, IntPtr parentPtr);

        /// <summary>
        /// Columns are looked up by name after binding, so the list items must expose members with
        /// these exact names. A grid width of 544 gives length 543 and widths of 81, 108, 81, 190
        /// and 81, which add up to 541.
        /// </summary>
        public ReporterForm(ref System.Windows.Forms.Button btn)
        {
            m_showBtn = btn;
            m_dataList = DataHelper.GetInstance().GetReportList();

            InitializeComponent();

            SetStyle(ControlStyles.AllPaintingInWmPaint
                      | ControlStyles.OptimizedDoubleBuffer, true); //避免闪烁

            reportDataView.DataSource = m_dataList;

            int length = reportDataView.Width - 1;

            reportDataView.Columns["m_sCategoryName"].HeaderText = "构件类别";
            reportDataView.Columns["m_sCategoryName"].Width = length * 15 / 100;

            reportDataView.Columns["m_sTypeName"].HeaderText = "构件类型";
            reportDataView.Columns["m_sTypeName"].Width = length * 20 / 100;

            reportDataView.Columns["m_sStoreyName"].HeaderText = "楼层";
            reportDataView.Columns["m_sStoreyName"].Width = length * 15 / 100;


            reportDataView.Columns["m_sReason"].HeaderText = "原因类型";
            reportDataView.Columns["m_sReason"].Width = length * 35 / 100;

            reportDataView.Columns["m_nId"].HeaderText = "ID";
            reportDataView.Columns["m_nId"].ToolTipText = "Bimmake ID";
            reportDataView.Columns["m_nId"].Width = length * 15 / 100;

            //将窗口嵌入revit主窗口
            SetParent(this.Handle, Utility.MainWindowHandle);

            // Tick only repaints the form. The OK and Save handlers stop the timer before closing.
            freshTimmer.Start();
        }

        /// <summary>
        /// The form closes whether the save succeeds, fails or the dialog is cancelled. A message
        /// appears only when a path was chosen.
        /// </summary>
        private void saveCsvBtn_Click(object sender, EventArgs e)
        {
            saveCsvDlg.Filter = "CSV 文件 (*.csv) | *.csv";
            if (saveCsvDlg.ShowDialog() == DialogResult.OK)
            {
                string sPath = saveCsvDlg.FileName.ToString();
                string sPrompt = "保存失败。";
                if (CsvFileUtility.Save(ref m_dataList, sPath))
                {
                    sPrompt = "保存成功";
                }
                System.Windows.Forms.MessageBox.Show(sPrompt, "提示", System.Windows.Forms.MessageBoxButtons.OK);
            }

            freshTimmer.Stop();

            this.Close();
        }

        private void OkBtn_Click(object sender, EventArgs e)
        {
            freshTimmer.Stop();

            this.Close();
        }

        /// <summary>
        /// 关闭窗体后按钮重新显示
        /// </summary>
        private void ReporterForm_FormClosing
        (
            object sender,
            FormClosingEventArgs e
        )
        {
            // Runs on every close path, including the title-bar close button.
            m_showBtn.Show();
        }

        private void freshTimmer_Tick(object sender, EventArgs e)
        {
            Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// AcceptButton is the save button and CancelButton is OK, so Enter saves and Esc closes.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle headerCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle defaultCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle rowHeaderCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            this.reportDataView = new System.Windows.Forms.DataGridView();
            this.OkBtn = new System.Windows.Forms.Button();
            this.saveCsvBtn = new System.Windows.Forms.Button();
            this.saveCsvDlg = new System.Windows.Forms.SaveFileDialog();
            this.freshTimmer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.reportDataView)).BeginInit();
            this.SuspendLayout();
            // 
            // reportDataView
            // 
            this.reportDataView.BackgroundColor = System.Drawing.SystemColors.Control;
            headerCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            headerCellStyle.BackColor = System.Drawing.SystemColors.Control;
            headerCellStyle.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            headerCellStyle.ForeColor = System.Drawing.SystemColors.WindowText;
            headerCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            headerCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            headerCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.reportDataView.ColumnHeadersDefaultCellStyle = headerCellStyle;
            this.reportDataView.ColumnHeadersHeight = 24;
            defaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            defaultCellStyle.BackColor = System.Drawing.SystemColors.Window;
            defaultCellStyle.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            defaultCellStyle.ForeColor = System.Drawing.SystemColors.ControlText;
            defaultCellStyle.Padding = new System.Windows.Forms.Padding(6, 0, 0, 0);
            defaultCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            defaultCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            defaultCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.reportDataView.DefaultCellStyle = defaultCellStyle;
            this.reportDataView.Location = new System.Drawing.Point(0, 0);
            this.reportDataView.Name = "reportDataView";
            rowHeaderCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            rowHeaderCellStyle.BackColor = System.Drawing.SystemColors.Control;
            rowHeaderCellStyle.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            rowHeaderCellStyle.ForeColor = System.Drawing.SystemColors.WindowText;
            rowHeaderCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            rowHeaderCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            rowHeaderCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.reportDataView.RowHeadersDefaultCellStyle = rowHeaderCellStyle;
            this.reportDataView.RowHeadersVisible = false;
            this.reportDataView.RowTemplate.Height = 23;
            this.reportDataView.RowTemplate.ReadOnly = true;
            this.reportDataView.Size = new System.Drawing.Size(544, 320);
            this.reportDataView.TabIndex = 0;
            // 
            // OkBtn
            // 
            this.OkBtn.AutoSize = true;
            this.OkBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.OkBtn.Location = new System.Drawing.Point(445, 326);
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.Size = new System.Drawing.Size(87, 28);
            this.OkBtn.TabIndex = 1;
            this.OkBtn.Text = "确定";
            this.OkBtn.UseVisualStyleBackColor = true;
            this.OkBtn.Click += new System.EventHandler(this.OkBtn_Click);
            // 
            // saveCsvBtn
            // 
            this.saveCsvBtn.AutoSize = true;
            this.saveCsvBtn.Location = new System.Drawing.Point(348, 326);
            this.saveCsvBtn.Name = "saveCsvBtn";
            this.saveCsvBtn.Size = new System.Drawing.Size(87, 28);
            this.saveCsvBtn.TabIndex = 1;
            this.saveCsvBtn.Text = "保存";
            this.saveCsvBtn.UseVisualStyleBackColor = true;
            this.saveCsvBtn.Click += new System.EventHandler(this.saveCsvBtn_Click);
            // 
            // saveCsvDlg
            // 
            this.saveCsvDlg.AddExtension = false;
            this.saveCsvDlg.DefaultExt = "csv";
            this.saveCsvDlg.FileName = "BimMakeExport.csv";
            this.saveCsvDlg.Title = "保存CSV文件";
            // 
            // freshTimmer
            // 
            this.freshTimmer.Interval = 40;
            this.freshTimmer.Tick += new System.EventHandler(this.freshTimmer_Tick);
            // 
            // ReporterForm
            // 
            this.AcceptButton = this.saveCsvBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.OkBtn;
            this.ClientSize = new System.Drawing.Size(544, 362);
            this.Controls.Add(this.reportDataView);
            this.Controls.Add(this.OkBtn);
            this.Controls.Add(this.saveCsvBtn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ReporterForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "导入报告";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ReporterForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.reportDataView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

}
