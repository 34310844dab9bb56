namespace torteDor
{
    partial class efaParam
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
            this.gbSetup = new System.Windows.Forms.GroupBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.tbClientSec = new System.Windows.Forms.TextBox();
            this.tbClientID = new System.Windows.Forms.TextBox();
            this.tbBaseUrl = new System.Windows.Forms.TextBox();
            this.lEpostak = new System.Windows.Forms.Label();
            this.bOdfTempPath = new System.Windows.Forms.Button();
            this.tbExpTempPath = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.bDofTempPath = new System.Windows.Forms.Button();
            this.tbImpTempPath = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.cbNoPolozky = new System.Windows.Forms.CheckBox();
            this.bOdfArchivPath = new System.Windows.Forms.Button();
            this.tbArchOdfPath = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.cbSkkShoda = new System.Windows.Forms.ComboBox();
            this.tbImportMask = new System.Windows.Forms.TextBox();
            this.lImportMask = new System.Windows.Forms.Label();
            this.bDofArchivPath = new System.Windows.Forms.Button();
            this.tbArchDofPath = new System.Windows.Forms.TextBox();
            this.lArchivPath = new System.Windows.Forms.Label();
            this.cbCisPolIs = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tbStredDof = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tbRadaDofZal = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbRadaDof = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.pButtonHolder = new System.Windows.Forms.Panel();
            this.bStorno = new System.Windows.Forms.Button();
            this.bSave = new System.Windows.Forms.Button();
            this.fbDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.gbSetup.SuspendLayout();
            this.pButtonHolder.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbSetup
            // 
            this.gbSetup.Controls.Add(this.label10);
            this.gbSetup.Controls.Add(this.label5);
            this.gbSetup.Controls.Add(this.tbClientSec);
            this.gbSetup.Controls.Add(this.tbClientID);
            this.gbSetup.Controls.Add(this.tbBaseUrl);
            this.gbSetup.Controls.Add(this.lEpostak);
            this.gbSetup.Controls.Add(this.bOdfTempPath);
            this.gbSetup.Controls.Add(this.tbExpTempPath);
            this.gbSetup.Controls.Add(this.label9);
            this.gbSetup.Controls.Add(this.bDofTempPath);
            this.gbSetup.Controls.Add(this.tbImpTempPath);
            this.gbSetup.Controls.Add(this.label8);
            this.gbSetup.Controls.Add(this.cbNoPolozky);
            this.gbSetup.Controls.Add(this.bOdfArchivPath);
            this.gbSetup.Controls.Add(this.tbArchOdfPath);
            this.gbSetup.Controls.Add(this.label3);
            this.gbSetup.Controls.Add(this.label11);
            this.gbSetup.Controls.Add(this.cbSkkShoda);
            this.gbSetup.Controls.Add(this.tbImportMask);
            this.gbSetup.Controls.Add(this.lImportMask);
            this.gbSetup.Controls.Add(this.bDofArchivPath);
            this.gbSetup.Controls.Add(this.tbArchDofPath);
            this.gbSetup.Controls.Add(this.lArchivPath);
            this.gbSetup.Controls.Add(this.cbCisPolIs);
            this.gbSetup.Controls.Add(this.label6);
            this.gbSetup.Controls.Add(this.tbStredDof);
            this.gbSetup.Controls.Add(this.label4);
            this.gbSetup.Controls.Add(this.tbRadaDofZal);
            this.gbSetup.Controls.Add(this.label2);
            this.gbSetup.Controls.Add(this.tbRadaDof);
            this.gbSetup.Controls.Add(this.label1);
            this.gbSetup.Location = new System.Drawing.Point(8, 7);
            this.gbSetup.Name = "gbSetup";
            this.gbSetup.Size = new System.Drawing.Size(377, 374);
            this.gbSetup.TabIndex = 3;
            this.gbSetup.TabStop = false;
            this.gbSetup.Text = " Nastavenie ";
            this.gbSetup.Enter += new System.EventHandler(this.groupBox1_Enter);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(6, 138);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(55, 13);
            this.label10.TabIndex = 52;
            this.label10.Text = "Klient Sec";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 114);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(47, 13);
            this.label5.TabIndex = 51;
            this.label5.Text = "Klient ID";
            // 
            // tbClientSec
            // 
            this.tbClientSec.Location = new System.Drawing.Point(156, 138);
            this.tbClientSec.MaxLength = 255;
            this.tbClientSec.Name = "tbClientSec";
            this.tbClientSec.Size = new System.Drawing.Size(215, 20);
            this.tbClientSec.TabIndex = 50;
            // 
            // tbClientID
            // 
            this.tbClientID.Location = new System.Drawing.Point(156, 114);
            this.tbClientID.MaxLength = 255;
            this.tbClientID.Name = "tbClientID";
            this.tbClientID.Size = new System.Drawing.Size(215, 20);
            this.tbClientID.TabIndex = 49;
            // 
            // tbBaseUrl
            // 
            this.tbBaseUrl.Location = new System.Drawing.Point(156, 90);
            this.tbBaseUrl.MaxLength = 255;
            this.tbBaseUrl.Name = "tbBaseUrl";
            this.tbBaseUrl.Size = new System.Drawing.Size(215, 20);
            this.tbBaseUrl.TabIndex = 48;
            // 
            // lEpostak
            // 
            this.lEpostak.AutoSize = true;
            this.lEpostak.Location = new System.Drawing.Point(6, 90);
            this.lEpostak.Name = "lEpostak";
            this.lEpostak.Size = new System.Drawing.Size(136, 13);
            this.lEpostak.TabIndex = 8;
            this.lEpostak.Text = "BaseUrl pošťáka (SAPI-SK)";
            // 
            // bOdfTempPath
            // 
            this.bOdfTempPath.Location = new System.Drawing.Point(347, 316);
            this.bOdfTempPath.Name = "bOdfTempPath";
            this.bOdfTempPath.Size = new System.Drawing.Size(24, 23);
            this.bOdfTempPath.TabIndex = 47;
            this.bOdfTempPath.Text = "...";
            this.bOdfTempPath.UseVisualStyleBackColor = true;
            this.bOdfTempPath.Click += new System.EventHandler(this.bOdfTempPath_Click);
            // 
            // tbExpTempPath
            // 
            this.tbExpTempPath.Location = new System.Drawing.Point(156, 317);
            this.tbExpTempPath.Name = "tbExpTempPath";
            this.tbExpTempPath.ReadOnly = true;
            this.tbExpTempPath.Size = new System.Drawing.Size(185, 20);
            this.tbExpTempPath.TabIndex = 46;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(6, 317);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(145, 13);
            this.label9.TabIndex = 45;
            this.label9.Text = "Dočasný priečinok pre export";
            // 
            // bDofTempPath
            // 
            this.bDofTempPath.Location = new System.Drawing.Point(347, 261);
            this.bDofTempPath.Name = "bDofTempPath";
            this.bDofTempPath.Size = new System.Drawing.Size(24, 23);
            this.bDofTempPath.TabIndex = 44;
            this.bDofTempPath.Text = "...";
            this.bDofTempPath.UseVisualStyleBackColor = true;
            this.bDofTempPath.Click += new System.EventHandler(this.bDofTempPath_Click);
            // 
            // tbImpTempPath
            // 
            this.tbImpTempPath.Location = new System.Drawing.Point(156, 262);
            this.tbImpTempPath.Name = "tbImpTempPath";
            this.tbImpTempPath.ReadOnly = true;
            this.tbImpTempPath.Size = new System.Drawing.Size(185, 20);
            this.tbImpTempPath.TabIndex = 43;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(6, 262);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(144, 13);
            this.label8.TabIndex = 42;
            this.label8.Text = "Dočasný priečinok pre import";
            // 
            // cbNoPolozky
            // 
            this.cbNoPolozky.AutoSize = true;
            this.cbNoPolozky.Location = new System.Drawing.Point(156, 214);
            this.cbNoPolozky.Name = "cbNoPolozky";
            this.cbNoPolozky.Size = new System.Drawing.Size(151, 17);
            this.cbNoPolozky.TabIndex = 41;
            this.cbNoPolozky.Text = "Nenačítavať položky DOF";
            this.cbNoPolozky.UseVisualStyleBackColor = true;
            this.cbNoPolozky.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // bOdfArchivPath
            // 
            this.bOdfArchivPath.Location = new System.Drawing.Point(347, 290);
            this.bOdfArchivPath.Name = "bOdfArchivPath";
            this.bOdfArchivPath.Size = new System.Drawing.Size(24, 23);
            this.bOdfArchivPath.TabIndex = 40;
            this.bOdfArchivPath.Text = "...";
            this.bOdfArchivPath.UseVisualStyleBackColor = true;
            this.bOdfArchivPath.Click += new System.EventHandler(this.bOdfArchivPath_Click);
            // 
            // tbArchOdfPath
            // 
            this.tbArchOdfPath.Location = new System.Drawing.Point(156, 289);
            this.tbArchOdfPath.Name = "tbArchOdfPath";
            this.tbArchOdfPath.ReadOnly = true;
            this.tbArchOdfPath.Size = new System.Drawing.Size(185, 20);
            this.tbArchOdfPath.TabIndex = 39;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 289);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(121, 13);
            this.label3.TabIndex = 38;
            this.label3.Text = "Archívny priečinok ODF";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(6, 187);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(103, 13);
            this.label11.TabIndex = 21;
            this.label11.Text = "SKK je zhodná, keď";
            // 
            // cbSkkShoda
            // 
            this.cbSkkShoda.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSkkShoda.FormattingEnabled = true;
            this.cbSkkShoda.Location = new System.Drawing.Point(156, 187);
            this.cbSkkShoda.Name = "cbSkkShoda";
            this.cbSkkShoda.Size = new System.Drawing.Size(215, 21);
            this.cbSkkShoda.TabIndex = 22;
            // 
            // tbImportMask
            // 
            this.tbImportMask.Location = new System.Drawing.Point(156, 346);
            this.tbImportMask.Name = "tbImportMask";
            this.tbImportMask.Size = new System.Drawing.Size(215, 20);
            this.tbImportMask.TabIndex = 37;
            // 
            // lImportMask
            // 
            this.lImportMask.AutoSize = true;
            this.lImportMask.Location = new System.Drawing.Point(6, 346);
            this.lImportMask.Name = "lImportMask";
            this.lImportMask.Size = new System.Drawing.Size(114, 13);
            this.lImportMask.TabIndex = 36;
            this.lImportMask.Text = "Maska import. súborov";
            // 
            // bDofArchivPath
            // 
            this.bDofArchivPath.Location = new System.Drawing.Point(347, 236);
            this.bDofArchivPath.Name = "bDofArchivPath";
            this.bDofArchivPath.Size = new System.Drawing.Size(24, 23);
            this.bDofArchivPath.TabIndex = 35;
            this.bDofArchivPath.Text = "...";
            this.bDofArchivPath.UseVisualStyleBackColor = true;
            this.bDofArchivPath.Click += new System.EventHandler(this.bDofArchivPath_Click);
            // 
            // tbArchDofPath
            // 
            this.tbArchDofPath.Location = new System.Drawing.Point(156, 237);
            this.tbArchDofPath.Name = "tbArchDofPath";
            this.tbArchDofPath.ReadOnly = true;
            this.tbArchDofPath.Size = new System.Drawing.Size(185, 20);
            this.tbArchDofPath.TabIndex = 34;
            // 
            // lArchivPath
            // 
            this.lArchivPath.AutoSize = true;
            this.lArchivPath.Location = new System.Drawing.Point(6, 237);
            this.lArchivPath.Name = "lArchivPath";
            this.lArchivPath.Size = new System.Drawing.Size(121, 13);
            this.lArchivPath.TabIndex = 33;
            this.lArchivPath.Text = "Archívny priečinok DOF";
            // 
            // cbCisPolIs
            // 
            this.cbCisPolIs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCisPolIs.FormattingEnabled = true;
            this.cbCisPolIs.Location = new System.Drawing.Point(156, 162);
            this.cbCisPolIs.Name = "cbCisPolIs";
            this.cbCisPolIs.Size = new System.Drawing.Size(215, 21);
            this.cbCisPolIs.TabIndex = 14;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 162);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(81, 13);
            this.label6.TabIndex = 13;
            this.label6.Text = "Číslo položky je";
            // 
            // tbStredDof
            // 
            this.tbStredDof.Location = new System.Drawing.Point(156, 66);
            this.tbStredDof.Name = "tbStredDof";
            this.tbStredDof.Size = new System.Drawing.Size(215, 20);
            this.tbStredDof.TabIndex = 7;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 66);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(76, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Stredisko DOF";
            // 
            // tbRadaDofZal
            // 
            this.tbRadaDofZal.Location = new System.Drawing.Point(156, 42);
            this.tbRadaDofZal.Name = "tbRadaDofZal";
            this.tbRadaDofZal.Size = new System.Drawing.Size(215, 20);
            this.tbRadaDofZal.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 41);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(134, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Číselný rad DOF (dobropis)";
            // 
            // tbRadaDof
            // 
            this.tbRadaDof.Location = new System.Drawing.Point(156, 18);
            this.tbRadaDof.Name = "tbRadaDof";
            this.tbRadaDof.Size = new System.Drawing.Size(215, 20);
            this.tbRadaDof.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(85, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Číselný rad DOF";
            // 
            // pButtonHolder
            // 
            this.pButtonHolder.Controls.Add(this.bStorno);
            this.pButtonHolder.Controls.Add(this.bSave);
            this.pButtonHolder.Dock = System.Windows.Forms.DockStyle.Right;
            this.pButtonHolder.Location = new System.Drawing.Point(391, 0);
            this.pButtonHolder.Name = "pButtonHolder";
            this.pButtonHolder.Size = new System.Drawing.Size(95, 387);
            this.pButtonHolder.TabIndex = 1;
            // 
            // bStorno
            // 
            this.bStorno.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bStorno.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bStorno.Location = new System.Drawing.Point(4, 40);
            this.bStorno.Name = "bStorno";
            this.bStorno.Size = new System.Drawing.Size(88, 30);
            this.bStorno.TabIndex = 3;
            this.bStorno.Text = "Zrušiť";
            this.bStorno.UseVisualStyleBackColor = true;
            this.bStorno.Click += new System.EventHandler(this.bStorno_Click);
            // 
            // bSave
            // 
            this.bSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bSave.Location = new System.Drawing.Point(4, 7);
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(88, 30);
            this.bSave.TabIndex = 2;
            this.bSave.Text = "Uložiť";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new System.EventHandler(this.bSave_Click);
            // 
            // efaParam
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bStorno;
            this.ClientSize = new System.Drawing.Size(486, 387);
            this.Controls.Add(this.pButtonHolder);
            this.Controls.Add(this.gbSetup);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "efaParam";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Nastavenie parametrov SAPI eFakturácie";
            this.Shown += new System.EventHandler(this.efaParam_Shown);
            this.gbSetup.ResumeLayout(false);
            this.gbSetup.PerformLayout();
            this.pButtonHolder.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox gbSetup;
        private System.Windows.Forms.Panel pButtonHolder;
        private System.Windows.Forms.Button bStorno;
        private System.Windows.Forms.Button bSave;
        private System.Windows.Forms.TextBox tbRadaDof;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbRadaDofZal;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbStredDof;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tbImportMask;
        private System.Windows.Forms.Label lImportMask;
        private System.Windows.Forms.Button bDofArchivPath;
        private System.Windows.Forms.TextBox tbArchDofPath;
        private System.Windows.Forms.Label lArchivPath;
        private System.Windows.Forms.FolderBrowserDialog fbDialog;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.ComboBox cbSkkShoda;
        private System.Windows.Forms.Button bOdfArchivPath;
        private System.Windows.Forms.TextBox tbArchOdfPath;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox cbNoPolozky;
        private System.Windows.Forms.Button bOdfTempPath;
        private System.Windows.Forms.TextBox tbExpTempPath;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Button bDofTempPath;
        private System.Windows.Forms.TextBox tbImpTempPath;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox cbCisPolIs;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lEpostak;
        private System.Windows.Forms.TextBox tbBaseUrl;
        private System.Windows.Forms.TextBox tbClientSec;
        private System.Windows.Forms.TextBox tbClientID;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label5;
    }
}
