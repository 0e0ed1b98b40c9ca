namespace Quavinia._3DCT.Viewing.UI.Panels
{
    partial class StudyDetails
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
            this.dgrStudyDetails = new Quavinia.Common.Controls.CustomControls.GridViewExtender();
            ((System.ComponentModel.ISupportInitialize)(this.dgrStudyDetails)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgrStudyDetails.MasterGridViewTemplate)).BeginInit();
            this.SuspendLayout();
            // 
            // dgrStudyDetails
            // 
            this.dgrStudyDetails.BackColor = System.Drawing.SystemColors.Control;
            this.dgrStudyDetails.Cursor = System.Windows.Forms.Cursors.Default;
            this.dgrStudyDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgrStudyDetails.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.dgrStudyDetails.ForeColor = System.Drawing.SystemColors.ControlText;
            this.dgrStudyDetails.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.dgrStudyDetails.Location = new System.Drawing.Point(0, 0);
            // 
            // dgrStudyDetails
            // 
            this.dgrStudyDetails.MasterGridViewTemplate.AllowAddNewRow = false;
            this.dgrStudyDetails.MasterGridViewTemplate.AllowDeleteRow = false;
            this.dgrStudyDetails.MasterGridViewTemplate.AllowEditRow = false;
            this.dgrStudyDetails.Name = "dgrStudyDetails";
            this.dgrStudyDetails.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.dgrStudyDetails.Size = new System.Drawing.Size(195, 195);
            this.dgrStudyDetails.TabIndex = 0;
            // 
            // StudyDetails
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dgrStudyDetails);
            this.Name = "StudyDetails";
            this.Size = new System.Drawing.Size(195, 195);
            ((System.ComponentModel.ISupportInitialize)(this.dgrStudyDetails.MasterGridViewTemplate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgrStudyDetails)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion


        private Quavinia.Common.Controls.CustomControls.GridViewExtender dgrStudyDetails;

    }
}
