/*
 * Checks how PatientSelection turns whatever is selected, a patient, a visit, a study or a list of
 * studies, into the current patient, the selected real studies and the flags that enable actions.
 * Studies marked IsFake still count toward the patient and toward IsPatientOrFakeStudySelected,
 * but they are left out of the selected studies.
 */
using System.Collections.Generic;
using Quavinia.Common.Logic.Entity;
using Quavinia.Common.Logic.Model.Grid;
using Xunit;

namespace Tests.Data
{
    public class PatientSelectionTests
    {
        private static readonly Patient Ann = new Patient { LastName = "Lee" };
        private static readonly Study Real = new Study { StudyID = 1, Patient = Ann };
        /// <summary>
        /// Fake has no StudyID and shares its patient with Real.
        /// </summary>
        private static readonly Study Fake = new Study { IsFake = true, Patient = Ann };

        [Fact]
        public void SelectionGivesTheCurrentPatientAndTheRealSelectedStudies()
        {
            var selection = new PatientSelection();
            int changes = 0;
            selection.SelectionChanged += (s, e) => changes++;

            selection.SelectedObject = Ann;
            Assert.Same(Ann, selection.GetCurrentPatient());
            Assert.Empty(selection.GetSelectedStudies());
            Assert.True(selection.IsPatientSelected);

            // A visit still gives its patient, but IsPatientSelected turns false.
            selection.SelectedObject = new Visit { Patient = Ann };
            Assert.Same(Ann, selection.GetCurrentPatient());
            Assert.False(selection.IsPatientSelected);

            selection.SelectedObject = Real;
            Assert.Same(Ann, selection.GetCurrentPatient());
            Assert.Equal(new[] { Real }, selection.GetSelectedStudies());
            Assert.True(selection.IsStudySelected);

            // In a mixed list the fake study is dropped, which leaves Real as the one selected
            // study and enables export.
            selection.SelectedObject = new List<Study> { Fake, Real };
            Assert.Same(Ann, selection.GetCurrentPatient());
            Assert.Equal(new[] { Real }, selection.GetSelectedStudies());
            Assert.Same(Real, selection.GetSelectedStudy());
            Assert.True(selection.IsExportEnabled);
            // Four assignments to SelectedObject raise four SelectionChanged events, one each.
            Assert.Equal(4, changes);
        }

        [Fact]
        public void FakeStudiesAloneEnableNothing()
        {
            // A fake study on its own selects no study and disables export, yet still sets
            // IsPatientOrFakeStudySelected.
            var selection = new PatientSelection { SelectedObject = Fake };
            Assert.False(selection.IsStudySelected);
            Assert.True(selection.IsPatientOrFakeStudySelected);
            Assert.False(selection.IsExportEnabled);
            Assert.Null(selection.GetSelectedStudy());

            // An empty list gives no patient and disables delete.
            selection.SelectedObject = new List<Study>();
            Assert.Null(selection.GetCurrentPatient());
            Assert.False(selection.IsDeleteEnabled);

            selection.SelectedObject = null;
            Assert.False(selection.IsAnythingSelected);
        }
    }
}
