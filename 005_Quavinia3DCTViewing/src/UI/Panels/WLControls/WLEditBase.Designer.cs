namespace Quavinia._3DCT.Viewing.UI.Panels.WLControls
{
    partial class WLEditBase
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WLEditBase));
            this.lblWindow = new System.Windows.Forms.Label();
            this.lblLevel = new System.Windows.Forms.Label();
            this.pnlBack = new System.Windows.Forms.Panel();
            this.btnDefault = new Quavinia.Common.Controls.CustomControls.Button();
            this.txtLevel = new Quavinia.Common.Controls.CustomControls.TextBox();
            this.txtWindow = new Quavinia.Common.Controls.CustomControls.TextBox();
            this.ctlEditPal = new Quavinia._3DCT.Viewing.UI.Panels.WLControls.WLPaletteEdit();
            this.pnlBack.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnDefault)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLevel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtWindow)).BeginInit();
            this.SuspendLayout();
            // 
            // lblWindow
            // 
            this.lblWindow.AutoSize = true;
            this.lblWindow.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWindow.ForeColor = System.Drawing.Color.White;
            this.lblWindow.Location = new System.Drawing.Point(1, 1);
            this.lblWindow.Name = "lblWindow";
            this.lblWindow.Size = new System.Drawing.Size(46, 13);
            this.lblWindow.TabIndex = 2;
            this.lblWindow.Text = "Window";
            // 
            // lblLevel
            // 
            this.lblLevel.AutoSize = true;
            this.lblLevel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLevel.ForeColor = System.Drawing.Color.White;
            this.lblLevel.Location = new System.Drawing.Point(59, 1);
            this.lblLevel.Name = "lblLevel";
            this.lblLevel.Size = new System.Drawing.Size(33, 13);
            this.lblLevel.TabIndex = 4;
            this.lblLevel.Text = "Level";
            // 
            // pnlBack
            // 
            this.pnlBack.BackColor = System.Drawing.Color.Silver;
            this.pnlBack.Controls.Add(this.ctlEditPal);
            this.pnlBack.Location = new System.Drawing.Point(3, 43);
            this.pnlBack.Name = "pnlBack";
            this.pnlBack.Size = new System.Drawing.Size(201, 22);
            this.pnlBack.TabIndex = 5;
            // 
            // btnDefault
            // 
            this.btnDefault.DisplayStyle = Telerik.WinControls.DisplayStyle.ImageAndText;
            this.btnDefault.Image = ((System.Drawing.Image)(resources.GetObject("btnDefault.Image")));
            this.btnDefault.IsImageButton = false;
            this.btnDefault.Location = new System.Drawing.Point(114, 16);
            this.btnDefault.Name = "btnDefault";
            this.btnDefault.Size = new System.Drawing.Size(61, 23);
            this.btnDefault.TabIndex = 2;
            this.btnDefault.Text = "Default";
            this.btnDefault.ThemeName = "QuaviniaGraySmallTextButtonOnBlack";
            // 
            // txtLevel
            // 
            this.txtLevel.BackColor = System.Drawing.Color.White;
            this.txtLevel.ForeColor = System.Drawing.Color.Black;
            this.txtLevel.Location = new System.Drawing.Point(62, 17);
            this.txtLevel.Name = "txtLevel";
            this.txtLevel.RootElement.ForeColor = System.Drawing.Color.Black;
            this.txtLevel.Size = new System.Drawing.Size(46, 20);
            this.txtLevel.TabIndex = 1;
            this.txtLevel.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtLevel.ThemeName = "QuaviniaTextBox";
            // 
            // txtWindow
            // 
            this.txtWindow.BackColor = System.Drawing.Color.White;
            this.txtWindow.ForeColor = System.Drawing.Color.Black;
            this.txtWindow.Location = new System.Drawing.Point(4, 17);
            this.txtWindow.Name = "txtWindow";
            this.txtWindow.RootElement.ForeColor = System.Drawing.Color.Black;
            this.txtWindow.Size = new System.Drawing.Size(49, 20);
            this.txtWindow.TabIndex = 0;
            this.txtWindow.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtWindow.ThemeName = "QuaviniaTextBox";
            // 
            // ctlEditPal
            // 
            this.ctlEditPal.BackColor = System.Drawing.Color.Gray;
            this.ctlEditPal.Cursor = System.Windows.Forms.Cursors.Default;
            this.ctlEditPal.Level = 30;
            this.ctlEditPal.Location = new System.Drawing.Point(2, 2);
            this.ctlEditPal.MaxValue = 100;
            this.ctlEditPal.MinValue = 0;
            this.ctlEditPal.Name = "ctlEditPal";
            this.ctlEditPal.Size = new System.Drawing.Size(195, 18);
            this.ctlEditPal.TabIndex = 4;
            this.ctlEditPal.Window = 40;
            // 
            // WLEditBase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.pnlBack);
            this.Controls.Add(this.btnDefault);
            this.Controls.Add(this.txtLevel);
            this.Controls.Add(this.lblLevel);
            this.Controls.Add(this.lblWindow);
            this.Controls.Add(this.txtWindow);
            this.Name = "WLEditBase";
            this.Size = new System.Drawing.Size(242, 72);
            this.pnlBack.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.btnDefault)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLevel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtWindow)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Quavinia.Common.Controls.CustomControls.TextBox txtWindow;
        private System.Windows.Forms.Label lblWindow;
        private System.Windows.Forms.Label lblLevel;
        private Quavinia.Common.Controls.CustomControls.TextBox txtLevel;
        private Quavinia.Common.Controls.CustomControls.Button btnDefault;
        private System.Windows.Forms.Panel pnlBack;
        private WLPaletteEdit ctlEditPal;
    }
}
