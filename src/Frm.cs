/*
 * Runs a window that collects lines of e-mail addresses from chosen text files, filters them, and
 * writes the result to text files. The user picks input files, an optional history file and a
 * semicolon-separated domain list, then presses start. btnStart_Click checks these inputs, asks
 * for an output path and hands the work to a new thread. That thread reads every file twice: once
 * to count rows for the progress bar, and once to filter rows into dicDomainMail, aMailList and
 * extraMailList. It then writes either numbered batch files or one merged file plus a gmail.com
 * file, reporting back to the window through Invoke.
 */
using Aldelix_Sdk.Common;
using Aldelix_Sdk.FanWa;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace 邮箱地址整理工具
{
    /// <summary>
    /// Holds both the window's controls and the state of one run; the three collections below are
    /// cleared on the window's thread and then filled and read by the worker.
    /// </summary>
    public class Frm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox grpFiles;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.ListBox lstFiles;
        private System.Windows.Forms.GroupBox grpFilter;
        private System.Windows.Forms.CheckBox chkHistory;
        private System.Windows.Forms.ComboBox cboDomainMode;
        private System.Windows.Forms.CheckBox chkSameDomain;
        private System.Windows.Forms.CheckBox chkDistinct;
        private System.Windows.Forms.RadioButton rdoBatch;
        private System.Windows.Forms.RadioButton rdoMerge;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnHistory;
        private System.Windows.Forms.TextBox txtBlacklist;
        private System.Windows.Forms.TextBox txtHistoryFile;
        private System.Windows.Forms.CheckBox chkBlacklist;
        private System.Windows.Forms.WebBrowser webStats;
        private System.Windows.Forms.TextBox txtBatchSize;
        private System.Windows.Forms.CheckBox chkNotice;
        private System.Windows.Forms.ProgressBar progressBar;
        /// <summary>
        /// Set from the save dialog before the worker starts; its folder and its name without
        /// extension are the base of every output file name.
        /// </summary>
        private string savePath;
        /// <summary>
        /// Filled only in same-domain mode with the second combo entry, keyed by the text after the
        /// last '@'; after all rows are read its lists are copied into aMailList.
        /// </summary>
        private Dictionary<string, List<string>> dicDomainMail = new Dictionary<string, List<string>>();
        /// <summary>
        /// Addresses that passed every filter and are written to the main output, as one file or as
        /// batches.
        /// </summary>
        private List<string> aMailList = new List<string>();
        /// <summary>
        /// Filled only in merge mode, with gmail.com addresses, and written only when it is not
        /// empty.
        /// </summary>
        private List<string> extraMailList = new List<string>();

        public Frm()
        {
            InitializeComponent();
        }

        [STAThread]
        static void Main()
        {
            // The check runs before visual styles are enabled or the form is created, so a failed
            // check ends the process without a window.
            CheckLicense();
            Application.EnableVisualStyles();
            Application.Run(new Frm());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places every control and wires the Click and KeyPress handlers; merge mode
        /// starts selected, and the notice box starts checked and disabled.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Frm));
            this.grpFiles = new System.Windows.Forms.GroupBox();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.lstFiles = new System.Windows.Forms.ListBox();
            this.grpFilter = new System.Windows.Forms.GroupBox();
            this.chkNotice = new System.Windows.Forms.CheckBox();
            this.txtBatchSize = new System.Windows.Forms.TextBox();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnHistory = new System.Windows.Forms.Button();
            this.txtBlacklist = new System.Windows.Forms.TextBox();
            this.txtHistoryFile = new System.Windows.Forms.TextBox();
            this.chkBlacklist = new System.Windows.Forms.CheckBox();
            this.chkHistory = new System.Windows.Forms.CheckBox();
            this.cboDomainMode = new System.Windows.Forms.ComboBox();
            this.chkSameDomain = new System.Windows.Forms.CheckBox();
            this.chkDistinct = new System.Windows.Forms.CheckBox();
            this.rdoBatch = new System.Windows.Forms.RadioButton();
            this.rdoMerge = new System.Windows.Forms.RadioButton();
            this.webStats = new System.Windows.Forms.WebBrowser();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.grpFiles.SuspendLayout();
            this.grpFilter.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpFiles
            // 
            this.grpFiles.Controls.Add(this.btnDelete);
            this.grpFiles.Controls.Add(this.btnAdd);
            this.grpFiles.Controls.Add(this.lstFiles);
            this.grpFiles.Location = new System.Drawing.Point(5, 6);
            this.grpFiles.Name = "grpFiles";
            this.grpFiles.Size = new System.Drawing.Size(326, 173);
            this.grpFiles.TabIndex = 0;
            this.grpFiles.TabStop = false;
            this.grpFiles.Text = "待整理文件列表";
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(247, 135);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(65, 32);
            this.btnDelete.TabIndex = 2;
            this.btnDelete.Text = "删除选中";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(247, 20);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(65, 32);
            this.btnAdd.TabIndex = 1;
            this.btnAdd.Text = "添加...";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // lstFiles
            // 
            this.lstFiles.FormattingEnabled = true;
            this.lstFiles.ItemHeight = 12;
            this.lstFiles.Location = new System.Drawing.Point(10, 19);
            this.lstFiles.Name = "lstFiles";
            this.lstFiles.Size = new System.Drawing.Size(231, 148);
            this.lstFiles.TabIndex = 0;
            // 
            // grpFilter
            // 
            this.grpFilter.Controls.Add(this.chkNotice);
            this.grpFilter.Controls.Add(this.txtBatchSize);
            this.grpFilter.Controls.Add(this.btnStart);
            this.grpFilter.Controls.Add(this.btnHistory);
            this.grpFilter.Controls.Add(this.txtBlacklist);
            this.grpFilter.Controls.Add(this.txtHistoryFile);
            this.grpFilter.Controls.Add(this.chkBlacklist);
            this.grpFilter.Controls.Add(this.chkHistory);
            this.grpFilter.Controls.Add(this.cboDomainMode);
            this.grpFilter.Controls.Add(this.chkSameDomain);
            this.grpFilter.Controls.Add(this.chkDistinct);
            this.grpFilter.Controls.Add(this.rdoBatch);
            this.grpFilter.Controls.Add(this.rdoMerge);
            this.grpFilter.Location = new System.Drawing.Point(337, 6);
            this.grpFilter.Name = "grpFilter";
            this.grpFilter.Size = new System.Drawing.Size(533, 173);
            this.grpFilter.TabIndex = 1;
            this.grpFilter.TabStop = false;
            this.grpFilter.Text = "过滤设置";
            // 
            // chkNotice
            // 
            this.chkNotice.AutoSize = true;
            this.chkNotice.Checked = true;
            this.chkNotice.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkNotice.Enabled = false;
            this.chkNotice.Location = new System.Drawing.Point(398, 23);
            this.chkNotice.Name = "chkNotice";
            this.chkNotice.Size = new System.Drawing.Size(120, 16);
            this.chkNotice.TabIndex = 12;
            this.chkNotice.Text = "声明：严禁分发谷歌";
            this.chkNotice.UseVisualStyleBackColor = true;
            // 
            // txtBatchSize
            // 
            this.txtBatchSize.Location = new System.Drawing.Point(162, 42);
            this.txtBatchSize.Name = "txtBatchSize";
            this.txtBatchSize.Size = new System.Drawing.Size(58, 21);
            this.txtBatchSize.TabIndex = 11;
            this.txtBatchSize.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtBatchSize_KeyPress);
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(398, 45);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(125, 112);
            this.btnStart.TabIndex = 10;
            this.btnStart.Text = "开始整理...";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnHistory
            // 
            this.btnHistory.Location = new System.Drawing.Point(232, 113);
            this.btnHistory.Name = "btnHistory";
            this.btnHistory.Size = new System.Drawing.Size(31, 21);
            this.btnHistory.TabIndex = 9;
            this.btnHistory.Text = "...";
            this.btnHistory.UseVisualStyleBackColor = true;
            this.btnHistory.Click += new System.EventHandler(this.btnHistory_Click);
            // 
            // txtBlacklist
            // 
            this.txtBlacklist.Location = new System.Drawing.Point(215, 139);
            this.txtBlacklist.Name = "txtBlacklist";
            this.txtBlacklist.Size = new System.Drawing.Size(142, 21);
            this.txtBlacklist.TabIndex = 8;
            // 
            // txtHistoryFile
            // 
            this.txtHistoryFile.Location = new System.Drawing.Point(145, 113);
            this.txtHistoryFile.Name = "txtHistoryFile";
            this.txtHistoryFile.ReadOnly = true;
            this.txtHistoryFile.Size = new System.Drawing.Size(81, 21);
            this.txtHistoryFile.TabIndex = 7;
            // 
            // chkBlacklist
            // 
            this.chkBlacklist.AutoSize = true;
            this.chkBlacklist.Location = new System.Drawing.Point(20, 141);
            this.chkBlacklist.Name = "chkBlacklist";
            this.chkBlacklist.Size = new System.Drawing.Size(198, 16);
            this.chkBlacklist.TabIndex = 6;
            this.chkBlacklist.Text = "启用黑名单（用;分隔，输入域名）";
            this.chkBlacklist.UseVisualStyleBackColor = true;
            // 
            // chkHistory
            // 
            this.chkHistory.AutoSize = true;
            this.chkHistory.Location = new System.Drawing.Point(20, 116);
            this.chkHistory.Name = "chkHistory";
            this.chkHistory.Size = new System.Drawing.Size(126, 16);
            this.chkHistory.TabIndex = 5;
            this.chkHistory.Text = "启用历史记录过滤：";
            this.chkHistory.UseVisualStyleBackColor = true;
            // 
            // cboDomainMode
            // 
            this.cboDomainMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDomainMode.FormattingEnabled = true;
            this.cboDomainMode.Items.AddRange(new object[] {
            "全部",
            "同域名"});
            this.cboDomainMode.Location = new System.Drawing.Point(105, 87);
            this.cboDomainMode.Name = "cboDomainMode";
            this.cboDomainMode.Size = new System.Drawing.Size(121, 20);
            this.cboDomainMode.TabIndex = 4;
            // 
            // chkSameDomain
            // 
            this.chkSameDomain.AutoSize = true;
            this.chkSameDomain.Location = new System.Drawing.Point(20, 92);
            this.chkSameDomain.Name = "chkSameDomain";
            this.chkSameDomain.Size = new System.Drawing.Size(72, 16);
            this.chkSameDomain.TabIndex = 3;
            this.chkSameDomain.Text = "同域名：";
            this.chkSameDomain.UseVisualStyleBackColor = true;
            // 
            // chkDistinct
            // 
            this.chkDistinct.AutoSize = true;
            this.chkDistinct.Location = new System.Drawing.Point(20, 68);
            this.chkDistinct.Name = "chkDistinct";
            this.chkDistinct.Size = new System.Drawing.Size(96, 16);
            this.chkDistinct.TabIndex = 2;
            this.chkDistinct.Text = "去除重复行";
            this.chkDistinct.UseVisualStyleBackColor = true;
            // 
            // rdoBatch
            // 
            this.rdoBatch.AutoSize = true;
            this.rdoBatch.Location = new System.Drawing.Point(20, 45);
            this.rdoBatch.Name = "rdoBatch";
            this.rdoBatch.Size = new System.Drawing.Size(257, 16);
            this.rdoBatch.TabIndex = 1;
            this.rdoBatch.TabStop = true;
            this.rdoBatch.Text = "分批，每批                                     个...";
            this.rdoBatch.UseVisualStyleBackColor = true;
            // 
            // rdoMerge
            // 
            this.rdoMerge.AutoSize = true;
            this.rdoMerge.Checked = true;
            this.rdoMerge.Location = new System.Drawing.Point(20, 23);
            this.rdoMerge.Name = "rdoMerge";
            this.rdoMerge.Size = new System.Drawing.Size(275, 16);
            this.rdoMerge.TabIndex = 0;
            this.rdoMerge.TabStop = true;
            this.rdoMerge.Text = "合并为1个文件（谷歌邮箱地址将单独分开）";
            this.rdoMerge.UseVisualStyleBackColor = true;
            // 
            // webStats
            // 
            this.webStats.Location = new System.Drawing.Point(5, 216);
            this.webStats.MinimumSize = new System.Drawing.Size(20, 20);
            this.webStats.Name = "webStats";
            this.webStats.ScriptErrorsSuppressed = true;
            this.webStats.ScrollBarsEnabled = false;
            this.webStats.Size = new System.Drawing.Size(865, 75);
            this.webStats.TabIndex = 2;
            this.webStats.Url = new System.Uri("http://stats.example/tongji/?Key=YOUR_KEY_HERE", System.UriKind.Absolute);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(8, 187);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(861, 23);
            this.progressBar.TabIndex = 3;
            // 
            // Frm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(877, 297);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.webStats);
            this.Controls.Add(this.grpFilter);
            this.Controls.Add(this.grpFiles);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Frm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "邮箱地址整理工具";
            this.grpFiles.ResumeLayout(false);
            this.grpFilter.ResumeLayout(false);
            this.grpFilter.PerformLayout();
            this.ResumeLayout(false);

        }
        /// <summary>
        /// *************************添加文件*************************
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            // Each accepted choice appends one path, so the same file can be listed twice and is
            // then read once per entry.
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "邮箱地址文件|*.txt";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                this.lstFiles.Items.Add(dialog.FileName);
            }
        }
        /// <summary>
        /// *************************删除选中*************************
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            // Removes by the selected item's text; with duplicate paths, the first equal item in
            // the list is removed.
            if (lstFiles.SelectedItems.Count > 0) lstFiles.Items.Remove(lstFiles.SelectedItem.ToString());
        }
        /// <summary>
        /// *************************数字限制*************************
        /// </summary>
        private void txtBatchSize_KeyPress(object sender, KeyPressEventArgs e)
        {
            // An empty text with canDot false lets only the digits 0–9 and Backspace through; any
            // other key is marked handled and dropped.
            e.Handled = OnlyNum(e.KeyChar, "", false) == false;
        }
        /// <summary>
        /// *************************数字限制2*************************
        /// </summary>
        public static bool OnlyNum(char c, string txt, bool canDot)
        {
            // With canDot true, a '.' is accepted only while txt holds none, e.g. after "12" it
            // passes and after "1.2" it is refused; every other character must be a digit or
            // Backspace (Keys.Back is 8).
            return (canDot && c == '.') ? txt.Contains(".") == false : ((c >= '0' && c <= '9') || c == (char)Keys.Back);
        }
        /// <summary>
        /// *************************开始整理👀*************************
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            // The checks run in this order and stop at the first failure, so one click shows at
            // most one message.
            if (lstFiles.Items.Count == 0)
            {
                MessageBox.Show("至少选择1个文件");
                return;
            }
            else if (chkHistory.Checked && string.IsNullOrEmpty(txtHistoryFile.Text))
            {
                MessageBox.Show("已开启历史记录过滤，请选择历史记录文件");
                return;
            }
            else if (chkBlacklist.Checked && string.IsNullOrEmpty(txtBlacklist.Text))
            {
                MessageBox.Show("已开启域名黑名单，请设置域名黑名单");
                return;
            }
            else if (rdoBatch.Checked && string.IsNullOrEmpty(txtBatchSize.Text))
            {
                MessageBox.Show("已开启分批，请设置分批数量");
                return;
            }

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "文本文件|*.txt";
            dialog.FileName = "整理完毕.txt";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                savePath = dialog.FileName;
            }
            else return;

            // Cleared before each run so that addresses from the previous run are not written
            // again.
            dicDomainMail.Clear();
            aMailList.Clear();
            extraMailList.Clear();

            // The button stays disabled until the worker has written the output or failed.
            btnStart.Enabled = false;
            btnStart.Text = "正在整理...";
            // The domain mode is read here, on the window's thread, for the worker.
            int iDomainMode = this.cboDomainMode.SelectedIndex;
            // The work runs on its own thread so the window stays responsive; every change it
            // makes to a control goes through Invoke.
            new Thread(() =>
            {
                try
                {
                    #region 历史记录处理

                    List<string> historyList = new List<string>();
                    if (chkHistory.Checked && false == string.IsNullOrEmpty(this.txtHistoryFile.Text))
                    {
                        try
                        {
                            // If the history file can't be read, the run stops with the error.
                            string[] historyRows = File.ReadAllLines(this.txtHistoryFile.Text, Encoding.Default);
                            foreach (var row in historyRows)
                            {
                                historyList.Add(row.Trim().ToLower());
                            }
                        }
                        catch
                        {
                            throw;
                        }
                    }

                    #endregion

                    #region 域名名单处理

                    List<string> blackDomainList = new List<string>();
                    if (chkBlacklist.Checked)
                    {
                        // An empty entry, such as the one after a trailing ';' in "a.com;", is
                        // added as an empty string.
                        string[] arr = this.txtBlacklist.Text.Split(';');
                        foreach (var row in arr)
                        {
                            // The '@' and spaces are stripped and the rest lowercased, so "@X.com" and
                            // " x.com" both match the domain taken from an address.
                            blackDomainList.Add(row.Replace("@", "").Trim().ToLower());
                        }
                    }

                    #endregion

                    #region 准备变量

                    // An empty box falls back to 1, and "500" gives batches of 500 addresses. A
                    // value of 0 never equals the counter after its increment, so every address
                    // ends up in the remainder file numbered 1. A number too large for Int32
                    // throws and ends the run through the outer catch.
                    int iSplitCount = Convert.ToInt32(string.IsNullOrEmpty(txtBatchSize.Text) ? "1" : txtBatchSize.Text);    //分批数，1批文件数

                    int iSplitNum = 0;      //分批计数器
                    int iSplitBatch = 1;    //分批当前序号

                    this.Invoke(new Action(() => this.progressBar.Value = 1));
                    int iProgressCount = 0; //当前进度
                    int iMaxCount = 0;


                    // This pass only counts rows, after the same de-duplication as the second
                    // pass, so iMaxCount equals the number of rows processed later.
                    foreach (string f in this.lstFiles.Items)
                    {
                        string[] arr = File.ReadAllLines(f, Encoding.Default);
                        if (this.chkDistinct.Checked)
                            arr = arr.Distinct().ToArray();
                        iMaxCount += arr.Length;
                    }

                    #endregion

                    #region 整理数据

                    foreach (string f in this.lstFiles.Items)
                    {
                        string[] arr = File.ReadAllLines(f, Encoding.Default);

                        // De-duplication is per file and compares the raw rows, so the same
                        // address in two files, or in two spellings that differ only in case, is
                        // kept twice.
                        if (this.chkDistinct.Checked)
                            arr = arr.Distinct().ToArray();

                        foreach (string row in arr)
                        {
                            iProgressCount++;
                            // Adding 1 to the divisor avoids dividing by zero when all files are
                            // empty, and keeps v below 100 until the final set; e.g. row 50 of 199
                            // gives 50*100/200 = 25.
                            int v = iProgressCount * 100 / (iMaxCount + 1);
                            // The bar starts at 1, so it is visibly started at the first rows. It is
                            // set on the window's thread, and only when the value grows.
                            if (v > this.progressBar.Value) this.Invoke(new Action(() => this.progressBar.Value = v));
                            string mail = row.ToLower();
                            // The lowercased row is compared with the trimmed, lowercased history lines.
                            if (this.chkHistory.Checked && historyList.Count > 0 && historyList.Contains(mail))
                            {
                                continue;
                            }

                            // With no '@' in the row, LastIndexOf gives -1, so the whole row
                            // becomes the domain, e.g. "abc" gives "abc".
                            string domain = mail.Substring(mail.LastIndexOf("@") + 1);
                            if (this.chkBlacklist.Checked && blackDomainList.Count > 0 && blackDomainList.Contains(domain))
                            {
                                continue;
                            }

                            // Rows for which Regexs.IsValidEmail returns false are dropped, and
                            // this check runs after the history and blacklist checks.
                            if (false == Regexs.IsValidEmail(mail))
                            {
                                //验证不通过
                                continue;
                            }

                            // In merge mode the gmail.com addresses are set apart from the merged list.
                            if (this.rdoMerge.Checked && domain == "gmail.com")
                            {
                                extraMailList.Add(mail);
                                continue;
                            }

                            // Addresses go to dicDomainMail only when same-domain is checked and
                            // combo index 1 is chosen; index 0 or no selection (-1) sends them to
                            // aMailList as if the box were unchecked.
                            if (this.chkSameDomain.Checked)
                            {
                                if (iDomainMode == 1)
                                {
                                    if (dicDomainMail.ContainsKey(domain))
                                    {
                                        dicDomainMail[domain].Add(mail);
                                    }
                                    else dicDomainMail.Add(domain, new List<string>() { mail });
                                }
                                else
                                {
                                    aMailList.Add(mail);
                                }
                            }
                            else
                            {
                                aMailList.Add(mail);
                            }
                        }
                    }

                    // In mode 1 aMailList is still empty here, so the output comes out domain by
                    // domain, each group in the order its rows were read.
                    if (this.chkSameDomain.Checked)
                    {
                        if (iDomainMode == 1)
                        {
                            foreach (string key in dicDomainMail.Keys)
                            {
                                foreach (string addr in dicDomainMail[key])
                                {
                                    aMailList.Add(addr);
                                }
                            }
                        }
                    }

                    this.Invoke(new Action(() => this.progressBar.Value = 100));
                    #endregion

                    #region 输出

                    // In batch mode with size 2 and 5 addresses, the chosen name 整理完毕.txt gives
                    // 整理完毕1.txt and 整理完毕2.txt with two addresses each, and 整理完毕3.txt with one.
                    string filePath = Path.GetDirectoryName(savePath) + "\\";
                    string fileName = Path.GetFileNameWithoutExtension(savePath);
                    // Batch mode writes only aMailList; gmail.com addresses stay in it because
                    // they are set apart only in merge mode.
                    if (this.rdoBatch.Checked)
                    {
                        List<string> batchList = new List<string>();
                        foreach (string row in aMailList)
                        {
                            iSplitNum++;
                            batchList.Add(row);
                            
                            if (this.rdoBatch.Checked && iSplitNum == iSplitCount)
                            {
                                // WriteAllLines replaces an existing file of the same name.
                                File.WriteAllLines(filePath + fileName + iSplitBatch + ".txt", batchList);
                                iSplitNum = 0;
                                iSplitBatch++;
                                batchList.Clear();
                            }
                        }
                        // Writes the remainder that did not fill a whole batch; when the count
                        // divides evenly the list is already empty and no extra file is made.
                        if (batchList.Count > 0)
                        {
                            File.WriteAllLines(filePath + fileName + iSplitBatch + ".txt", batchList);
                            batchList.Clear();
                        }
                    }
                    else
                    {
                        // In merge mode the rest goes into one file, named like the chosen path with
                        // a .txt extension, and the gmail.com addresses into one beside it, with 谷歌
                        // after the name.
                        File.WriteAllLines(filePath + fileName + ".txt", aMailList);
                        if (extraMailList.Count > 0) File.WriteAllLines(filePath + fileName + "谷歌.txt", extraMailList);
                    }
                    // Reached only after every write has succeeded; the button is restored and the
                    // message shown on the window's thread.
                    this.Invoke(new Action(() =>
                    {
                        btnStart.Enabled = true;
                        btnStart.Text = "开始整理...";
                        MessageBox.Show("整理完成");
                    }));

                    #endregion
                }
                catch (Exception ex)
                {
                    // An error ends the run: the button is given back and the error is shown,
                    // unless the window is already closed.
                    if (this.IsDisposed) return;
                    this.Invoke(new Action(() =>
                    {
                        btnStart.Enabled = true;
                        btnStart.Text = "开始整理...";
                        MessageBox.Show("整理失败：" + ex.Message);
                    }));
                }
            }).Start();
        }
        /// <summary>
        /// *************************添加历史记录*************************
        /// </summary>
        private void btnHistory_Click(object sender, EventArgs e)
        {
            // The chosen path goes into the read-only history box, so this dialog is the only way
            // to set it from the window.
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "邮箱地址文件|*.txt";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                this.txtHistoryFile.Text = dialog.FileName;
            }
        }

        private static void CheckLicense()
        {
            // A false result from Api.Temp ends the process at once with exit code 0.
            if (!Api.Temp("APP_ID_PLACEHOLDER")) Environment.Exit(0);
        }
    }
}
