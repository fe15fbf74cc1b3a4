namespace iDOLPHIN
{
    partial class EffectsForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelGrey = new System.Windows.Forms.Label();
            this.trackBarGrey = new System.Windows.Forms.TrackBar();
            this.labelRed = new System.Windows.Forms.Label();
            this.trackBarRed = new System.Windows.Forms.TrackBar();
            this.labelGreen1 = new System.Windows.Forms.Label();
            this.trackBarGreen1 = new System.Windows.Forms.TrackBar();
            this.labelGreen2 = new System.Windows.Forms.Label();
            this.trackBarGreen2 = new System.Windows.Forms.TrackBar();
            this.labelBlue = new System.Windows.Forms.Label();
            this.trackBarBlue = new System.Windows.Forms.TrackBar();
            this.labelRegister2 = new System.Windows.Forms.Label();
            this.trackBarRegister2 = new System.Windows.Forms.TrackBar();
            this.labelRegister7 = new System.Windows.Forms.Label();
            this.trackBarRegister7 = new System.Windows.Forms.TrackBar();
            this.labelRegister8 = new System.Windows.Forms.Label();
            this.trackBarRegister8 = new System.Windows.Forms.TrackBar();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarGrey)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarRed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarGreen1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarGreen2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarBlue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarRegister2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarRegister7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarRegister8)).BeginInit();
            this.SuspendLayout();
            // 
            // labelGrey
            // 
            this.labelGrey.AutoSize = true;
            this.labelGrey.Location = new System.Drawing.Point(12, 26);
            this.labelGrey.Name = "labelGrey";
            this.labelGrey.Size = new System.Drawing.Size(90, 13);
            this.labelGrey.TabIndex = 0;
            this.labelGrey.Text = "Target grey";
            // 
            // trackBarGrey
            // 
            this.trackBarGrey.Location = new System.Drawing.Point(110, 12);
            this.trackBarGrey.Maximum = 1023;
            this.trackBarGrey.Name = "trackBarGrey";
            this.trackBarGrey.Size = new System.Drawing.Size(270, 45);
            this.trackBarGrey.TabIndex = 1;
            this.trackBarGrey.TickFrequency = 100;
            this.trackBarGrey.Scroll += new System.EventHandler(this.trackBar_Scroll);
            // 
            // labelRed
            // 
            this.labelRed.AutoSize = true;
            this.labelRed.Location = new System.Drawing.Point(12, 76);
            this.labelRed.Name = "labelRed";
            this.labelRed.Size = new System.Drawing.Size(90, 13);
            this.labelRed.TabIndex = 2;
            this.labelRed.Text = "Red gain";
            // 
            // trackBarRed
            // 
            this.trackBarRed.Location = new System.Drawing.Point(110, 62);
            this.trackBarRed.Maximum = 500;
            this.trackBarRed.Name = "trackBarRed";
            this.trackBarRed.Size = new System.Drawing.Size(270, 45);
            this.trackBarRed.TabIndex = 3;
            this.trackBarRed.TickFrequency = 10;
            this.trackBarRed.Scroll += new System.EventHandler(this.trackBar_Scroll);
            // 
            // labelGreen1
            // 
            this.labelGreen1.AutoSize = true;
            this.labelGreen1.Location = new System.Drawing.Point(12, 126);
            this.labelGreen1.Name = "labelGreen1";
            this.labelGreen1.Size = new System.Drawing.Size(90, 13);
            this.labelGreen1.TabIndex = 4;
            this.labelGreen1.Text = "Green1 gain";
            // 
            // trackBarGreen1
            // 
            this.trackBarGreen1.Location = new System.Drawing.Point(110, 112);
            this.trackBarGreen1.Maximum = 500;
            this.trackBarGreen1.Name = "trackBarGreen1";
            this.trackBarGreen1.Size = new System.Drawing.Size(270, 45);
            this.trackBarGreen1.TabIndex = 5;
            this.trackBarGreen1.TickFrequency = 10;
            this.trackBarGreen1.Scroll += new System.EventHandler(this.trackBar_Scroll);
            // 
            // labelGreen2
            // 
            this.labelGreen2.AutoSize = true;
            this.labelGreen2.Location = new System.Drawing.Point(12, 176);
            this.labelGreen2.Name = "labelGreen2";
            this.labelGreen2.Size = new System.Drawing.Size(90, 13);
            this.labelGreen2.TabIndex = 6;
            this.labelGreen2.Text = "Green2 gain";
            // 
            // trackBarGreen2
            // 
            this.trackBarGreen2.Location = new System.Drawing.Point(110, 162);
            this.trackBarGreen2.Maximum = 500;
            this.trackBarGreen2.Name = "trackBarGreen2";
            this.trackBarGreen2.Size = new System.Drawing.Size(270, 45);
            this.trackBarGreen2.TabIndex = 7;
            this.trackBarGreen2.TickFrequency = 10;
            this.trackBarGreen2.Scroll += new System.EventHandler(this.trackBar_Scroll);
            // 
            // labelBlue
            // 
            this.labelBlue.AutoSize = true;
            this.labelBlue.Location = new System.Drawing.Point(12, 226);
            this.labelBlue.Name = "labelBlue";
            this.labelBlue.Size = new System.Drawing.Size(90, 13);
            this.labelBlue.TabIndex = 8;
            this.labelBlue.Text = "Blue gain";
            // 
            // trackBarBlue
            // 
            this.trackBarBlue.Location = new System.Drawing.Point(110, 212);
            this.trackBarBlue.Maximum = 500;
            this.trackBarBlue.Name = "trackBarBlue";
            this.trackBarBlue.Size = new System.Drawing.Size(270, 45);
            this.trackBarBlue.TabIndex = 9;
            this.trackBarBlue.TickFrequency = 10;
            this.trackBarBlue.Scroll += new System.EventHandler(this.trackBar_Scroll);
            // 
            // labelRegister2
            // 
            this.labelRegister2.AutoSize = true;
            this.labelRegister2.Location = new System.Drawing.Point(12, 276);
            this.labelRegister2.Name = "labelRegister2";
            this.labelRegister2.Size = new System.Drawing.Size(90, 13);
            this.labelRegister2.TabIndex = 10;
            this.labelRegister2.Text = "Register 2";
            // 
            // trackBarRegister2
            // 
            this.trackBarRegister2.Location = new System.Drawing.Point(110, 262);
            this.trackBarRegister2.Maximum = 3;
            this.trackBarRegister2.Name = "trackBarRegister2";
            this.trackBarRegister2.Size = new System.Drawing.Size(270, 45);
            this.trackBarRegister2.TabIndex = 11;
            this.trackBarRegister2.TickFrequency = 1;
            this.trackBarRegister2.Scroll += new System.EventHandler(this.trackBar_Scroll);
            // 
            // labelRegister7
            // 
            this.labelRegister7.AutoSize = true;
            this.labelRegister7.Location = new System.Drawing.Point(12, 326);
            this.labelRegister7.Name = "labelRegister7";
            this.labelRegister7.Size = new System.Drawing.Size(90, 13);
            this.labelRegister7.TabIndex = 12;
            this.labelRegister7.Text = "Register 7";
            // 
            // trackBarRegister7
            // 
            this.trackBarRegister7.Location = new System.Drawing.Point(110, 312);
            this.trackBarRegister7.Maximum = 3;
            this.trackBarRegister7.Name = "trackBarRegister7";
            this.trackBarRegister7.Size = new System.Drawing.Size(270, 45);
            this.trackBarRegister7.TabIndex = 13;
            this.trackBarRegister7.TickFrequency = 1;
            this.trackBarRegister7.Scroll += new System.EventHandler(this.trackBar_Scroll);
            // 
            // labelRegister8
            // 
            this.labelRegister8.AutoSize = true;
            this.labelRegister8.Location = new System.Drawing.Point(12, 376);
            this.labelRegister8.Name = "labelRegister8";
            this.labelRegister8.Size = new System.Drawing.Size(90, 13);
            this.labelRegister8.TabIndex = 14;
            this.labelRegister8.Text = "Register 8";
            // 
            // trackBarRegister8
            // 
            this.trackBarRegister8.Location = new System.Drawing.Point(110, 362);
            this.trackBarRegister8.Maximum = 3;
            this.trackBarRegister8.Name = "trackBarRegister8";
            this.trackBarRegister8.Size = new System.Drawing.Size(270, 45);
            this.trackBarRegister8.TabIndex = 15;
            this.trackBarRegister8.TickFrequency = 1;
            this.trackBarRegister8.Scroll += new System.EventHandler(this.trackBar_Scroll);
            // 
            // EffectsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(392, 412);
            this.Controls.Add(this.labelGrey);
            this.Controls.Add(this.trackBarGrey);
            this.Controls.Add(this.labelRed);
            this.Controls.Add(this.trackBarRed);
            this.Controls.Add(this.labelGreen1);
            this.Controls.Add(this.trackBarGreen1);
            this.Controls.Add(this.labelGreen2);
            this.Controls.Add(this.trackBarGreen2);
            this.Controls.Add(this.labelBlue);
            this.Controls.Add(this.trackBarBlue);
            this.Controls.Add(this.labelRegister2);
            this.Controls.Add(this.trackBarRegister2);
            this.Controls.Add(this.labelRegister7);
            this.Controls.Add(this.trackBarRegister7);
            this.Controls.Add(this.labelRegister8);
            this.Controls.Add(this.trackBarRegister8);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EffectsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Effects";
            ((System.ComponentModel.ISupportInitialize)(this.trackBarGrey)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarRed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarGreen1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarGreen2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarBlue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarRegister2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarRegister7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarRegister8)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelGrey;
        private System.Windows.Forms.TrackBar trackBarGrey;
        private System.Windows.Forms.Label labelRed;
        private System.Windows.Forms.TrackBar trackBarRed;
        private System.Windows.Forms.Label labelGreen1;
        private System.Windows.Forms.TrackBar trackBarGreen1;
        private System.Windows.Forms.Label labelGreen2;
        private System.Windows.Forms.TrackBar trackBarGreen2;
        private System.Windows.Forms.Label labelBlue;
        private System.Windows.Forms.TrackBar trackBarBlue;
        private System.Windows.Forms.Label labelRegister2;
        private System.Windows.Forms.TrackBar trackBarRegister2;
        private System.Windows.Forms.Label labelRegister7;
        private System.Windows.Forms.TrackBar trackBarRegister7;
        private System.Windows.Forms.Label labelRegister8;
        private System.Windows.Forms.TrackBar trackBarRegister8;
    }
}
