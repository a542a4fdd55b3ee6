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
            this.labelCharger = new System.Windows.Forms.Label();
            this.comboBoxChargers = new System.Windows.Forms.ComboBox();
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
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(640, 120);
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
    }
}
