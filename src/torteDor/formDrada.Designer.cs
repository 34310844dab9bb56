namespace torteDor
{
	partial class formDrada
	{
		private global::System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			global::System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(formDrada));
			this.bok = new global::System.Windows.Forms.Button();
			this.bCancel = new global::System.Windows.Forms.Button();
			this.lbListDrad = new global::System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// bok
			this.bok.Anchor = global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Right;
			this.bok.DialogResult = global::System.Windows.Forms.DialogResult.OK;
			this.bok.ImeMode = global::System.Windows.Forms.ImeMode.NoControl;
			this.bok.Location = new global::System.Drawing.Point(461, 12);
			this.bok.Name = "bok";
			this.bok.Size = new global::System.Drawing.Size(88, 32);
			this.bok.TabIndex = 1;
			this.bok.Text = "Spracovať";
			this.bok.UseVisualStyleBackColor = true;
			// bCancel
			this.bCancel.Anchor = global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Right;
			this.bCancel.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
			this.bCancel.ImeMode = global::System.Windows.Forms.ImeMode.NoControl;
			this.bCancel.Location = new global::System.Drawing.Point(461, 50);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new global::System.Drawing.Size(88, 32);
			this.bCancel.TabIndex = 2;
			this.bCancel.Text = "Zrušiť";
			this.bCancel.UseVisualStyleBackColor = true;
			// lbListDrad
			this.lbListDrad.FormattingEnabled = true;
			this.lbListDrad.Location = new global::System.Drawing.Point(13, 12);
			this.lbListDrad.Name = "lbListDrad";
			this.lbListDrad.Size = new global::System.Drawing.Size(428, 160);
			this.lbListDrad.TabIndex = 3;
			// formDrada
			this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new global::System.Drawing.Size(561, 180);
			this.Controls.Add(this.lbListDrad);
			this.Controls.Add(this.bCancel);
			this.Controls.Add(this.bok);
			this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((global::System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "formDrada";
			this.Text = "Importovať do radu";
			this.ResumeLayout(false);
		}

		private global::System.Windows.Forms.Button bok;
		private global::System.Windows.Forms.Button bCancel;
		private global::System.Windows.Forms.ListBox lbListDrad;
	}
}
