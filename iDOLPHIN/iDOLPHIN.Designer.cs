namespace iDOLPHIN
{
    partial class IDOLPHIN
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IDOLPHIN));
            this.trackBarBrigtness = new System.Windows.Forms.TrackBar();
            this.VideoBox = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.BInformation = new System.Windows.Forms.Button();
            this.BDICOM = new System.Windows.Forms.Button();
            this.BPlay = new System.Windows.Forms.Button();
            this.BReverse = new System.Windows.Forms.Button();
            this.BFolder = new System.Windows.Forms.Button();
            this.BEffects = new System.Windows.Forms.Button();
            this.BScreenshot = new System.Windows.Forms.Button();
            this.BRecording = new System.Windows.Forms.Button();
            this.BZoomIn = new System.Windows.Forms.Button();
            this.BZoomOut = new System.Windows.Forms.Button();
            this.BRotation = new System.Windows.Forms.Button();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.FPSBox = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarBrigtness)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.VideoBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.SuspendLayout();
            // 
            // trackBarBrigtness
            // 
            this.trackBarBrigtness.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.trackBarBrigtness.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.trackBarBrigtness.Location = new System.Drawing.Point(895, 311);
            this.trackBarBrigtness.Maximum = 500;
            this.trackBarBrigtness.Name = "trackBarBrigtness";
            this.trackBarBrigtness.Size = new System.Drawing.Size(161, 45);
            this.trackBarBrigtness.TabIndex = 4;
            this.trackBarBrigtness.TickFrequency = 10;
            this.trackBarBrigtness.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarBrigtness.Value = 120;
            this.trackBarBrigtness.Scroll += new System.EventHandler(this.trackBarBrigtness_Scroll);
            // 
            // VideoBox
            // 
            this.VideoBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.VideoBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.VideoBox.Image = global::iDOLPHIN.Properties.Resources.by250;
            this.VideoBox.Location = new System.Drawing.Point(262, 272);
            this.VideoBox.Margin = new System.Windows.Forms.Padding(0);
            this.VideoBox.Name = "VideoBox";
            this.VideoBox.Size = new System.Drawing.Size(250, 250);
            this.VideoBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.VideoBox.TabIndex = 5;
            this.VideoBox.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.pictureBox2.Image = global::iDOLPHIN.Properties.Resources.Brightness;
            this.pictureBox2.Location = new System.Drawing.Point(847, 309);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(45, 45);
            this.pictureBox2.TabIndex = 3;
            this.pictureBox2.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.pictureBox1.Image = global::iDOLPHIN.Properties.Resources.Logo01;
            this.pictureBox1.Location = new System.Drawing.Point(846, 677);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(210, 68);
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            // 
            // BInformation
            // 
            this.BInformation.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.BInformation.BackColor = System.Drawing.Color.FromArgb(120, 120, 120);
            this.BInformation.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.BInformation.Enabled = false;
            this.BInformation.FlatAppearance.BorderSize = 0;
            this.BInformation.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BInformation.Image = global::iDOLPHIN.Properties.Resources.Information;
            this.BInformation.Location = new System.Drawing.Point(956, 570);
            this.BInformation.Margin = new System.Windows.Forms.Padding(0);
            this.BInformation.Name = "BInformation";
            this.BInformation.Size = new System.Drawing.Size(99, 99);
            this.BInformation.TabIndex = 1;
            this.BInformation.TabStop = false;
            this.BInformation.UseVisualStyleBackColor = false;
            this.BInformation.Click += new System.EventHandler(this.BInformation_Click);
            this.BInformation.MouseLeave += new System.EventHandler(this.BInformation_MouseLeave);
            this.BInformation.MouseMove += new System.Windows.Forms.MouseEventHandler(this.BInformation_MouseMove);
            // 
            // BDICOM
            // 
            this.BDICOM.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.BDICOM.BackColor = System.Drawing.Color.FromArgb(120, 120, 120);
            this.BDICOM.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.BDICOM.Enabled = false;
            this.BDICOM.FlatAppearance.BorderSize = 0;
            this.BDICOM.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BDICOM.Image = global::iDOLPHIN.Properties.Resources.DICOM;
            this.BDICOM.Location = new System.Drawing.Point(846, 570);
            this.BDICOM.Margin = new System.Windows.Forms.Padding(0);
            this.BDICOM.Name = "BDICOM";
            this.BDICOM.Size = new System.Drawing.Size(99, 99);
            this.BDICOM.TabIndex = 2;
            this.BDICOM.TabStop = false;
            this.BDICOM.UseVisualStyleBackColor = false;
            this.BDICOM.Click += new System.EventHandler(this.BDICOM_Click);
            this.BDICOM.MouseLeave += new System.EventHandler(this.BDICOM_MouseLeave);
            this.BDICOM.MouseMove += new System.Windows.Forms.MouseEventHandler(this.BDICOM_MouseMove);
            // 
            // BPlay
            // 
            this.BPlay.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.BPlay.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.BPlay.FlatAppearance.BorderSize = 0;
            this.BPlay.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BPlay.Image = global::iDOLPHIN.Properties.Resources.Play;
            this.BPlay.Location = new System.Drawing.Point(847, 95);
            this.BPlay.Margin = new System.Windows.Forms.Padding(0);
            this.BPlay.Name = "BPlay";
            this.BPlay.Size = new System.Drawing.Size(210, 210);
            this.BPlay.TabIndex = 0;
            this.BPlay.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            this.BPlay.UseVisualStyleBackColor = false;
            this.BPlay.Click += new System.EventHandler(this.BPlayMouseClick);
            this.BPlay.MouseLeave += new System.EventHandler(this.BPlayMouseLeave);
            this.BPlay.MouseMove += new System.Windows.Forms.MouseEventHandler(this.BPlayMouseMove);
            // 
            // BReverse
            // 
            this.BReverse.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.BReverse.BackColor = System.Drawing.Color.FromArgb(120, 120, 120);
            this.BReverse.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.BReverse.FlatAppearance.BorderSize = 0;
            this.BReverse.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BReverse.Image = global::iDOLPHIN.Properties.Resources.Reverse;
            this.BReverse.Location = new System.Drawing.Point(1012, 43);
            this.BReverse.Margin = new System.Windows.Forms.Padding(0);
            this.BReverse.Name = "BReverse";
            this.BReverse.Size = new System.Drawing.Size(44, 44);
            this.BReverse.TabIndex = 0;
            this.BReverse.UseVisualStyleBackColor = false;
            this.BReverse.Click += new System.EventHandler(this.BReverse_Click);
            this.BReverse.MouseLeave += new System.EventHandler(this.BReverseMouseLeave);
            this.BReverse.MouseMove += new System.Windows.Forms.MouseEventHandler(this.BReverseMouseMove);
            // 
            // BFolder
            // 
            this.BFolder.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.BFolder.BackColor = System.Drawing.Color.FromArgb(120, 120, 120);
            this.BFolder.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.BFolder.FlatAppearance.BorderSize = 0;
            this.BFolder.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BFolder.Image = global::iDOLPHIN.Properties.Resources.Folder;
            this.BFolder.Location = new System.Drawing.Point(956, 464);
            this.BFolder.Margin = new System.Windows.Forms.Padding(0);
            this.BFolder.Name = "BFolder";
            this.BFolder.Size = new System.Drawing.Size(99, 99);
            this.BFolder.TabIndex = 0;
            this.BFolder.TabStop = false;
            this.BFolder.UseVisualStyleBackColor = false;
            this.BFolder.Click += new System.EventHandler(this.BFolder_Click);
            this.BFolder.MouseLeave += new System.EventHandler(this.BFolder_MouseLeave);
            this.BFolder.MouseMove += new System.Windows.Forms.MouseEventHandler(this.BFolder_MouseMove);
            // 
            // BEffects
            // 
            this.BEffects.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.BEffects.BackColor = System.Drawing.Color.FromArgb(120, 120, 120);
            this.BEffects.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.BEffects.FlatAppearance.BorderSize = 0;
            this.BEffects.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BEffects.Image = global::iDOLPHIN.Properties.Resources.Effects;
            this.BEffects.Location = new System.Drawing.Point(846, 464);
            this.BEffects.Margin = new System.Windows.Forms.Padding(0);
            this.BEffects.Name = "BEffects";
            this.BEffects.Size = new System.Drawing.Size(99, 99);
            this.BEffects.TabIndex = 0;
            this.BEffects.TabStop = false;
            this.BEffects.UseVisualStyleBackColor = false;
            this.BEffects.Click += new System.EventHandler(this.BEffects_Click);
            this.BEffects.MouseLeave += new System.EventHandler(this.BEffects_MouseLeave);
            this.BEffects.MouseMove += new System.Windows.Forms.MouseEventHandler(this.BEffects_MouseMove);
            // 
            // BScreenshot
            // 
            this.BScreenshot.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.BScreenshot.BackColor = System.Drawing.Color.FromArgb(120, 120, 120);
            this.BScreenshot.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.BScreenshot.FlatAppearance.BorderSize = 0;
            this.BScreenshot.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BScreenshot.Image = global::iDOLPHIN.Properties.Resources.Screenshot;
            this.BScreenshot.Location = new System.Drawing.Point(956, 358);
            this.BScreenshot.Margin = new System.Windows.Forms.Padding(0);
            this.BScreenshot.Name = "BScreenshot";
            this.BScreenshot.Size = new System.Drawing.Size(99, 99);
            this.BScreenshot.TabIndex = 0;
            this.BScreenshot.TabStop = false;
            this.BScreenshot.UseVisualStyleBackColor = false;
            this.BScreenshot.Click += new System.EventHandler(this.BScreenshot_Click);
            this.BScreenshot.MouseLeave += new System.EventHandler(this.BScreenshot_MouseLeave);
            this.BScreenshot.MouseMove += new System.Windows.Forms.MouseEventHandler(this.BScreenshot_MouseMove);
            // 
            // BRecording
            // 
            this.BRecording.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.BRecording.BackColor = System.Drawing.Color.FromArgb(120, 120, 120);
            this.BRecording.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.BRecording.FlatAppearance.BorderSize = 0;
            this.BRecording.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BRecording.Font = new System.Drawing.Font("굴림", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.BRecording.ForeColor = System.Drawing.Color.Red;
            this.BRecording.Image = global::iDOLPHIN.Properties.Resources.Record;
            this.BRecording.Location = new System.Drawing.Point(846, 358);
            this.BRecording.Margin = new System.Windows.Forms.Padding(0);
            this.BRecording.Name = "BRecording";
            this.BRecording.Size = new System.Drawing.Size(99, 99);
            this.BRecording.TabIndex = 0;
            this.BRecording.TabStop = false;
            this.BRecording.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.BRecording.UseVisualStyleBackColor = false;
            this.BRecording.Click += new System.EventHandler(this.BRecording_Click);
            this.BRecording.MouseLeave += new System.EventHandler(this.BRecording_MouseLeave);
            this.BRecording.MouseMove += new System.Windows.Forms.MouseEventHandler(this.BRecording_MouseMove);
            // 
            // BZoomIn
            // 
            this.BZoomIn.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.BZoomIn.BackColor = System.Drawing.Color.FromArgb(120, 120, 120);
            this.BZoomIn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.BZoomIn.FlatAppearance.BorderSize = 0;
            this.BZoomIn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BZoomIn.Image = global::iDOLPHIN.Properties.Resources.Zoom_In;
            this.BZoomIn.Location = new System.Drawing.Point(849, 43);
            this.BZoomIn.Margin = new System.Windows.Forms.Padding(0);
            this.BZoomIn.Name = "BZoomIn";
            this.BZoomIn.Size = new System.Drawing.Size(44, 44);
            this.BZoomIn.TabIndex = 0;
            this.BZoomIn.UseVisualStyleBackColor = false;
            this.BZoomIn.Click += new System.EventHandler(this.BZoomIn_Click);
            this.BZoomIn.MouseLeave += new System.EventHandler(this.BZoomInMouseLeave);
            this.BZoomIn.MouseMove += new System.Windows.Forms.MouseEventHandler(this.BZoomInMouseMove);
            // 
            // BZoomOut
            // 
            this.BZoomOut.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.BZoomOut.BackColor = System.Drawing.Color.FromArgb(120, 120, 120);
            this.BZoomOut.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.BZoomOut.FlatAppearance.BorderSize = 0;
            this.BZoomOut.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BZoomOut.Image = global::iDOLPHIN.Properties.Resources.Zoom_Out;
            this.BZoomOut.Location = new System.Drawing.Point(904, 43);
            this.BZoomOut.Margin = new System.Windows.Forms.Padding(0);
            this.BZoomOut.Name = "BZoomOut";
            this.BZoomOut.Size = new System.Drawing.Size(44, 44);
            this.BZoomOut.TabIndex = 0;
            this.BZoomOut.UseVisualStyleBackColor = false;
            this.BZoomOut.Click += new System.EventHandler(this.BZoomOut_Click);
            this.BZoomOut.MouseLeave += new System.EventHandler(this.BZoomOutMouseLeave);
            this.BZoomOut.MouseMove += new System.Windows.Forms.MouseEventHandler(this.BZoomOutMouseMove);
            // 
            // BRotation
            // 
            this.BRotation.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.BRotation.BackColor = System.Drawing.Color.FromArgb(120, 120, 120);
            this.BRotation.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.BRotation.FlatAppearance.BorderSize = 0;
            this.BRotation.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BRotation.Image = global::iDOLPHIN.Properties.Resources.Rotation_Left;
            this.BRotation.Location = new System.Drawing.Point(959, 43);
            this.BRotation.Margin = new System.Windows.Forms.Padding(0);
            this.BRotation.Name = "BRotation";
            this.BRotation.Size = new System.Drawing.Size(44, 44);
            this.BRotation.TabIndex = 0;
            this.BRotation.UseVisualStyleBackColor = false;
            this.BRotation.Click += new System.EventHandler(this.BRotation_Click);
            this.BRotation.MouseLeave += new System.EventHandler(this.BRotationMouseLeave);
            this.BRotation.MouseMove += new System.Windows.Forms.MouseEventHandler(this.BRotationMouseMove);
            // 
            // pictureBox3
            // 
            this.pictureBox3.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.pictureBox3.Image = global::iDOLPHIN.Properties.Resources.Boarderline01;
            this.pictureBox3.Location = new System.Drawing.Point(794, 43);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(10, 703);
            this.pictureBox3.TabIndex = 6;
            this.pictureBox3.TabStop = false;
            // 
            // FPSBox
            // 
            this.FPSBox.BackColor = System.Drawing.Color.Black;
            this.FPSBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.FPSBox.ForeColor = System.Drawing.Color.FromArgb(255, 255, 192);
            this.FPSBox.Location = new System.Drawing.Point(13, 13);
            this.FPSBox.Margin = new System.Windows.Forms.Padding(0);
            this.FPSBox.Name = "FPSBox";
            this.FPSBox.Size = new System.Drawing.Size(390, 14);
            this.FPSBox.TabIndex = 7;
            // 
            // IDOLPHIN
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Black;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(1093, 762);
            this.Controls.Add(this.FPSBox);
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.VideoBox);
            this.Controls.Add(this.trackBarBrigtness);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.BInformation);
            this.Controls.Add(this.BDICOM);
            this.Controls.Add(this.BPlay);
            this.Controls.Add(this.BReverse);
            this.Controls.Add(this.BFolder);
            this.Controls.Add(this.BEffects);
            this.Controls.Add(this.BScreenshot);
            this.Controls.Add(this.BRecording);
            this.Controls.Add(this.BZoomIn);
            this.Controls.Add(this.BZoomOut);
            this.Controls.Add(this.BRotation);
            this.ForeColor = System.Drawing.Color.Black;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "IDOLPHIN";
            this.Text = "iDOLPHIN Viewer v2.0";
            this.TopMost = true;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.iDOLPHINClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.keyDownEvt);
            ((System.ComponentModel.ISupportInitialize)(this.trackBarBrigtness)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.VideoBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button BRotation;
        private System.Windows.Forms.Button BZoomOut;
        private System.Windows.Forms.Button BZoomIn;
        private System.Windows.Forms.Button BReverse;
        private System.Windows.Forms.Button BPlay;
        private System.Windows.Forms.Button BRecording;
        private System.Windows.Forms.Button BScreenshot;
        private System.Windows.Forms.Button BEffects;
        private System.Windows.Forms.Button BFolder;
        private System.Windows.Forms.Button BInformation;
        private System.Windows.Forms.Button BDICOM;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TrackBar trackBarBrigtness;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.PictureBox VideoBox;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.TextBox FPSBox;
    }
}
