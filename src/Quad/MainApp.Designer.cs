namespace Quad
{
	partial class MainApp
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
			this.btnEncoder1 = new System.Windows.Forms.Button();
			this.btnEncoder2 = new System.Windows.Forms.Button();
			this.btnEncoder3 = new System.Windows.Forms.Button();
			this.btnEncoder4 = new System.Windows.Forms.Button();
			this.pbLogo = new System.Windows.Forms.PictureBox();
			this.btnScan = new System.Windows.Forms.Button();
			this.btnDownload = new System.Windows.Forms.Button();
			this.btnDelete = new System.Windows.Forms.Button();
			this.btnAbort = new System.Windows.Forms.Button();
			this.btnAuto = new System.Windows.Forms.Button();
			this.lvFiles = new System.Windows.Forms.ListView();
			this.colFile = new System.Windows.Forms.ColumnHeader();
			this.colType = new System.Windows.Forms.ColumnHeader();
			this.colDate = new System.Windows.Forms.ColumnHeader();
			this.colSize = new System.Windows.Forms.ColumnHeader();
			this.colLocal = new System.Windows.Forms.ColumnHeader();
			this.pbCopy = new System.Windows.Forms.ProgressBar();
			this.lblProgress = new System.Windows.Forms.Label();
			this.lbStatus = new System.Windows.Forms.ListBox();
			this.tmrUsb = new System.Windows.Forms.Timer(this.components);
			this.tmrAuto = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.pbLogo)).BeginInit();
			this.SuspendLayout();
			// 
			// btnEncoder1
			// 
			this.btnEncoder1.Location = new System.Drawing.Point(12, 12);
			this.btnEncoder1.Name = "btnEncoder1";
			this.btnEncoder1.Size = new System.Drawing.Size(120, 80);
			this.btnEncoder1.TabIndex = 0;
			this.btnEncoder1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.btnEncoder1.Click += new System.EventHandler(this.btnEncoder_Click);
			// 
			// btnEncoder2
			// 
			this.btnEncoder2.Location = new System.Drawing.Point(138, 12);
			this.btnEncoder2.Name = "btnEncoder2";
			this.btnEncoder2.Size = new System.Drawing.Size(120, 80);
			this.btnEncoder2.TabIndex = 1;
			this.btnEncoder2.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.btnEncoder2.Click += new System.EventHandler(this.btnEncoder_Click);
			// 
			// btnEncoder3
			// 
			this.btnEncoder3.Location = new System.Drawing.Point(264, 12);
			this.btnEncoder3.Name = "btnEncoder3";
			this.btnEncoder3.Size = new System.Drawing.Size(120, 80);
			this.btnEncoder3.TabIndex = 2;
			this.btnEncoder3.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.btnEncoder3.Click += new System.EventHandler(this.btnEncoder_Click);
			// 
			// btnEncoder4
			// 
			this.btnEncoder4.Location = new System.Drawing.Point(390, 12);
			this.btnEncoder4.Name = "btnEncoder4";
			this.btnEncoder4.Size = new System.Drawing.Size(120, 80);
			this.btnEncoder4.TabIndex = 3;
			this.btnEncoder4.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.btnEncoder4.Click += new System.EventHandler(this.btnEncoder_Click);
			// 
			// pbLogo
			// 
			this.pbLogo.Location = new System.Drawing.Point(516, 12);
			this.pbLogo.Name = "pbLogo";
			this.pbLogo.Size = new System.Drawing.Size(120, 80);
			this.pbLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pbLogo.TabStop = false;
			// 
			// btnScan
			// 
			this.btnScan.Location = new System.Drawing.Point(12, 98);
			this.btnScan.Name = "btnScan";
			this.btnScan.Size = new System.Drawing.Size(96, 30);
			this.btnScan.TabIndex = 4;
			this.btnScan.Text = "Scan";
			this.btnScan.Click += new System.EventHandler(this.btnScan_Click);
			// 
			// btnDownload
			// 
			this.btnDownload.Location = new System.Drawing.Point(114, 98);
			this.btnDownload.Name = "btnDownload";
			this.btnDownload.Size = new System.Drawing.Size(96, 30);
			this.btnDownload.TabIndex = 5;
			this.btnDownload.Text = "Download";
			this.btnDownload.Click += new System.EventHandler(this.btnDownload_Click);
			// 
			// btnDelete
			// 
			this.btnDelete.Location = new System.Drawing.Point(216, 98);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(96, 30);
			this.btnDelete.TabIndex = 6;
			this.btnDelete.Text = "Delete";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// btnAbort
			// 
			this.btnAbort.Location = new System.Drawing.Point(318, 98);
			this.btnAbort.Name = "btnAbort";
			this.btnAbort.Size = new System.Drawing.Size(96, 30);
			this.btnAbort.TabIndex = 7;
			this.btnAbort.Text = "Abort";
			this.btnAbort.Click += new System.EventHandler(this.btnAbort_Click);
			// 
			// btnAuto
			// 
			this.btnAuto.Location = new System.Drawing.Point(540, 98);
			this.btnAuto.Name = "btnAuto";
			this.btnAuto.Size = new System.Drawing.Size(96, 30);
			this.btnAuto.TabIndex = 8;
			this.btnAuto.Text = "Auto";
			this.btnAuto.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.btnAuto.Click += new System.EventHandler(this.btnAuto_Click);
			// 
			// lvFiles
			// 
			this.lvFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lvFiles.CheckBoxes = true;
			this.lvFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.colFile,
			this.colType,
			this.colDate,
			this.colSize,
			this.colLocal});
			this.lvFiles.FullRowSelect = true;
			this.lvFiles.Location = new System.Drawing.Point(12, 134);
			this.lvFiles.MultiSelect = false;
			this.lvFiles.Name = "lvFiles";
			this.lvFiles.Size = new System.Drawing.Size(624, 260);
			this.lvFiles.TabIndex = 9;
			this.lvFiles.View = System.Windows.Forms.View.Details;
			this.lvFiles.DoubleClick += new System.EventHandler(this.lvFiles_DoubleClick);
			this.lvFiles.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvFiles_KeyDown);
			// 
			// colFile
			// 
			this.colFile.Text = "File";
			this.colFile.Width = 200;
			// 
			// colType
			// 
			this.colType.Text = "Type";
			this.colType.Width = 60;
			// 
			// colDate
			// 
			this.colDate.Text = "Date";
			this.colDate.Width = 150;
			// 
			// colSize
			// 
			this.colSize.Text = "Size";
			this.colSize.Width = 100;
			// 
			// colLocal
			// 
			this.colLocal.Text = "Local copy";
			this.colLocal.Width = 90;
			// 
			// pbCopy
			// 
			this.pbCopy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.pbCopy.Location = new System.Drawing.Point(12, 400);
			this.pbCopy.Name = "pbCopy";
			this.pbCopy.Size = new System.Drawing.Size(300, 20);
			this.pbCopy.TabIndex = 10;
			// 
			// lblProgress
			// 
			this.lblProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lblProgress.Location = new System.Drawing.Point(318, 403);
			this.lblProgress.Name = "lblProgress";
			this.lblProgress.Size = new System.Drawing.Size(318, 17);
			this.lblProgress.TabIndex = 12;
			// 
			// lbStatus
			// 
			this.lbStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lbStatus.Location = new System.Drawing.Point(12, 426);
			this.lbStatus.Name = "lbStatus";
			this.lbStatus.Size = new System.Drawing.Size(624, 121);
			this.lbStatus.TabIndex = 11;
			// 
			// tmrUsb
			// 
			this.tmrUsb.Interval = 1000;
			this.tmrUsb.Tick += new System.EventHandler(this.tmrUsb_Tick);
			// 
			// tmrAuto
			// 
			this.tmrAuto.Tick += new System.EventHandler(this.tmrAuto_Tick);
			// 
			// MainApp
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(648, 558);
			this.Controls.Add(this.btnEncoder1);
			this.Controls.Add(this.btnEncoder2);
			this.Controls.Add(this.btnEncoder3);
			this.Controls.Add(this.btnEncoder4);
			this.Controls.Add(this.pbLogo);
			this.Controls.Add(this.btnScan);
			this.Controls.Add(this.btnDownload);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.btnAbort);
			this.Controls.Add(this.btnAuto);
			this.Controls.Add(this.lvFiles);
			this.Controls.Add(this.pbCopy);
			this.Controls.Add(this.lblProgress);
			this.Controls.Add(this.lbStatus);
			this.Name = "MainApp";
			this.Load += new System.EventHandler(this.MainApp_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainApp_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.pbLogo)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Button btnEncoder1;
		private System.Windows.Forms.Button btnEncoder2;
		private System.Windows.Forms.Button btnEncoder3;
		private System.Windows.Forms.Button btnEncoder4;
		private System.Windows.Forms.PictureBox pbLogo;
		private System.Windows.Forms.Button btnScan;
		private System.Windows.Forms.Button btnDownload;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.Button btnAbort;
		private System.Windows.Forms.Button btnAuto;
		private System.Windows.Forms.ListView lvFiles;
		private System.Windows.Forms.ColumnHeader colFile;
		private System.Windows.Forms.ColumnHeader colType;
		private System.Windows.Forms.ColumnHeader colDate;
		private System.Windows.Forms.ColumnHeader colSize;
		private System.Windows.Forms.ColumnHeader colLocal;
		private System.Windows.Forms.ProgressBar pbCopy;
		private System.Windows.Forms.Label lblProgress;
		private System.Windows.Forms.ListBox lbStatus;
		private System.Windows.Forms.Timer tmrUsb;
		private System.Windows.Forms.Timer tmrAuto;
	}
}
