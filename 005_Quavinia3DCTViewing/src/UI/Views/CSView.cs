/*
 * Provides an empty view derived from ORView. Its constructor only creates a component container,
 * and Dispose releases that container when disposing is true before passing disposal on to the
 * base class.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Quavinia._3DCT.Viewing.UI.Views
{
    public class CSView : ORView
    {
        #region Private Members
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public CSView() : base()
        {
            InitializeComponent();
        }
        #endregion

        #region Protected Functions
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed
        ///  otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Sets font-based autoscaling and creates the container that Dispose later releases.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion
    }
}
