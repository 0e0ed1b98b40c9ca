using System.Collections.Generic;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using Quavinia._3DCT.Viewing.Entity;

namespace Quavinia._3DCT.Viewing.UI.Panels
{
    /// <summary>
    /// Class holding all the Study Details such as File Name, Pixel Spacing, Patient Name etc.
    /// </summary>
    public partial class StudyDetails : UserControl
    {
        #region Public Members

        /// <summary>
        /// List of all the Study Details
        /// </summary>
        public List<StudyDetail> StudyDetailsList
        {
            get { return _studyDetailsList; }
            set 
            { 
                _studyDetailsList = value;
                // Each assignment rebinds the grid, so replacing the list is the way to refresh
                // the display.
                InitializeDataGrid();
            }
        }

        #region Private Members

        /// <summary>
        /// List which holds all the Study Detail
        /// </summary>
        List<StudyDetail> _studyDetailsList = new List<StudyDetail>();

        #endregion
        #endregion

        #region Constructors

        public StudyDetails()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        private void InitializeDataGrid()
        {
            // A null list leaves the grid bound to its previous source and skips the layout
            // settings.
            if(_studyDetailsList!=null)
                this.dgrStudyDetails.DataSource = _studyDetailsList;
            else
                return;

            this.dgrStudyDetails.MasterGridViewTemplate.AutoSizeColumnsMode = GridViewAutoSizeColumnsMode.DisplayedCells;
            this.dgrStudyDetails.ShowGroupPanel = false;
            // Hides whichever column is last after binding, so its position depends on the column
            // order the grid builds from StudyDetail.
            this.dgrStudyDetails.Columns[this.dgrStudyDetails.Columns.Count - 1].IsVisible = false;
        }

        #endregion
    }
}
