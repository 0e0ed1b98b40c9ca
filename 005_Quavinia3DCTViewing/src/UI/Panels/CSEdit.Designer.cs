namespace Quavinia._3DCT.Viewing.UI.Panels
{
    partial class CSEdit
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CSEdit));
            this.pnlMain = new Quavinia.Common.Controls.CustomControls.Panel();
            this.btnPresets = new Quavinia.Common.Controls.CustomControls.Button();
            this.pnlH = new System.Windows.Forms.Panel();
            this.btnHeight = new Quavinia.Common.Controls.CustomControls.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.pnlW = new System.Windows.Forms.Panel();
            this.btnWidth = new Quavinia.Common.Controls.CustomControls.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.pnlST = new System.Windows.Forms.Panel();
            this.btnST = new Quavinia.Common.Controls.CustomControls.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.pnlPI = new System.Windows.Forms.Panel();
            this.btnPI = new Quavinia.Common.Controls.CustomControls.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.pnlRow = new System.Windows.Forms.Panel();
            this.btnRow = new Quavinia.Common.Controls.CustomControls.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.pnlCol = new System.Windows.Forms.Panel();
            this.btnCol = new Quavinia.Common.Controls.CustomControls.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.cmColumns = new Quavinia.Common.Controls.CustomControls.ContextMenu();
            this.cmRows = new Quavinia.Common.Controls.CustomControls.ContextMenu();
            this.cmST = new Quavinia.Common.Controls.CustomControls.ContextMenu();
            this.cmPI = new Quavinia.Common.Controls.CustomControls.ContextMenu();
            this.cmW = new Quavinia.Common.Controls.CustomControls.ContextMenu();
            this.cmH = new Quavinia.Common.Controls.CustomControls.ContextMenu();
            this.cmPresets = new Quavinia.Common.Controls.CustomControls.ContextMenu();
            ((System.ComponentModel.ISupportInitialize)(this.pnlMain)).BeginInit();
            this.pnlMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnPresets)).BeginInit();
            this.pnlH.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnHeight)).BeginInit();
            this.pnlW.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnWidth)).BeginInit();
            this.pnlST.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnST)).BeginInit();
            this.pnlPI.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnPI)).BeginInit();
            this.pnlRow.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnRow)).BeginInit();
            this.pnlCol.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnCol)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlMain.BackColor = System.Drawing.Color.Black;
            this.pnlMain.Controls.Add(this.btnPresets);
            this.pnlMain.Controls.Add(this.pnlH);
            this.pnlMain.Controls.Add(this.pnlW);
            this.pnlMain.Controls.Add(this.pnlST);
            this.pnlMain.Controls.Add(this.pnlPI);
            this.pnlMain.Controls.Add(this.pnlRow);
            this.pnlMain.Controls.Add(this.pnlCol);
            this.pnlMain.Location = new System.Drawing.Point(2, 2);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(612, 32);
            this.pnlMain.TabIndex = 0;
            this.pnlMain.Text = "panel1";
            // 
            // btnPresets
            // 
            this.btnPresets.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPresets.DisplayStyle = Telerik.WinControls.DisplayStyle.Image;
            this.btnPresets.Image = ((System.Drawing.Image)(resources.GetObject("btnPresets.Image")));
            this.btnPresets.IsImageButton = false;
            this.btnPresets.Location = new System.Drawing.Point(588, 6);
            this.btnPresets.Name = "btnPresets";
            this.btnPresets.Size = new System.Drawing.Size(21, 21);
            this.btnPresets.TabIndex = 43;
            this.btnPresets.Text = "v";
            this.btnPresets.ThemeName = "QuaviniaGraySmallTextButtonOnBlack";
            this.btnPresets.Click += new System.EventHandler(this.btnPresets_Click);
            // 
            // pnlH
            // 
            this.pnlH.Controls.Add(this.btnHeight);
            this.pnlH.Controls.Add(this.label6);
            this.pnlH.Location = new System.Drawing.Point(458, 1);
            this.pnlH.Name = "pnlH";
            this.pnlH.Size = new System.Drawing.Size(98, 26);
            this.pnlH.TabIndex = 42;
            // 
            // btnHeight
            // 
            this.btnHeight.DisplayStyle = Telerik.WinControls.DisplayStyle.Image;
            this.btnHeight.Image = ((System.Drawing.Image)(resources.GetObject("btnHeight.Image")));
            this.btnHeight.IsImageButton = false;
            this.btnHeight.Location = new System.Drawing.Point(23, 3);
            this.btnHeight.Name = "btnHeight";
            this.btnHeight.Size = new System.Drawing.Size(67, 21);
            this.btnHeight.TabIndex = 28;
            this.btnHeight.Text = "2mm";
            this.btnHeight.ThemeName = "QuaviniaGraySmallTextButtonOnBlack";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.ForeColor = System.Drawing.Color.Silver;
            this.label6.Location = new System.Drawing.Point(0, 6);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(20, 13);
            this.label6.TabIndex = 27;
            this.label6.Text = "H:";
            // 
            // pnlW
            // 
            this.pnlW.Controls.Add(this.btnWidth);
            this.pnlW.Controls.Add(this.label5);
            this.pnlW.Location = new System.Drawing.Point(354, 3);
            this.pnlW.Name = "pnlW";
            this.pnlW.Size = new System.Drawing.Size(98, 26);
            this.pnlW.TabIndex = 41;
            // 
            // btnWidth
            // 
            this.btnWidth.DisplayStyle = Telerik.WinControls.DisplayStyle.Image;
            this.btnWidth.Image = ((System.Drawing.Image)(resources.GetObject("btnWidth.Image")));
            this.btnWidth.IsImageButton = false;
            this.btnWidth.Location = new System.Drawing.Point(23, 3);
            this.btnWidth.Name = "btnWidth";
            this.btnWidth.Size = new System.Drawing.Size(67, 21);
            this.btnWidth.TabIndex = 28;
            this.btnWidth.Text = "2mm";
            this.btnWidth.ThemeName = "QuaviniaGraySmallTextButtonOnBlack";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.ForeColor = System.Drawing.Color.Silver;
            this.label5.Location = new System.Drawing.Point(0, 6);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(23, 13);
            this.label5.TabIndex = 27;
            this.label5.Text = "W:";
            // 
            // pnlST
            // 
            this.pnlST.Controls.Add(this.btnST);
            this.pnlST.Controls.Add(this.label3);
            this.pnlST.Location = new System.Drawing.Point(140, 3);
            this.pnlST.Name = "pnlST";
            this.pnlST.Size = new System.Drawing.Size(98, 26);
            this.pnlST.TabIndex = 39;
            // 
            // btnST
            // 
            this.btnST.DisplayStyle = Telerik.WinControls.DisplayStyle.Image;
            this.btnST.Image = ((System.Drawing.Image)(resources.GetObject("btnST.Image")));
            this.btnST.IsImageButton = false;
            this.btnST.Location = new System.Drawing.Point(26, 3);
            this.btnST.Name = "btnST";
            this.btnST.Size = new System.Drawing.Size(67, 21);
            this.btnST.TabIndex = 28;
            this.btnST.Text = "0.4mm";
            this.btnST.ThemeName = "QuaviniaGraySmallTextButtonOnBlack";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = System.Drawing.Color.Silver;
            this.label3.Location = new System.Drawing.Point(0, 6);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(27, 13);
            this.label3.TabIndex = 27;
            this.label3.Text = "ST:";
            // 
            // pnlPI
            // 
            this.pnlPI.Controls.Add(this.btnPI);
            this.pnlPI.Controls.Add(this.label4);
            this.pnlPI.Location = new System.Drawing.Point(242, 1);
            this.pnlPI.Name = "pnlPI";
            this.pnlPI.Size = new System.Drawing.Size(98, 26);
            this.pnlPI.TabIndex = 40;
            // 
            // btnPI
            // 
            this.btnPI.DisplayStyle = Telerik.WinControls.DisplayStyle.Image;
            this.btnPI.Image = ((System.Drawing.Image)(resources.GetObject("btnPI.Image")));
            this.btnPI.IsImageButton = false;
            this.btnPI.Location = new System.Drawing.Point(26, 3);
            this.btnPI.Name = "btnPI";
            this.btnPI.Size = new System.Drawing.Size(67, 21);
            this.btnPI.TabIndex = 28;
            this.btnPI.Text = "0.4mm";
            this.btnPI.ThemeName = "QuaviniaGraySmallTextButtonOnBlack";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.ForeColor = System.Drawing.Color.Silver;
            this.label4.Location = new System.Drawing.Point(0, 6);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(23, 13);
            this.label4.TabIndex = 27;
            this.label4.Text = "PI:";
            // 
            // pnlRow
            // 
            this.pnlRow.Controls.Add(this.btnRow);
            this.pnlRow.Controls.Add(this.label2);
            this.pnlRow.Location = new System.Drawing.Point(67, 3);
            this.pnlRow.Name = "pnlRow";
            this.pnlRow.Size = new System.Drawing.Size(64, 26);
            this.pnlRow.TabIndex = 38;
            // 
            // btnRow
            // 
            this.btnRow.DisplayStyle = Telerik.WinControls.DisplayStyle.Image;
            this.btnRow.Image = ((System.Drawing.Image)(resources.GetObject("btnRow.Image")));
            this.btnRow.IsImageButton = false;
            this.btnRow.Location = new System.Drawing.Point(39, 3);
            this.btnRow.Name = "btnRow";
            this.btnRow.Size = new System.Drawing.Size(20, 21);
            this.btnRow.TabIndex = 28;
            this.btnRow.Text = "5";
            this.btnRow.ThemeName = "QuaviniaGraySmallTextButtonOnBlack";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.Silver;
            this.label2.Location = new System.Drawing.Point(0, 6);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 13);
            this.label2.TabIndex = 27;
            this.label2.Text = "ROW:";
            // 
            // pnlCol
            // 
            this.pnlCol.Controls.Add(this.btnCol);
            this.pnlCol.Controls.Add(this.label1);
            this.pnlCol.Location = new System.Drawing.Point(3, 3);
            this.pnlCol.Name = "pnlCol";
            this.pnlCol.Size = new System.Drawing.Size(64, 26);
            this.pnlCol.TabIndex = 37;
            // 
            // btnCol
            // 
            this.btnCol.DisplayStyle = Telerik.WinControls.DisplayStyle.Image;
            this.btnCol.Image = ((System.Drawing.Image)(resources.GetObject("btnCol.Image")));
            this.btnCol.IsImageButton = false;
            this.btnCol.Location = new System.Drawing.Point(37, 3);
            this.btnCol.Name = "btnCol";
            this.btnCol.Size = new System.Drawing.Size(20, 21);
            this.btnCol.TabIndex = 28;
            this.btnCol.Text = "5";
            this.btnCol.ThemeName = "QuaviniaGraySmallTextButtonOnBlack";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.Silver;
            this.label1.Location = new System.Drawing.Point(0, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 27;
            this.label1.Text = "COL:";
            // 
            // CSEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Gray;
            this.Controls.Add(this.pnlMain);
            this.Name = "CSEdit";
            this.Size = new System.Drawing.Size(617, 37);
            ((System.ComponentModel.ISupportInitialize)(this.pnlMain)).EndInit();
            this.pnlMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.btnPresets)).EndInit();
            this.pnlH.ResumeLayout(false);
            this.pnlH.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnHeight)).EndInit();
            this.pnlW.ResumeLayout(false);
            this.pnlW.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnWidth)).EndInit();
            this.pnlST.ResumeLayout(false);
            this.pnlST.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnST)).EndInit();
            this.pnlPI.ResumeLayout(false);
            this.pnlPI.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnPI)).EndInit();
            this.pnlRow.ResumeLayout(false);
            this.pnlRow.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnRow)).EndInit();
            this.pnlCol.ResumeLayout(false);
            this.pnlCol.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnCol)).EndInit();
            this.ResumeLayout(false);
        }

        private Quavinia.Common.Controls.CustomControls.Panel pnlMain;
        private System.Windows.Forms.Panel pnlCol;
        private System.Windows.Forms.Label label1;
        private Quavinia.Common.Controls.CustomControls.Button btnCol;
        private System.Windows.Forms.Panel pnlH;
        private Quavinia.Common.Controls.CustomControls.Button btnHeight;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Panel pnlW;
        private Quavinia.Common.Controls.CustomControls.Button btnWidth;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Panel pnlPI;
        private Quavinia.Common.Controls.CustomControls.Button btnPI;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Panel pnlST;
        private Quavinia.Common.Controls.CustomControls.Button btnST;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel pnlRow;
        private Quavinia.Common.Controls.CustomControls.Button btnRow;
        private System.Windows.Forms.Label label2;
        private Quavinia.Common.Controls.CustomControls.ContextMenu cmColumns;
        private Quavinia.Common.Controls.CustomControls.ContextMenu cmRows;
        private Quavinia.Common.Controls.CustomControls.ContextMenu cmST;
        private Quavinia.Common.Controls.CustomControls.ContextMenu cmPI;
        private Quavinia.Common.Controls.CustomControls.ContextMenu cmW;
        private Quavinia.Common.Controls.CustomControls.ContextMenu cmH;
        private Quavinia.Common.Controls.CustomControls.Button btnPresets;
        private Quavinia.Common.Controls.CustomControls.ContextMenu cmPresets;
    }
}
