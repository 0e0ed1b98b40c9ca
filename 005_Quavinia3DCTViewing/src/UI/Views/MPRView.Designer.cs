#pragma warning disable 1591

namespace Quavinia._3DCT.Viewing.UI.Views
{
    partial class MPRView
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MPRView));
            this.horSplit2 = new Quavinia.Common.Controls.CustomControls.HorizontalSplitter();
            this.vertSplit2 = new Quavinia.Common.Controls.CustomControls.VerticalSplitter();
            this.horSplit = new Quavinia.Common.Controls.CustomControls.HorizontalSplitter();
            this.vertSplit = new Quavinia.Common.Controls.CustomControls.VerticalSplitter();
            this.axialView = new Quavinia._3DCT.Viewing.UI.Views.PictureView();
            this.sagittalView = new Quavinia._3DCT.Viewing.UI.Views.PictureView();
            this.coronalView = new Quavinia._3DCT.Viewing.UI.Views.PictureView();
            this.pnl3D = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // horSplit2
            // 
            this.horSplit2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.horSplit2.Cursor = System.Windows.Forms.Cursors.SizeNS;
            this.horSplit2.Location = new System.Drawing.Point(24, 341);
            this.horSplit2.Name = "horSplit2";
            this.horSplit2.Size = new System.Drawing.Size(150, 5);
            this.horSplit2.TabIndex = 4;
            // 
            // vertSplit2
            // 
            this.vertSplit2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.vertSplit2.Cursor = System.Windows.Forms.Cursors.SizeWE;
            this.vertSplit2.Location = new System.Drawing.Point(260, 228);
            this.vertSplit2.Name = "vertSplit2";
            this.vertSplit2.Size = new System.Drawing.Size(5, 150);
            this.vertSplit2.TabIndex = 3;
            // 
            // horSplit
            // 
            this.horSplit.BackColor = System.Drawing.Color.Gray;
            this.horSplit.Cursor = System.Windows.Forms.Cursors.SizeNS;
            this.horSplit.Location = new System.Drawing.Point(40, 276);
            this.horSplit.Name = "horSplit";
            this.horSplit.Size = new System.Drawing.Size(150, 5);
            this.horSplit.TabIndex = 2;
            // 
            // vertSplit
            // 
            this.vertSplit.BackColor = System.Drawing.Color.Gray;
            this.vertSplit.Cursor = System.Windows.Forms.Cursors.SizeWE;
            this.vertSplit.Location = new System.Drawing.Point(317, 308);
            this.vertSplit.Name = "vertSplit";
            this.vertSplit.Size = new System.Drawing.Size(5, 50);
            this.vertSplit.TabIndex = 1;
            // 
            // axialView
            // 
            this.axialView.CurrentTool = Quavinia.Common.Logic.Entity.Viewing.Tool.Pan;
            this.axialView.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.axialView.ForeColor = System.Drawing.Color.Green;
            this.axialView.FrameNumber = 1;
            this.axialView.HorizontalHairlinePosition = 0;
            this.axialView.Location = new System.Drawing.Point(164, 103);
            this.axialView.Name = "axialView";
            this.axialView.NumFrames = 1;
            this.axialView.Pan = ((System.Drawing.PointF)(resources.GetObject("axialView.Pan")));
            this.axialView.Picture = null;
            this.axialView.PixelSize = new System.Drawing.SizeF(0.4f, 0.4f);
            this.axialView.Regions = null;
            this.axialView.ShowHairlines = true;
            this.axialView.ShowSliceThickness = true;
            this.axialView.Size = new System.Drawing.Size(243, 199);
            this.axialView.SliceThickness = 0.4F;
            this.axialView.TabIndex = 0;
            this.axialView.VerticalHairlinePosition = 0;
            this.axialView.View = DICOMLib.SliceType.Axial;
            this.axialView.Zoom = 1;
            // 
            // sagittalView
            // 
            this.sagittalView.CurrentTool = Quavinia.Common.Logic.Entity.Viewing.Tool.Pan;
            this.sagittalView.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.sagittalView.ForeColor = System.Drawing.Color.Green;
            this.sagittalView.FrameNumber = 1;
            this.sagittalView.HorizontalHairlinePosition = 0;
            this.sagittalView.Location = new System.Drawing.Point(142, -10);
            this.sagittalView.Name = "sagittalView";
            this.sagittalView.NumFrames = 1;
            this.sagittalView.Pan = ((System.Drawing.PointF)(resources.GetObject("sagittalView.Pan")));
            this.sagittalView.Picture = null;
            this.sagittalView.PixelSize = new System.Drawing.SizeF(0.4f, 0.4f);
            this.sagittalView.Regions = null;
            this.sagittalView.ShowHairlines = true;
            this.sagittalView.ShowSliceThickness = true;
            this.sagittalView.Size = new System.Drawing.Size(246, 198);
            this.sagittalView.SliceThickness = 0.4F;
            this.sagittalView.TabIndex = 0;
            this.sagittalView.VerticalHairlinePosition = 0;
            this.sagittalView.View = DICOMLib.SliceType.Axial;
            this.sagittalView.Zoom = 1;
            // 
            // coronalView
            // 
            this.coronalView.CurrentTool = Quavinia.Common.Logic.Entity.Viewing.Tool.Pan;
            this.coronalView.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.coronalView.ForeColor = System.Drawing.Color.Green;
            this.coronalView.FrameNumber = 1;
            this.coronalView.HorizontalHairlinePosition = 0;
            this.coronalView.Location = new System.Drawing.Point(0, 0);
            this.coronalView.Name = "coronalView";
            this.coronalView.NumFrames = 1;
            this.coronalView.Pan = ((System.Drawing.PointF)(resources.GetObject("coronalView.Pan")));
            this.coronalView.Picture = null;
            this.coronalView.PixelSize = new System.Drawing.SizeF(0.4f, 0.4f);
            this.coronalView.Regions = null;
            this.coronalView.ShowHairlines = true;
            this.coronalView.ShowSliceThickness = true;
            this.coronalView.Size = new System.Drawing.Size(243, 205);
            this.coronalView.SliceThickness = 0.4F;
            this.coronalView.TabIndex = 0;
            this.coronalView.VerticalHairlinePosition = 0;
            this.coronalView.View = DICOMLib.SliceType.Axial;
            this.coronalView.Zoom = 1;
            // 
            // pnl3D
            // 
            this.pnl3D.Location = new System.Drawing.Point(196, 245);
            this.pnl3D.Name = "pnl3D";
            this.pnl3D.Size = new System.Drawing.Size(200, 100);
            this.pnl3D.TabIndex = 5;
            // 
            // MPRView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.pnl3D);
            this.Controls.Add(this.horSplit2);
            this.Controls.Add(this.vertSplit2);
            this.Controls.Add(this.horSplit);
            this.Controls.Add(this.vertSplit);
            this.Controls.Add(this.axialView);
            this.Controls.Add(this.sagittalView);
            this.Controls.Add(this.coronalView);
            this.Name = "MPRView";
            this.Size = new System.Drawing.Size(493, 408);
            this.ResumeLayout(false);

        }

        #endregion

        private PictureView coronalView;
        private PictureView axialView;
        private PictureView sagittalView;
        private Quavinia.Common.Controls.CustomControls.VerticalSplitter vertSplit;
        private Quavinia.Common.Controls.CustomControls.HorizontalSplitter horSplit;

        private Quavinia.Common.Controls.CustomControls.VerticalSplitter vertSplit2;
        private Quavinia.Common.Controls.CustomControls.HorizontalSplitter horSplit2;
        private System.Windows.Forms.Panel pnl3D;
    }
}
#pragma warning restore 1591
