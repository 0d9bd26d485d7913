namespace FH2Launcher
{
    partial class BetaQuickSettings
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

        private void InitializeComponent()
        {
            this.createLocalCheckBox = new System.Windows.Forms.CheckBox();
            this.mapLabel = new System.Windows.Forms.Label();
            this.mapComboBox = new System.Windows.Forms.ComboBox();
            this.runDediCheckBox = new System.Windows.Forms.CheckBox();
            this.gameModeLabel = new System.Windows.Forms.Label();
            this.gameModeComboBox = new System.Windows.Forms.ComboBox();
            this.addInstanceButton = new System.Windows.Forms.Button();
            this.removeClientButton = new System.Windows.Forms.Button();
            this.serverHostComboBox = new System.Windows.Forms.ComboBox();
            this.serverHostLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // createLocalCheckBox
            // 
            this.createLocalCheckBox.AutoSize = true;
            this.createLocalCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.createLocalCheckBox.Location = new System.Drawing.Point(3, 3);
            this.createLocalCheckBox.Name = "createLocalCheckBox";
            this.createLocalCheckBox.Size = new System.Drawing.Size(136, 17);
            this.createLocalCheckBox.TabIndex = 0;
            this.createLocalCheckBox.Text = "Create game on startup";
            this.createLocalCheckBox.UseVisualStyleBackColor = false;
            this.createLocalCheckBox.CheckedChanged += new System.EventHandler(this.createLocalCheckBox_CheckedChanged);
            // 
            // mapLabel
            // 
            this.mapLabel.AutoSize = true;
            this.mapLabel.BackColor = System.Drawing.Color.Transparent;
            this.mapLabel.Location = new System.Drawing.Point(11, 101);
            this.mapLabel.Name = "mapLabel";
            this.mapLabel.Size = new System.Drawing.Size(62, 13);
            this.mapLabel.TabIndex = 1;
            this.mapLabel.Text = "Map Name:";
            // 
            // mapComboBox
            // 
            this.mapComboBox.FormattingEnabled = true;
            this.mapComboBox.Location = new System.Drawing.Point(75, 101);
            this.mapComboBox.Name = "mapComboBox";
            this.mapComboBox.Size = new System.Drawing.Size(132, 21);
            this.mapComboBox.TabIndex = 2;
            this.mapComboBox.SelectedIndexChanged += new System.EventHandler(this.mapComboBox_SelectedIndexChanged);
            // 
            // runDediCheckBox
            // 
            this.runDediCheckBox.AutoSize = true;
            this.runDediCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.runDediCheckBox.Location = new System.Drawing.Point(3, 24);
            this.runDediCheckBox.Name = "runDediCheckBox";
            this.runDediCheckBox.Size = new System.Drawing.Size(193, 17);
            this.runDediCheckBox.TabIndex = 3;
            this.runDediCheckBox.Text = "Run dedicated server with auto-join";
            this.runDediCheckBox.UseVisualStyleBackColor = false;
            this.runDediCheckBox.CheckedChanged += new System.EventHandler(this.runDediCheckBox_CheckedChanged);
            // 
            // gameModeLabel
            // 
            this.gameModeLabel.AutoSize = true;
            this.gameModeLabel.BackColor = System.Drawing.Color.Transparent;
            this.gameModeLabel.Location = new System.Drawing.Point(5, 77);
            this.gameModeLabel.Name = "gameModeLabel";
            this.gameModeLabel.Size = new System.Drawing.Size(68, 13);
            this.gameModeLabel.TabIndex = 4;
            this.gameModeLabel.Text = "Game Mode:";
            // 
            // gameModeComboBox
            // 
            this.gameModeComboBox.FormattingEnabled = true;
            this.gameModeComboBox.Location = new System.Drawing.Point(75, 74);
            this.gameModeComboBox.Name = "gameModeComboBox";
            this.gameModeComboBox.Size = new System.Drawing.Size(132, 21);
            this.gameModeComboBox.TabIndex = 5;
            this.gameModeComboBox.SelectedIndexChanged += new System.EventHandler(this.gameModeComboBox_SelectedIndexChanged);
            // 
            // addInstanceButton
            // 
            this.addInstanceButton.Location = new System.Drawing.Point(145, 128);
            this.addInstanceButton.Name = "addInstanceButton";
            this.addInstanceButton.Size = new System.Drawing.Size(62, 23);
            this.addInstanceButton.TabIndex = 6;
            this.addInstanceButton.Text = "Add client";
            this.addInstanceButton.UseVisualStyleBackColor = true;
            this.addInstanceButton.Click += new System.EventHandler(this.addInstanceButton_Click);
            // 
            // removeClientButton
            // 
            this.removeClientButton.Location = new System.Drawing.Point(75, 128);
            this.removeClientButton.Name = "removeClientButton";
            this.removeClientButton.Size = new System.Drawing.Size(66, 23);
            this.removeClientButton.TabIndex = 7;
            this.removeClientButton.Text = "Rem client";
            this.removeClientButton.UseVisualStyleBackColor = true;
            this.removeClientButton.Click += new System.EventHandler(this.removeClientButton_Click);
            // 
            // serverHostComboBox
            // 
            this.serverHostComboBox.FormattingEnabled = true;
            this.serverHostComboBox.Location = new System.Drawing.Point(75, 47);
            this.serverHostComboBox.Name = "serverHostComboBox";
            this.serverHostComboBox.Size = new System.Drawing.Size(132, 21);
            this.serverHostComboBox.TabIndex = 8;
            this.serverHostComboBox.SelectedIndexChanged += new System.EventHandler(this.serverHostComboBox_SelectedIndexChanged);
            // 
            // serverHostLabel
            // 
            this.serverHostLabel.AutoSize = true;
            this.serverHostLabel.BackColor = System.Drawing.Color.Transparent;
            this.serverHostLabel.Location = new System.Drawing.Point(5, 50);
            this.serverHostLabel.Name = "serverHostLabel";
            this.serverHostLabel.Size = new System.Drawing.Size(66, 13);
            this.serverHostLabel.TabIndex = 9;
            this.serverHostLabel.Text = "Server Host:";
            // 
            // BetaQuickSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(120, 255, 255, 255);
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.serverHostLabel);
            this.Controls.Add(this.serverHostComboBox);
            this.Controls.Add(this.removeClientButton);
            this.Controls.Add(this.addInstanceButton);
            this.Controls.Add(this.gameModeComboBox);
            this.Controls.Add(this.gameModeLabel);
            this.Controls.Add(this.runDediCheckBox);
            this.Controls.Add(this.mapComboBox);
            this.Controls.Add(this.mapLabel);
            this.Controls.Add(this.createLocalCheckBox);
            this.Name = "BetaQuickSettings";
            this.Size = new System.Drawing.Size(210, 156);
            this.Load += new System.EventHandler(this.BetaQuickSettings_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.CheckBox createLocalCheckBox;
        private System.Windows.Forms.Label mapLabel;
        private System.Windows.Forms.ComboBox mapComboBox;
        private System.Windows.Forms.CheckBox runDediCheckBox;
        private System.Windows.Forms.Label gameModeLabel;
        private System.Windows.Forms.ComboBox gameModeComboBox;
        private System.Windows.Forms.Button addInstanceButton;
        private System.Windows.Forms.Button removeClientButton;
        private System.Windows.Forms.ComboBox serverHostComboBox;
        private System.Windows.Forms.Label serverHostLabel;
    }
}
