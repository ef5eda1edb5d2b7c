/*
 * Shows a single shared progress window for a long conversion and reports its outcome. Callers get
 * the window from GetProgressFormInstance, pick a layout with SetMode1 or SetMode2, set bar ranges
 * with SetUIInfo4Total and SetUIInfo4Category, and then step the bars with IncrementTotal and
 * IncrementCategory. setFinishState fills both bars and enables the buttons. The report button
 * opens ReporterForm over DataHelper's report list. The caller's work runs on the UI thread, so
 * each update calls Application.DoEvents, and a 40 ms timer repaints the form so it stays drawn
 * between updates.
 */
using InterOpVALMEVIO.CreateProject;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace InterOpVALMEVIO.Dlg
{
    /// <summary>
    /// 进度表
    /// </summary>
    public class ProgressForm : System.Windows.Forms.Form
    {
        private const int times = 30;
        private System.Windows.Forms.ProgressBar childProgressBar;
        private System.Windows.Forms.ProgressBar totalProgressBar;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelTotalProcess;
        private System.Windows.Forms.Label labelProcess;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.TextBox textBox4Report;
        private System.Windows.Forms.Button viewReporter;
        private System.Windows.Forms.Button OkBtn;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label labelRatio;
        private System.Windows.Forms.Label labelTotalRatio;
        private System.Windows.Forms.Label labelTips4Trans;
        private System.Windows.Forms.Timer freshTimmer;
        private System.ComponentModel.IContainer components = null;
        string _formatTotal;
        string _formatCategory;

        [DllImport("user32.dll", EntryPoint = "UpdateWindow")]
        public static extern bool UpdateWindow(IntPtr hWnd);


        [DllImport("user32.dll", EntryPoint = "SetCursorPos")]
        public static extern bool SetCursorPos(int x, int y);


        /// <summary>
        /// The first call creates the form with the caption. Later calls return that same form and
        /// replace its caption only when one is passed. Closing the form does not reset the static
        /// field; only ReleaseProgressFormInstance does.
        /// </summary>
        public static ProgressForm GetProgressFormInstance(string sCaption = null)
        {
            if (gProgressFormSingle == null)
            {
                gProgressFormSingle = new ProgressForm(sCaption);

                return gProgressFormSingle;
            }
            else
            {
                if (sCaption != null)
                {
                    gProgressFormSingle.Text = sCaption;
                }

                return gProgressFormSingle;
            }
        }

        //释放单件
        public static void ReleaseProgressFormInstance()
        {
            // Only drops the shared reference. The form itself is neither closed nor disposed
            // here.
            gProgressFormSingle = null;
        }
        //memory for single
        private static ProgressForm gProgressFormSingle = null;

        /// <summary>
        /// SetMode1 sets this to true and SetMode2 sets it to false. setFinishState reads it to
        /// choose between appending a parse message and changing the conversion widgets.
        /// </summary>
        private bool m_bInterpretDataProcess = false;

        /// <summary>
        /// The form starts hidden, and the repaint timer runs from construction. It only appears
        /// once SetMode1 or SetMode2 calls Show.
        /// </summary>
        public ProgressForm(string caption)
        {
            InitializeComponent();
            SetStyle(ControlStyles.AllPaintingInWmPaint
                       | ControlStyles.OptimizedDoubleBuffer, true); //避免闪烁

            this.Load += new System.EventHandler(ProgressForm_Load);

            this.Text = caption;

            this.Hide();

            freshTimmer.Start();
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// 解决闪烁
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams p = base.CreateParams;
                // Adds one extended-style bit to the parameters the window handle is created with,
                // so it takes effect when the handle is first built.
                p.ExStyle |= 0x02000000;
                return p;
            }
        }

        private string sFile = String.Empty;

        public string SFile
        {
            get { return sFile; }
            set { sFile = value; }
        }

        /// <summary>
        /// Reading or writing replaces the whole report text. Setting it raises TextChanged, which
        /// scrolls the box to the end.
        /// </summary>
        public string SText
        {
            get { return this.textBox4Report.Text; }
            set { this.textBox4Report.Text = value; }
        }



        /// <summary>
        /// Layout with only the total bar: the category bar and both percentage labels are hidden.
        /// Both buttons are shown but stay disabled until setFinishState runs.
        /// </summary>
        public void SetMode1()
        {
            this.labelTips4Trans.Visible = true;
            this.labelTotalProcess.Visible = true;
            this.labelProcess.Visible = false;
            this.labelTotalRatio.Visible = false;
            this.labelRatio.Visible = false;
            this.childProgressBar.Visible = false;
            this.totalProgressBar.Visible = true;
            this.textBox4Report.Visible = true;
            this.viewReporter.Visible = true;
            this.OkBtn.Visible = true;
            this.viewReporter.Enabled = false;
            this.OkBtn.Enabled = false;
            m_bInterpretDataProcess = true;

            this.Show();
            Application.DoEvents();
        }

        /// <summary>
        /// Layout with both bars and both percentage labels. The labels are cleared so nothing is
        /// shown before the first increment.
        /// </summary>
        public void SetMode2()
        {
            this.labelTips4Trans.Visible = true;
            this.labelTotalProcess.Visible = true;
            this.labelProcess.Visible = true;
            this.labelTotalRatio.Visible = true;
            this.labelRatio.Visible = true;
            this.labelTotalRatio.Text = "";
            this.labelRatio.Text = "";
            this.childProgressBar.Visible = true;
            this.totalProgressBar.Visible = true;
            this.textBox4Report.Visible = true;
            this.viewReporter.Visible = true;
            this.OkBtn.Visible = true;
            this.viewReporter.Enabled = false; //在完成时再启用
            this.OkBtn.Enabled = false;
            this.m_bInterpretDataProcess = false;

            this.Show();
            Application.DoEvents();
        }

        /// <summary>
        /// Every append reassigns Text and fires this handler. Moving the caret to the end and
        /// scrolling to it keeps the latest line in view.
        /// </summary>
        private void textBox1_TextChanged(object sender, System.EventArgs e)
        {
            //文本自动拉到末端
            this.textBox4Report.SelectionStart = this.textBox4Report.Text.Length;
            this.textBox4Report.SelectionLength = 0;
            this.textBox4Report.ScrollToCaret();
        }

        private void ProgressForm_Load(object sender, System.EventArgs e)
        {
            //使之在屏幕中心显示
            SetDialogLocation();
        }

        /// <summary>
        /// Runs in Load, so it replaces the position the designer's StartPosition chose. It centres
        /// against the primary screen's working-area Right and Bottom. For example, a 1920 by 1040
        /// area and a 452 by 377 form give (734, 331).
        /// </summary>
        private void SetDialogLocation()
        {
            int x = (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Right - this.Width) / 2;
            int y = (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom - this.Height) / 2;
            System.Drawing.Point p = new System.Drawing.Point(x, y);

            this.Location = p;
        }

        /// <summary>
        /// Starts the delegate asynchronously with the file name, then animates the total bar on
        /// the calling thread while it runs. Each step sleeps twice for 100 ms, so one sweep from 0
        /// to 100 takes about 20 seconds. After the work finishes it waits one more second and
        /// returns the delegate's string from EndInvoke.
        /// </summary>
        public string updateStatusWhileNotComplete(string sFileName, MethodDelegate delgt)
        {
            IAsyncResult ar = delgt.BeginInvoke(sFileName, null, null);

            string s = "解析数据中";
            this.labelTotalProcess.Text = s;
            this.textBox4Report.Text = "开始转换" + sFileName;
            this.textBox4Report.Text += Environment.NewLine;
            // 初始化进度条的值和步长
            this.totalProgressBar.Minimum = 0;
            this.totalProgressBar.Maximum = 100;

            // Completion is checked only after a full sweep, so a short task still waits until the
            // current sweep ends.
            while (!ar.IsCompleted)
            {
                this.totalProgressBar.Value = 0;
                while (this.totalProgressBar.Value < this.totalProgressBar.Maximum)
                {
                    System.Threading.Thread.Sleep(100);
                    this.totalProgressBar.Value++;
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
            }

            this.labelTotalProcess.Text = s + "完毕";
            this.textBox4Report.Text += sFileName + "数据解析完成";


            Application.DoEvents();

            System.Threading.Thread.Sleep(1000);

            // The delegate's return value comes back here, and any exception the delegate threw is
            // rethrown here.
            String sResult = delgt.EndInvoke(ar);

            return sResult;
        }


        /// <summary>
        /// A count below 1 is ignored and the previous range stays. The format is saved for
        /// IncrementCategory. The label shows the format with 0 filled in, or the window caption
        /// when the format is null.
        /// </summary>
        public void SetUIInfo4Category(string format, int count)
        {
            if (count < 1)
            { return; }

            _formatCategory = format;
            labelProcess.Text = (format == null) ? this.Text : String.Format(format, 0);
            childProgressBar.Minimum = 0;
            childProgressBar.Maximum = count;
            childProgressBar.Value = 0;

            Application.DoEvents();
        }


        /// <summary>
        /// Same rules as SetUIInfo4Category, applied to the total bar and its label.
        /// </summary>
        public void SetUIInfo4Total(string format, int count)
        {
            if (count < 1)
            { return; }

            _formatTotal = format;
            labelTotalProcess.Text = (format == null) ? this.Text : String.Format(format, 0);
            totalProgressBar.Minimum = 0;
            totalProgressBar.Maximum = count;
            totalProgressBar.Value = 0;

            Application.DoEvents();
        }


        /// <summary>
        /// Does nothing until a range of at least 1 is set. There is no cap at Maximum, so callers
        /// must not step more times than the count they set. For example, 3 of 8 shows (int)(100 *
        /// 0.375) = 37%.
        /// </summary>
        public void IncrementCategory()
        {
            int nCate = childProgressBar.Maximum;

            if (nCate < 1)
            { return; }

            childProgressBar.Value++;


            if (_formatCategory != null)
            {
                // Here the saved format is joined into the text as is; only SetUIInfo4Category
                // fills in its placeholder.
                labelProcess.Text = "正在" + _formatCategory + "第" + childProgressBar.Value.ToString() + "个";
                labelRatio.Text = string.Format("{0}%", (int)(100 * ((float)childProgressBar.Value / (float)childProgressBar.Maximum)));

                // When the last item is reached, one summary line with the count is appended to
                // the report.
                if (nCate == childProgressBar.Value)
                {
                    textBox4Report.Text += _formatCategory + Utility.VALMEVIO_TR("完毕.转换总数:") + nCate.ToString();
                    textBox4Report.Text += Environment.NewLine;
                }
            }

            Application.DoEvents();
        }

        //increase total progress bar.
        public void IncrementTotal()
        {
            // The value stops at Maximum, so extra calls only refresh the label. The label shows
            // the raw saved format. For example, 2 of 3 shows 66%.
            if (totalProgressBar.Maximum < 1)
            { return; }


            if (totalProgressBar.Value < totalProgressBar.Maximum)
            {
                totalProgressBar.Value++;
            }


            if (_formatTotal != null)
            {
                labelTotalProcess.Text = _formatTotal;
                labelTotalRatio.Text = string.Format("{0}%", (int)(100 * ((float)totalProgressBar.Value / (float)totalProgressBar.Maximum)));
            }

            Application.DoEvents();
        }


        /// <summary>
        /// Converted instances are the sum of the ConvertId and ConvertGeoId counts from the
        /// DataHelper singleton. Refresh draws the summary before the ID map file is written to the
        /// log folder.
        /// </summary>
        public void AppendConvertInfo()
        {
            textBox4Report.Text += Environment.NewLine;
            textBox4Report.Text += Utility.VALMEVIO_TR("项目转换完成。");
            textBox4Report.Text += Environment.NewLine;
            int nSome = DataHelper.GetInstance().ConvertId.Count + DataHelper.GetInstance().ConvertGeoId.Count;
            textBox4Report.Text += string.Format(Utility.VALMEVIO_TR("转换实例总数: {0}"), nSome);
            textBox4Report.Text += Environment.NewLine;


            textBox4Report.Text += string.Format(Utility.VALMEVIO_TR("只能以形体方式转换的实例总数: {0}"), DataHelper.GetInstance().ConvertGeoId.Count);
            textBox4Report.Text += Environment.NewLine;


            textBox4Report.Text += string.Format(Utility.VALMEVIO_TR("转换失败后以形体方式转换的实例总数: {0}"), DataHelper.GetInstance().ConvertFailId.Count);
            textBox4Report.Text += Environment.NewLine;


            textBox4Report.Text += string.Format(Utility.VALMEVIO_TR("暂不支持转换的实例总数: {0}"), DataHelper.GetInstance().UnsupportedExportId.Count);
            Refresh();

            //输出ID映射信息
            string filePath = Path.Combine(Utility.GetLogFilePath(), @"BmkRvtIdMap.txt");
            DataHelper.GetInstance().OutputIdMapToFile(filePath);
            Application.DoEvents();
        }

        /// <summary>
        /// An empty report list gives a message box instead of a grid. ReporterForm receives this
        /// button and shows it again when it closes.
        /// </summary>
        private void viewReporter_Click(object sender, EventArgs e)
        {

            System.Collections.ArrayList dataList = DataHelper.GetInstance().GetReportList();
            if (dataList.Count == 0)
            {
                System.Windows.Forms.MessageBox.Show(Utility.VALMEVIO_TR("全部数据正常导入。"), Utility.VALMEVIO_TR("提示"), System.Windows.Forms.MessageBoxButtons.OK);
            }
            else
            {
                ReporterForm reporter = new ReporterForm(ref viewReporter);
                reporter.Show();
            }
        }

        private string sContent = String.Empty;

        /// <summary>
        /// Caches the log path after the first non-empty lookup and opens it in Notepad only when
        /// the path is not empty.
        /// </summary>
        private void openLog()
        {

            if (sContent == String.Empty)
            {
                sContent = Utility.getLogFile();
            }

            if (sContent.Length > 0)
            {
                System.Diagnostics.Process.Start(@"notepad.exe", sContent);
            }
        }

        /// <summary>
        /// Stopping the timer first means no later tick repaints the closing window.
        /// </summary>
        private void OkBtn_Click(object sender, EventArgs e)
        {
            freshTimmer.Stop();

            Close();
        }

        /// <summary>
        /// 异常后也调用
        /// </summary>
        /// <param name="bEnableViewReporterButton"></param>
        public void setFinishState(bool bEnableViewReporterButton = true)
        {
            //进度条调到满
            this.childProgressBar.Value = this.childProgressBar.Maximum;
            // Update repaints each bar at once, before the message handling below.
            this.childProgressBar.Update();
            this.totalProgressBar.Value = this.totalProgressBar.Maximum;
            this.totalProgressBar.Update();

            /*
            * 可以查看报告了
            */

            this.viewReporter.Enabled = bEnableViewReporterButton;
            // In SetMode1 layout the report button ends up enabled only when the argument is true.
            // In SetMode2 layout it ends up enabled either way.
            if (bEnableViewReporterButton)
            {
                if (m_bInterpretDataProcess)
                {
                    this.textBox4Report.Text += "数据解析完毕";
                }
                else
                {
                    this.viewReporter.Enabled = true;
                }
            } //if(bEnableViewReporterButton)
            else
            {
                // On failure in SetMode2 layout, every bar and label is hidden and an error line
                // is appended.
                if (m_bInterpretDataProcess)
                {
                    this.textBox4Report.Text += "数据解析出错";
                }
                else
                {
                    labelTotalProcess.Visible = false;
                    labelTotalRatio.Visible = false;
                    totalProgressBar.Visible = false;
                    labelProcess.Visible = false;
                    labelRatio.Visible = false;
                    childProgressBar.Visible = false;
                    this.textBox4Report.Text += Utility.VALMEVIO_TR("转换过程中出现异常");
                    this.textBox4Report.Text += Environment.NewLine;
                    this.viewReporter.Enabled = true;
                }
            } // else

            // The OK button is enabled on every path, so the window can always be closed.
            this.OkBtn.Enabled = true;
            Application.DoEvents();
        }

        /// <summary>
        /// Repaints the whole form every 40 ms.
        /// </summary>
        private void freshTimmer_Tick(object sender, EventArgs e)
        {
            this.Refresh();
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
        /// Builds the fixed-size, topmost layout, which is kept out of the taskbar. The bars,
        /// labels and report box sit inside groupBox1.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.childProgressBar = new System.Windows.Forms.ProgressBar();
            this.totalProgressBar = new System.Windows.Forms.ProgressBar();
            this.label2 = new System.Windows.Forms.Label();
            this.labelTotalProcess = new System.Windows.Forms.Label();
            this.labelProcess = new System.Windows.Forms.Label();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.textBox4Report = new System.Windows.Forms.TextBox();
            this.viewReporter = new System.Windows.Forms.Button();
            this.OkBtn = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.labelRatio = new System.Windows.Forms.Label();
            this.labelTotalRatio = new System.Windows.Forms.Label();
            this.labelTips4Trans = new System.Windows.Forms.Label();
            this.freshTimmer = new System.Windows.Forms.Timer(this.components);
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // childProgressBar
            // 
            this.childProgressBar.Location = new System.Drawing.Point(16, 90);
            this.childProgressBar.Margin = new System.Windows.Forms.Padding(2);
            this.childProgressBar.Name = "childProgressBar";
            this.childProgressBar.Size = new System.Drawing.Size(404, 18);
            this.childProgressBar.TabIndex = 0;
            // 
            // totalProgressBar
            // 
            this.totalProgressBar.Location = new System.Drawing.Point(16, 38);
            this.totalProgressBar.Margin = new System.Windows.Forms.Padding(2);
            this.totalProgressBar.Name = "totalProgressBar";
            this.totalProgressBar.Size = new System.Drawing.Size(404, 18);
            this.totalProgressBar.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(22, 48);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0, 12);
            this.label2.TabIndex = 3;
            // 
            // labelTotalProcess
            // 
            this.labelTotalProcess.AutoSize = true;
            this.labelTotalProcess.Location = new System.Drawing.Point(16, 17);
            this.labelTotalProcess.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelTotalProcess.Name = "labelTotalProcess";
            this.labelTotalProcess.Size = new System.Drawing.Size(41, 12);
            this.labelTotalProcess.TabIndex = 2;
            this.labelTotalProcess.Text = "总进度";
            // 
            // labelProcess
            // 
            this.labelProcess.AutoSize = true;
            this.labelProcess.Location = new System.Drawing.Point(16, 69);
            this.labelProcess.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelProcess.Name = "labelProcess";
            this.labelProcess.Size = new System.Drawing.Size(29, 12);
            this.labelProcess.TabIndex = 4;
            this.labelProcess.Text = "进度";
            // 
            // textBox4Report
            // 
            this.textBox4Report.Location = new System.Drawing.Point(16, 134);
            this.textBox4Report.Margin = new System.Windows.Forms.Padding(2);
            this.textBox4Report.Multiline = true;
            this.textBox4Report.Name = "textBox4Report";
            this.textBox4Report.ReadOnly = true;
            this.textBox4Report.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox4Report.Size = new System.Drawing.Size(404, 93);
            this.textBox4Report.TabIndex = 5;
            this.textBox4Report.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // viewReporter
            // 
            this.viewReporter.Location = new System.Drawing.Point(237, 301);
            this.viewReporter.Margin = new System.Windows.Forms.Padding(2);
            this.viewReporter.Name = "viewReporter";
            this.viewReporter.Size = new System.Drawing.Size(87, 28);
            this.viewReporter.TabIndex = 6;
            this.viewReporter.Text = "查看导入报告";
            this.viewReporter.UseVisualStyleBackColor = true;
            this.viewReporter.Click += new System.EventHandler(this.viewReporter_Click);
            // 
            // OkBtn
            // 
            this.OkBtn.Location = new System.Drawing.Point(338, 301);
            this.OkBtn.Margin = new System.Windows.Forms.Padding(2);
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.Size = new System.Drawing.Size(87, 28);
            this.OkBtn.TabIndex = 7;
            this.OkBtn.Text = "确定";
            this.OkBtn.UseVisualStyleBackColor = true;
            this.OkBtn.Click += new System.EventHandler(this.OkBtn_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.labelRatio);
            this.groupBox1.Controls.Add(this.labelTotalRatio);
            this.groupBox1.Controls.Add(this.childProgressBar);
            this.groupBox1.Controls.Add(this.textBox4Report);
            this.groupBox1.Controls.Add(this.labelProcess);
            this.groupBox1.Controls.Add(this.labelTotalProcess);
            this.groupBox1.Controls.Add(this.totalProgressBar);
            this.groupBox1.Location = new System.Drawing.Point(0, 43);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox1.Size = new System.Drawing.Size(436, 241);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            // 
            // labelRatio
            // 
            this.labelRatio.AutoSize = true;
            this.labelRatio.Location = new System.Drawing.Point(397, 69);
            this.labelRatio.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelRatio.Name = "labelRatio";
            this.labelRatio.Size = new System.Drawing.Size(23, 12);
            this.labelRatio.TabIndex = 1;
            this.labelRatio.Text = "111";
            // 
            // labelTotalRatio
            // 
            this.labelTotalRatio.AutoSize = true;
            this.labelTotalRatio.Location = new System.Drawing.Point(397, 17);
            this.labelTotalRatio.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelTotalRatio.Name = "labelTotalRatio";
            this.labelTotalRatio.Size = new System.Drawing.Size(23, 12);
            this.labelTotalRatio.TabIndex = 0;
            this.labelTotalRatio.Text = "222";
            // 
            // labelTips4Trans
            // 
            this.labelTips4Trans.AutoSize = true;
            this.labelTips4Trans.Location = new System.Drawing.Point(16, 18);
            this.labelTips4Trans.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelTips4Trans.Name = "labelTips4Trans";
            this.labelTips4Trans.Size = new System.Drawing.Size(335, 12);
            this.labelTips4Trans.TabIndex = 9;
            this.labelTips4Trans.Text = "模型转换时间较长，请耐心等待。请勿在此过程中关闭revit。";
            // 
            // freshTimmer
            // 
            this.freshTimmer.Interval = 40;
            this.freshTimmer.Tick += new System.EventHandler(this.freshTimmer_Tick);
            // 
            // ProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this.ClientSize = new System.Drawing.Size(436, 338);
            this.Controls.Add(this.labelTips4Trans);
            this.Controls.Add(this.OkBtn);
            this.Controls.Add(this.viewReporter);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "导入BIMMAKE";
            this.TopMost = true;
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }


}
