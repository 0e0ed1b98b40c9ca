namespace Quavinia._3DCT.Viewing.UI.Panels
{
    partial class WLEdit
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.pnl2D = new Quavinia.Common.Controls.CustomControls.Panel();
            this.pnl3D = new Quavinia.Common.Controls.CustomControls.Panel();
            this.ctlEditWL3D = new Quavinia._3DCT.Viewing.UI.Panels.WLControls.WLEditBase();
            this.ctlEditWL2D = new Quavinia._3DCT.Viewing.UI.Panels.WLControls.WLEditBase();
            ((System.ComponentModel.ISupportInitialize)(this.pnl2D)).BeginInit();
            this.pnl2D.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnl3D)).BeginInit();
            this.pnl3D.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnl2D
            // 
            this.pnl2D.Controls.Add(this.ctlEditWL2D);
            this.pnl2D.Font = new System.Drawing.Font("Arial", 15F, System.Drawing.FontStyle.Bold);
            this.pnl2D.Location = new System.Drawing.Point(3, 3);
            this.pnl2D.Name = "pnl2D";
            this.pnl2D.Size = new System.Drawing.Size(276, 120);
            this.pnl2D.TabIndex = 2;
            this.pnl2D.Text = "2D";
            this.pnl2D.ThemeName = "QuaviniaPanelBlack";
            // 
            // pnl3D
            // 
            this.pnl3D.Controls.Add(this.ctlEditWL3D);
            this.pnl3D.Font = new System.Drawing.Font("Arial", 15F, System.Drawing.FontStyle.Bold);
            this.pnl3D.Location = new System.Drawing.Point(3, 130);
            this.pnl3D.Name = "pnl3D";
            this.pnl3D.Size = new System.Drawing.Size(276, 120);
            this.pnl3D.TabIndex = 3;
            this.pnl3D.Text = "3D";
            this.pnl3D.ThemeName = "QuaviniaPanelBlack";
            // 
            // ctlEditWL3D
            // 
            this.ctlEditWL3D.BackColor = System.Drawing.Color.Transparent;
            this.ctlEditWL3D.Font = new System.Drawing.Font("Arial", 8.25F);
            this.ctlEditWL3D.Level = 0;
            this.ctlEditWL3D.Location = new System.Drawing.Point(11, 37);
            this.ctlEditWL3D.Name = "ctlEditWL3D";
            this.ctlEditWL3D.Size = new System.Drawing.Size(245, 75);
            this.ctlEditWL3D.TabIndex = 2;
            this.ctlEditWL3D.Window = 0;
            // 
            // ctlEditWL2D
            // 
            this.ctlEditWL2D.BackColor = System.Drawing.Color.Transparent;
            this.ctlEditWL2D.Font = new System.Drawing.Font("Arial", 8.25F);
            this.ctlEditWL2D.Level = 0;
            this.ctlEditWL2D.Location = new System.Drawing.Point(11, 37);
            this.ctlEditWL2D.Name = "ctlEditWL2D";
            this.ctlEditWL2D.Size = new System.Drawing.Size(245, 75);
            this.ctlEditWL2D.TabIndex = 1;
            this.ctlEditWL2D.Window = 0;
            // 
            // WLEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.pnl3D);
            this.Controls.Add(this.pnl2D);
            this.Name = "WLEdit";
            this.Size = new System.Drawing.Size(304, 263);
            ((System.ComponentModel.ISupportInitialize)(this.pnl2D)).EndInit();
            this.pnl2D.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pnl3D)).EndInit();
            this.pnl3D.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private Quavinia.Common.Controls.CustomControls.Panel pnl2D;
        private Quavinia._3DCT.Viewing.UI.Panels.WLControls.WLEditBase ctlEditWL2D;
        private Quavinia.Common.Controls.CustomControls.Panel pnl3D;
        private Quavinia._3DCT.Viewing.UI.Panels.WLControls.WLEditBase ctlEditWL3D;
    }
}
