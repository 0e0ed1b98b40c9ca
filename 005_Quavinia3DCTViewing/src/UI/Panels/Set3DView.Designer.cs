namespace Quavinia._3DCT.Viewing.UI.Panels
{
    partial class Set3DView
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

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.btnI = new Quavinia.Common.Controls.CustomControls.Button();
            this.btnR = new Quavinia.Common.Controls.CustomControls.Button();
            this.btnL = new Quavinia.Common.Controls.CustomControls.Button();
            this.btnA = new Quavinia.Common.Controls.CustomControls.Button();
            this.btnP = new Quavinia.Common.Controls.CustomControls.Button();
            this.btnS = new Quavinia.Common.Controls.CustomControls.Button();
            this.pnlTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnI)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnR)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnL)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnA)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnP)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnS)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlBottom
            // 
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlBottom.Location = new System.Drawing.Point(0, 0);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(180, 149);
            this.pnlBottom.TabIndex = 4;
            // 
            // pnlTop
            // 
            this.pnlTop.BackColor = System.Drawing.Color.Black;
            this.pnlTop.Controls.Add(this.btnI);
            this.pnlTop.Controls.Add(this.btnR);
            this.pnlTop.Controls.Add(this.btnL);
            this.pnlTop.Controls.Add(this.btnA);
            this.pnlTop.Controls.Add(this.btnP);
            this.pnlTop.Controls.Add(this.btnS);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlTop.Location = new System.Drawing.Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(180, 149);
            this.pnlTop.TabIndex = 5;
            // 
            // btnI
            // 
            this.btnI.DisplayStyle = Telerik.WinControls.DisplayStyle.Text;
            this.btnI.IsImageButton = false;
            this.btnI.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnI.Location = new System.Drawing.Point(77, 118);
            this.btnI.Name = "btnI";
            this.btnI.Size = new System.Drawing.Size(41, 29);
            this.btnI.TabIndex = 8;
            this.btnI.Tag = "I";
            this.btnI.ThemeName = "QuaviniaImageButton";
            // 
            // btnR
            // 
            this.btnR.DisplayStyle = Telerik.WinControls.DisplayStyle.Text;
            this.btnR.IsImageButton = false;
            this.btnR.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnR.Location = new System.Drawing.Point(128, 61);
            this.btnR.Name = "btnR";
            this.btnR.Size = new System.Drawing.Size(41, 29);
            this.btnR.TabIndex = 7;
            this.btnR.Tag = "R";
            this.btnR.ThemeName = "QuaviniaImageButton";
            // 
            // btnL
            // 
            this.btnL.DisplayStyle = Telerik.WinControls.DisplayStyle.Text;
            this.btnL.IsImageButton = false;
            this.btnL.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnL.Location = new System.Drawing.Point(25, 61);
            this.btnL.Name = "btnL";
            this.btnL.Size = new System.Drawing.Size(41, 29);
            this.btnL.TabIndex = 9;
            this.btnL.Tag = "L";
            this.btnL.ThemeName = "QuaviniaImageButton";
            // 
            // btnA
            // 
            this.btnA.DisplayStyle = Telerik.WinControls.DisplayStyle.Text;
            this.btnA.IsImageButton = false;
            this.btnA.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnA.Location = new System.Drawing.Point(77, 82);
            this.btnA.Name = "btnA";
            this.btnA.Size = new System.Drawing.Size(41, 29);
            this.btnA.TabIndex = 6;
            this.btnA.Tag = "A";
            this.btnA.ThemeName = "QuaviniaImageButton";
            // 
            // btnP
            // 
            this.btnP.DisplayStyle = Telerik.WinControls.DisplayStyle.Text;
            this.btnP.IsImageButton = false;
            this.btnP.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnP.Location = new System.Drawing.Point(77, 47);
            this.btnP.Name = "btnP";
            this.btnP.Size = new System.Drawing.Size(41, 29);
            this.btnP.TabIndex = 5;
            this.btnP.Tag = "P";
            this.btnP.ThemeName = "QuaviniaImageButton";
            // 
            // btnS
            // 
            this.btnS.DisplayStyle = Telerik.WinControls.DisplayStyle.Text;
            this.btnS.IsImageButton = false;
            this.btnS.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnS.Location = new System.Drawing.Point(77, 3);
            this.btnS.Name = "btnS";
            this.btnS.Size = new System.Drawing.Size(41, 29);
            this.btnS.TabIndex = 4;
            this.btnS.Tag = "S";
            this.btnS.ThemeName = "QuaviniaImageButton";
            // 
            // Set3DView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlTop);
            this.Controls.Add(this.pnlBottom);
            this.Name = "Set3DView";
            this.Size = new System.Drawing.Size(180, 149);
            this.pnlTop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.btnI)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnR)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnL)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnA)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnP)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnS)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnlBottom;
        private System.Windows.Forms.Panel pnlTop;
        private Quavinia.Common.Controls.CustomControls.Button btnI;
        private Quavinia.Common.Controls.CustomControls.Button btnR;
        private Quavinia.Common.Controls.CustomControls.Button btnL;
        private Quavinia.Common.Controls.CustomControls.Button btnA;
        private Quavinia.Common.Controls.CustomControls.Button btnP;
        private Quavinia.Common.Controls.CustomControls.Button btnS;
    }
}
