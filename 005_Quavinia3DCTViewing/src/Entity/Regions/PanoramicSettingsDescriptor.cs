/*
 * Holds the settings of a panoramic view: an oblique thickness capped at 1000, a de-duplicated
 * list of selected cross-section numbers, and a ViewState for the view. Copy takes all three from
 * another descriptor and creates the ViewState on first use.
 */
using System;
using System.Drawing.Drawing2D;

namespace Quavinia._3DCT.Viewing.Entity.Regions
{
    #region Public Class : PanoramicSettingsDescriptor

    public class PanoramicSettingsDescriptor
    {
        #region Private Members

        private float _obliqueThickness;

        private Quavinia.Common.Logic.Entity.Viewing.ViewState _viewStateDescriptor;

        private System.Collections.Generic.List<int> _crossSectionSelection = null;
        #endregion

        #region Public properties

        public float ObliqueThickness
        {
            get { return _obliqueThickness; }
            // Only an upper cap applies, so 1500 is stored as 1000, while 250 or a negative value
            // is stored as is.
            set { _obliqueThickness = Convert.ToSingle(Math.Min(1000, value)); }
        }

        public System.Collections.Generic.List<int> CrossSectionSelection
        {
            get 
            {
                return _crossSectionSelection; 
            }
            set 
            {
                if (value != null)
                {
                    // A new list is built, so the caller's list is not kept. Duplicates are
                    // dropped in first-seen order, so [3, 1, 3, 2] becomes [3, 1, 2].
                    _crossSectionSelection = new System.Collections.Generic.List<int>();
                    foreach (int item in value)
                    {
                        if(_crossSectionSelection.IndexOf(item)==-1)
                            _crossSectionSelection.Add(item);
                    }
                }
                else
                    _crossSectionSelection = value; 
            }
        }

        /// <summary>
        /// State of the current Panoramic view
        /// </summary>
        public Quavinia.Common.Logic.Entity.Viewing.ViewState PanoramicStateDescriptor
        {
            get { return _viewStateDescriptor; }
            set { _viewStateDescriptor = value; }
        }
        #endregion
        #region Public functions

        public void Copy(PanoramicSettingsDescriptor src)
        {
            // A null source leaves every field unchanged.
            if (src == null)
                return;

            _obliqueThickness = src.ObliqueThickness;
            // The source's list reference is taken directly, so both descriptors share one list
            // afterwards.
            _crossSectionSelection = src.CrossSectionSelection;

            // The ViewState is created first so that the Copy call below has a target when this
            // descriptor had none yet.
            if (_viewStateDescriptor == null)
                _viewStateDescriptor = new Common.Logic.Entity.Viewing.ViewState();
            _viewStateDescriptor.Copy(src.PanoramicStateDescriptor);
        }
        #endregion
    }

    #endregion

}
