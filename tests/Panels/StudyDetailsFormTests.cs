/*
 * Opens the study details form on a temporary study file and checks both what its grid shows and
 * that an edit reaches the file. Each test writes a small volume with a few study parameters
 * through TestStudy.WriteVolume and points the form at it through Study, Patient, Manager and
 * XmlDefinition. It then shows the form and edits a cell by invoking the grid's protected
 * double-click handler. Closing the form brings up a save question, which
 * PanelHost.AnswerNextDialog answers with Yes. The saved value is read back through
 * GetStudyManager, and the file is deleted in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DICOMLib;
using Quavinia.Common.Controls.CustomControls;
using Quavinia.Common.Logic.Entity;
using Quavinia._3DCT.Viewing.UI.Forms;
using Xunit;

namespace Tests.Panels
{
    public class StudyDetailsFormTests
    {
        private static string MakeStudyFile()
        {
            // A fresh GUID in the name keeps repeated or parallel runs from sharing a file.
            string path = Path.Combine(Path.GetTempPath(), "details-" + Guid.NewGuid().ToString("N") + ".qvs");
            // The parameters after the voxel function come in name and value pairs; WriteVolume's
            // result is returned as the path.
            return TestStudy.WriteVolume(path, 4, 3, 2, 0f, 0f, 0f, (x, y, z) => 0,
                StudyParameter.StudyTitle, "Upper jaw", StudyParameter.ReferringPhysiciansLastName, "Moreau",
                StudyParameter.ReferringPhysiciansMiddleName, "J.", StudyParameter.ReferringPhysiciansFirstName, "Anne");
        }

        /// <summary>
        /// Joins a row's cell values with a bar, so a row with an empty value cell, such as a group
        /// heading, reads like "Patient|".
        /// </summary>
        private static string Text(DataGridViewRow row) { return string.Join("|", row.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value))); }

        [Fact]
        public void DetailsAreShownGroupedAndAnEditIsWrittenToTheStudyFile()
        {
            string path = MakeStudyFile();
            try
            {
                var form = new StudyDetailsForm();
                form.Study = new Study { StudyFolder = Path.GetDirectoryName(path), FileName = Path.GetFileName(path) };
                form.Patient = new Patient { PatientID = 7, FirstName = "Ada", LastName = "Byron" };
                form.Manager = StudyManager.GetStudyManager(path);
                // The grid's groups and rows come from StudyDetails.xml in the test assembly's
                // folder.
                form.XmlDefinition = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StudyDetails.xml"));
                form.Show();
                Application.DoEvents();

                DataGridView view = PanelHost.Field<GridViewExtender>(form, "grdData").View;
                var rows = view.Rows.Cast<DataGridViewRow>().Select(Text).ToList();
                // The patient group comes first, with the name shown last name first and separated
                // by a comma.
                Assert.Equal(new[] { "Patient|", "Name|Byron, Ada", "Patient ID|7" }, rows.Take(3));
                Assert.Contains("Study file|", rows);
                Assert.Contains("File name|" + Path.GetFileName(path), rows);
                int study = rows.IndexOf("Study|");
                // The Study group follows the Study file group, and its first row is the title.
                Assert.True(study > rows.IndexOf("Study file|"));
                Assert.Equal("Title|Upper jaw", rows[study + 1]);
                Assert.Contains("Referring physician|Moreau, J. Anne", rows);

                // the user double-clicks the title's value, types and leaves the cell
                int title = study + 1;
                // OnCellDoubleClick is protected, so it is invoked by reflection to start editing
                // as a double-click would; column 1 is the value column.
                MethodInfo doubleClick = typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic);
                doubleClick.Invoke(view, new object[] { new DataGridViewCellEventArgs(1, title) });
                Assert.True(view.IsCurrentCellInEditMode);
                // The typed text goes into the editing control; EndEdit commits it to the cell and
                // returns true when it is accepted.
                view.EditingControl.Text = "Lower jaw";
                Assert.True(view.EndEdit());
                Assert.Equal("Title|Lower jaw", Text(view.Rows[title]));

                // The dialog watcher must be started before Close, because the modal save question
                // would otherwise block the test; question() gives the dialog's text, or null if
                // none came.
                var question = PanelHost.AnswerNextDialog("btnYes");
                form.Close();
                Assert.NotNull(question());

                // The title is read back through a new GetStudyManager call on the same path after
                // the form has saved.
                Assert.Equal("Lower jaw", StudyManager.GetStudyManager(path).GetParameter(StudyParameter.StudyTitle));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SavingKeepsTheStoredSliceThickness()
        {
            string path = Path.Combine(Path.GetTempPath(), "details-" + Guid.NewGuid().ToString("N") + ".qvs");
            // Voxel size 0.3 on each axis gives the stored VoxelSizeZ that must come through the
            // save unchanged.
            TestStudy.WriteVolume(path, 4, 3, 2, 0.3f, 0.3f, 0.3f, (x, y, z) => 0, StudyParameter.StudyTitle, "Upper jaw");
            try
            {
                var form = new StudyDetailsForm();
                form.Study = new Study { StudyFolder = Path.GetDirectoryName(path), FileName = Path.GetFileName(path) };
                form.Patient = new Patient { PatientID = 7, FirstName = "Ada", LastName = "Byron" };
                form.Manager = StudyManager.GetStudyManager(path);
                // The definition lists slice thickness as an editable VoxelSizeZ row, but only the
                // title is edited, so saving must leave the thickness as stored.
                form.XmlDefinition = "<StudyDetails><Group Name='Study' Value='Study'>"
                    + "<Parameter Name='StudyTitle' Value='Title' Editable='true' />"
                    + "<Parameter Name='VoxelSizeZ' Value='Slice thickness' Editable='true' /></Group></StudyDetails>";
                form.Show();
                Application.DoEvents();
                DataGridView view = PanelHost.Field<GridViewExtender>(form, "grdData").View;
                MethodInfo doubleClick = typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic);
                // Row 1, column 1 is the title's value, since row 0 is the Study group heading.
                doubleClick.Invoke(view, new object[] { new DataGridViewCellEventArgs(1, 1) });
                view.EditingControl.Text = "Lower jaw";
                Assert.True(view.EndEdit());
                var question = PanelHost.AnswerNextDialog("btnYes");
                form.Close();
                Assert.NotNull(question());
                StudyManager saved = StudyManager.GetStudyManager(path);
                Assert.Equal("Lower jaw", saved.GetParameter(StudyParameter.StudyTitle));
                // Compared to four decimal places after Convert.ToSingle, so small rounding in the
                // stored value still passes.
                Assert.Equal(0.3f, Convert.ToSingle(saved.GetParameter(StudyParameter.VoxelSizeZ)), 4);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
