namespace BatteryCharger
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelCharger = new System.Windows.Forms.Label();
            this.comboBoxChargers = new System.Windows.Forms.ComboBox();
            this.labelRequest = new System.Windows.Forms.Label();
            this.comboBoxRequests = new System.Windows.Forms.ComboBox();
            this.btnSend = new System.Windows.Forms.Button();
            this.labelSerialNumber = new System.Windows.Forms.Label();
            this.textBoxSerialNumber = new System.Windows.Forms.TextBox();
            this.btnSendSerialNumber = new System.Windows.Forms.Button();
            this.btnDownload = new System.Windows.Forms.Button();
            this.progressBarDownload = new System.Windows.Forms.ProgressBar();
            this.listBoxLog = new System.Windows.Forms.ListBox();
            this.timerRead = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // labelCharger
            // 
            this.labelCharger.AutoSize = true;
            this.labelCharger.Location = new System.Drawing.Point(12, 15);
            this.labelCharger.Name = "labelCharger";
            this.labelCharger.Size = new System.Drawing.Size(46, 13);
            this.labelCharger.TabIndex = 0;
            this.labelCharger.Text = "Charger";
            // 
            // comboBoxChargers
            // 
            this.comboBoxChargers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxChargers.Location = new System.Drawing.Point(80, 12);
            this.comboBoxChargers.Name = "comboBoxChargers";
            this.comboBoxChargers.Size = new System.Drawing.Size(200, 21);
            this.comboBoxChargers.TabIndex = 1;
            this.comboBoxChargers.SelectionChangeCommitted += new System.EventHandler(this.comboBoxChargers_SelectionChangeCommitted);
            // 
            // labelRequest
            // 
            this.labelRequest.AutoSize = true;
            this.labelRequest.Location = new System.Drawing.Point(12, 45);
            this.labelRequest.Name = "labelRequest";
            this.labelRequest.Size = new System.Drawing.Size(47, 13);
            this.labelRequest.TabIndex = 2;
            this.labelRequest.Text = "Request";
            // 
            // comboBoxRequests
            // 
            this.comboBoxRequests.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRequests.Location = new System.Drawing.Point(80, 42);
            this.comboBoxRequests.Name = "comboBoxRequests";
            this.comboBoxRequests.Size = new System.Drawing.Size(440, 21);
            this.comboBoxRequests.TabIndex = 3;
            // 
            // btnSend
            // 
            this.btnSend.Location = new System.Drawing.Point(530, 41);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(98, 23);
            this.btnSend.TabIndex = 4;
            this.btnSend.Text = "Send";
            this.btnSend.UseVisualStyleBackColor = true;
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // labelSerialNumber
            // 
            this.labelSerialNumber.AutoSize = true;
            this.labelSerialNumber.Location = new System.Drawing.Point(12, 75);
            this.labelSerialNumber.Name = "labelSerialNumber";
            this.labelSerialNumber.Size = new System.Drawing.Size(46, 13);
            this.labelSerialNumber.TabIndex = 5;
            this.labelSerialNumber.Text = "Serial #";
            // 
            // textBoxSerialNumber
            // 
            this.textBoxSerialNumber.Location = new System.Drawing.Point(80, 72);
            this.textBoxSerialNumber.Name = "textBoxSerialNumber";
            this.textBoxSerialNumber.Size = new System.Drawing.Size(200, 20);
            this.textBoxSerialNumber.TabIndex = 6;
            // 
            // btnSendSerialNumber
            // 
            this.btnSendSerialNumber.Location = new System.Drawing.Point(290, 71);
            this.btnSendSerialNumber.Name = "btnSendSerialNumber";
            this.btnSendSerialNumber.Size = new System.Drawing.Size(130, 23);
            this.btnSendSerialNumber.TabIndex = 7;
            this.btnSendSerialNumber.Text = "Download Serial #";
            this.btnSendSerialNumber.UseVisualStyleBackColor = true;
            this.btnSendSerialNumber.Click += new System.EventHandler(this.btnSendSerialNumber_Click);
            // 
            // btnDownload
            // 
            this.btnDownload.Location = new System.Drawing.Point(12, 102);
            this.btnDownload.Name = "btnDownload";
            this.btnDownload.Size = new System.Drawing.Size(100, 23);
            this.btnDownload.TabIndex = 8;
            this.btnDownload.Text = "Download...";
            this.btnDownload.UseVisualStyleBackColor = true;
            this.btnDownload.Click += new System.EventHandler(this.btnDownload_Click);
            // 
            // progressBarDownload
            // 
            this.progressBarDownload.Location = new System.Drawing.Point(120, 102);
            this.progressBarDownload.Name = "progressBarDownload";
            this.progressBarDownload.Size = new System.Drawing.Size(508, 23);
            this.progressBarDownload.TabIndex = 9;
            // 
            // listBoxLog
            // 
            this.listBoxLog.HorizontalScrollbar = true;
            this.listBoxLog.Location = new System.Drawing.Point(12, 135);
            this.listBoxLog.Name = "listBoxLog";
            this.listBoxLog.Size = new System.Drawing.Size(616, 277);
            this.listBoxLog.TabIndex = 10;
            // 
            // timerRead
            // 
            this.timerRead.Enabled = true;
            this.timerRead.Interval = 100;
            this.timerRead.Tick += new System.EventHandler(this.timerRead_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(640, 424);
            this.Controls.Add(this.listBoxLog);
            this.Controls.Add(this.progressBarDownload);
            this.Controls.Add(this.btnDownload);
            this.Controls.Add(this.btnSendSerialNumber);
            this.Controls.Add(this.textBoxSerialNumber);
            this.Controls.Add(this.labelSerialNumber);
            this.Controls.Add(this.btnSend);
            this.Controls.Add(this.comboBoxRequests);
            this.Controls.Add(this.labelRequest);
            this.Controls.Add(this.comboBoxChargers);
            this.Controls.Add(this.labelCharger);
            this.Name = "MainForm";
            this.Text = "Battery Charger";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelCharger;
        private System.Windows.Forms.ComboBox comboBoxChargers;
        private System.Windows.Forms.Label labelRequest;
        private System.Windows.Forms.ComboBox comboBoxRequests;
        private System.Windows.Forms.Button btnSend;
        private System.Windows.Forms.Label labelSerialNumber;
        private System.Windows.Forms.TextBox textBoxSerialNumber;
        private System.Windows.Forms.Button btnSendSerialNumber;
        private System.Windows.Forms.Button btnDownload;
        private System.Windows.Forms.ProgressBar progressBarDownload;
        private System.Windows.Forms.ListBox listBoxLog;
        private System.Windows.Forms.Timer timerRead;
    }
}
