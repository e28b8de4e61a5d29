namespace Sound_Loader
{
    partial class SoundLoader
    {
        /// <summary>
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置受控資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 設計工具產生的程式碼

        /// <summary>
        /// 此為設計工具支援所需的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SoundLoader));
            this.btn_AddFile = new System.Windows.Forms.Button();
            this.btn_Write = new System.Windows.Forms.Button();
            this.btn_Exit = new System.Windows.Forms.Button();
            this.btn_ReadFlashSize = new System.Windows.Forms.Button();
            this.stp_Status = new System.Windows.Forms.StatusStrip();
            this.tsl_Status = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsb_Progress = new System.Windows.Forms.ToolStripProgressBar();
            this.bgw_WriteSPI = new System.ComponentModel.BackgroundWorker();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lbl_filename = new System.Windows.Forms.Label();
            this.lt_AudioFile = new System.Windows.Forms.ListBox();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.lbl_status = new System.Windows.Forms.Label();
            this.stp_Status.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // btn_AddFile
            // 
            this.btn_AddFile.Location = new System.Drawing.Point(405, 13);
            this.btn_AddFile.Name = "btn_AddFile";
            this.btn_AddFile.Size = new System.Drawing.Size(75, 23);
            this.btn_AddFile.TabIndex = 0;
            this.btn_AddFile.Text = "&Add File";
            this.btn_AddFile.UseVisualStyleBackColor = true;
            this.btn_AddFile.Click += new System.EventHandler(this.btn_AddFile_Click);
            // 
            // btn_Write
            // 
            this.btn_Write.Location = new System.Drawing.Point(405, 42);
            this.btn_Write.Name = "btn_Write";
            this.btn_Write.Size = new System.Drawing.Size(75, 23);
            this.btn_Write.TabIndex = 4;
            this.btn_Write.Text = "&Write";
            this.btn_Write.UseVisualStyleBackColor = true;
            this.btn_Write.Click += new System.EventHandler(this.btn_Write_Click);
            // 
            // btn_Exit
            // 
            this.btn_Exit.Location = new System.Drawing.Point(405, 71);
            this.btn_Exit.Name = "btn_Exit";
            this.btn_Exit.Size = new System.Drawing.Size(75, 23);
            this.btn_Exit.TabIndex = 5;
            this.btn_Exit.Text = "E&xit";
            this.btn_Exit.UseVisualStyleBackColor = true;
            this.btn_Exit.Click += new System.EventHandler(this.btn_Exit_Click);
            // 
            // btn_ReadFlashSize
            // 
            this.btn_ReadFlashSize.Location = new System.Drawing.Point(405, 100);
            this.btn_ReadFlashSize.Name = "btn_ReadFlashSize";
            this.btn_ReadFlashSize.Size = new System.Drawing.Size(75, 23);
            this.btn_ReadFlashSize.TabIndex = 19;
            this.btn_ReadFlashSize.Text = "&Flash Size";
            this.btn_ReadFlashSize.UseVisualStyleBackColor = true;
            this.btn_ReadFlashSize.Click += new System.EventHandler(this.btn_ReadFlashSize_Click);
            // 
            // stp_Status
            // 
            this.stp_Status.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.stp_Status.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsl_Status,
            this.tsb_Progress});
            this.stp_Status.Location = new System.Drawing.Point(0, 219);
            this.stp_Status.Name = "stp_Status";
            this.stp_Status.Size = new System.Drawing.Size(489, 22);
            this.stp_Status.SizingGrip = false;
            this.stp_Status.TabIndex = 14;
            this.stp_Status.Text = "statusStrip1";
            // 
            // tsl_Status
            // 
            this.tsl_Status.AutoSize = false;
            this.tsl_Status.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tsl_Status.Name = "tsl_Status";
            this.tsl_Status.Size = new System.Drawing.Size(300, 17);
            this.tsl_Status.Text = "Write Progress : ";
            this.tsl_Status.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tsb_Progress
            // 
            this.tsb_Progress.AutoSize = false;
            this.tsb_Progress.Margin = new System.Windows.Forms.Padding(1, 3, 2, 3);
            this.tsb_Progress.Name = "tsb_Progress";
            this.tsb_Progress.Size = new System.Drawing.Size(180, 16);
            this.tsb_Progress.Step = 1;
            this.tsb_Progress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // bgw_WriteSPI
            // 
            this.bgw_WriteSPI.WorkerReportsProgress = true;
            this.bgw_WriteSPI.WorkerSupportsCancellation = true;
            this.bgw_WriteSPI.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgw_WriteSPI_DoWork);
            this.bgw_WriteSPI.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgw_WriteSPI_ProgressChanged);
            this.bgw_WriteSPI.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgw_WriteSPI_RunWorkerCompleted);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.InitialImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.InitialImage")));
            this.pictureBox1.Location = new System.Drawing.Point(224, 100);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(175, 116);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 15;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.WaitOnLoad = true;
            // 
            // lbl_filename
            // 
            this.lbl_filename.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbl_filename.Location = new System.Drawing.Point(19, 14);
            this.lbl_filename.Name = "lbl_filename";
            this.lbl_filename.Size = new System.Drawing.Size(380, 51);
            this.lbl_filename.TabIndex = 16;
            this.lbl_filename.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbl_filename.UseCompatibleTextRendering = true;
            // 
            // lt_AudioFile
            // 
            this.lt_AudioFile.Enabled = false;
            this.lt_AudioFile.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lt_AudioFile.FormattingEnabled = true;
            this.lt_AudioFile.HorizontalScrollbar = true;
            this.lt_AudioFile.ItemHeight = 15;
            this.lt_AudioFile.Location = new System.Drawing.Point(19, 143);
            this.lt_AudioFile.Name = "lt_AudioFile";
            this.lt_AudioFile.Size = new System.Drawing.Size(111, 19);
            this.lt_AudioFile.TabIndex = 11;
            this.lt_AudioFile.TabStop = false;
            this.lt_AudioFile.UseTabStops = false;
            this.lt_AudioFile.Visible = false;
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkLabel1.Location = new System.Drawing.Point(16, 201);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(172, 16);
            this.linkLabel1.TabIndex = 17;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "www.vendor.example";
            // 
            // lbl_status
            // 
            this.lbl_status.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbl_status.Location = new System.Drawing.Point(19, 71);
            this.lbl_status.Name = "lbl_status";
            this.lbl_status.Size = new System.Drawing.Size(380, 23);
            this.lbl_status.TabIndex = 18;
            this.lbl_status.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // SoundLoader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
            this.ClientSize = new System.Drawing.Size(489, 241);
            this.Controls.Add(this.lbl_status);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.lbl_filename);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.stp_Status);
            this.Controls.Add(this.btn_ReadFlashSize);
            this.Controls.Add(this.btn_Exit);
            this.Controls.Add(this.btn_Write);
            this.Controls.Add(this.btn_AddFile);
            this.Controls.Add(this.lt_AudioFile);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.HelpButton = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.Name = "SoundLoader";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Selvinix Audio";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SoundLoader_FormClosing);
            this.Load += new System.EventHandler(this.SoundLoader_Load);
            this.stp_Status.ResumeLayout(false);
            this.stp_Status.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btn_AddFile;
        private System.Windows.Forms.Button btn_Write;
        private System.Windows.Forms.Button btn_Exit;
        private System.Windows.Forms.Button btn_ReadFlashSize;
        private System.Windows.Forms.StatusStrip stp_Status;
        private System.Windows.Forms.ToolStripStatusLabel tsl_Status;
        private System.Windows.Forms.ToolStripProgressBar tsb_Progress;
        private System.ComponentModel.BackgroundWorker bgw_WriteSPI;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lbl_filename;
        private System.Windows.Forms.ListBox lt_AudioFile;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.Label lbl_status;

    }
}
