/*
 * Shows a study's details as a grid of name/value rows grouped into sections, built from an XML
 * definition, and writes edited study parameters back when the dialog closes. Setting
 * XmlDefinition, Manager or Patient each calls DisplayData, which does nothing until all three are
 * set. It then reads every Group and Parameter node, resolves each value through GetValue from the
 * patient, the study file or the StudyManager, binds the list, and closes the manager's study. A
 * double-click on an editable Value cell starts an edit, the validating and end-edit handlers copy
 * the new value into the shared _studyDetailsList, and FormClosing offers to save changed
 * parameters and overwrite the header.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Quavinia._3DCT.Viewing.Entity;
using Quavinia.Common;
using Quavinia.Common.Controls.Forms;
using DICOMLib;
using Quavinia.Common.Declarations;
using Quavinia.Common.Logic.Entity;
using Quavinia.Common.XML;

namespace Quavinia._3DCT.Viewing.UI.Forms
{
    /// <summary>
    /// Popup dialog whose rows come from StudyDetail items; only cells marked Editable in the
    /// definition can be changed, and only in the Value column.
    /// </summary>
    public class StudyDetailsForm : PopUpForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private Quavinia.Common.Controls.CustomControls.GridViewExtender grdData;
        private IContainer components = null;
        private Quavinia.Common.Controls.CustomControls.Button btnClose;
        /// <summary>
        /// DisplayData returns early while this still holds its initial value.
        /// </summary>
        private string _xmlDefinition = "";
        private Common.Logic.Entity.Patient _patient = null;
        /// <summary>
        /// Rows bound to the grid: DisplayData appends to it, the edit handlers replace items at
        /// their own index, and FormClosing walks it to find changed parameters.
        /// </summary>
        private List<StudyDetail> _studyDetailsList = new List<StudyDetail>();
        private StudyManager _manager;
        /// <summary>
        /// Row index stored by the last double-click and read back by grdData_CellEndEdit; it stays
        /// -1 until a cell is double-clicked.
        /// </summary>
        private int _currRowIndex = -1;
        /// <summary>
        /// True only between EditField starting an edit and grdData_CellEndEdit finishing it, so
        /// grdData_CellValidating ignores validation outside such edits.
        /// </summary>
        private bool _editCell;
        /// <summary>
        /// Set once an edited value replaces the held one; only then does closing ask whether to
        /// save.
        /// </summary>
        private bool _editedData;


        /// <summary>
        /// The close button and the group header handler are wired here; the cell event handlers
        /// are wired inside InitializeComponent.
        /// </summary>
        public StudyDetailsForm()
        {
            InitializeComponent();
            btnClose.Click += btnClose_Click;
            this.grdData.GroupSummaryEvaluate += new Telerik.WinControls.UI.GroupSummaryEvaluateEventHandler(this.grdData_GroupSummaryEvaluate);
        }

        /// <summary>
        /// Each setter reloads through DisplayData, so the three inputs can be set in any order and
        /// the grid is built on the call that completes the set.
        /// </summary>
        public string XmlDefinition
        {
            get { return _xmlDefinition; }
            set
            {
                _xmlDefinition = value;
                DisplayData();
            }
        }

        public StudyManager Manager
        {
            get { return _manager; }
            set
            {
                _manager = value;
                DisplayData();
            }
        }

        public Common.Logic.Entity.Patient Patient
        {
            get { return _patient; }
            set
            {
                _patient = value;
                DisplayData();
            }
        }

        /// <summary>
        /// Read by GetFileParam for the fileinfo group but not checked by DisplayData, so it must
        /// be assigned before the last of XmlDefinition, Manager and Patient when the definition
        /// has a fileinfo group.
        /// </summary>
        public Common.Logic.Entity.Study Study { get; set; }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on explicit disposal, not on the finalizer
            // path.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Four text columns bind to StudyDetail's Caption, FormattedValue, GroupID and
        /// GroupCaption; the last two are hidden and serve only grouping and group headers. The
        /// Name column is read-only, and sorting, reordering, row adding and row deleting are
        /// switched off.
        /// </summary>
        private void InitializeComponent()
        {
            Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn1 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
            Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn2 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
            Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn3 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
            Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn4 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(StudyDetailsForm));
            this.grdData = new Quavinia.Common.Controls.CustomControls.GridViewExtender();
            this.btnClose = new Quavinia.Common.Controls.CustomControls.Button();
            ((ISupportInitialize)(this.grdData)).BeginInit();
            ((ISupportInitialize)(this.grdData.MasterGridViewTemplate)).BeginInit();
            ((ISupportInitialize)(this.btnClose)).BeginInit();
            this.SuspendLayout();
            // 
            // grdData
            // 
            this.grdData.Location = new Point(12, 53);
            this.grdData.MasterGridViewTemplate.AllowAddNewRow = false;
            this.grdData.MasterGridViewTemplate.AllowCellContextMenu = false;
            this.grdData.MasterGridViewTemplate.AllowColumnChooser = false;
            this.grdData.MasterGridViewTemplate.AllowColumnHeaderContextMenu = false;
            this.grdData.MasterGridViewTemplate.AllowColumnReorder = false;
            this.grdData.MasterGridViewTemplate.AllowDeleteRow = false;
            this.grdData.MasterGridViewTemplate.AllowDragToGroup = false;
            this.grdData.MasterGridViewTemplate.AllowRowResize = false;
            this.grdData.MasterGridViewTemplate.AutoGenerateColumns = false;
            gridViewTextBoxColumn1.AllowSort = false;
            gridViewTextBoxColumn1.FieldAlias = "clmCaption";
            gridViewTextBoxColumn1.FieldName = "Caption";
            gridViewTextBoxColumn1.HeaderText = "Name";
            gridViewTextBoxColumn1.ReadOnly = true;
            gridViewTextBoxColumn1.UniqueName = "clmCaption";
            gridViewTextBoxColumn1.Width = 215;
            gridViewTextBoxColumn2.AllowSort = false;
            gridViewTextBoxColumn2.FieldAlias = "FormattedValue";
            gridViewTextBoxColumn2.FieldName = "FormattedValue";
            gridViewTextBoxColumn2.HeaderText = "Value";
            gridViewTextBoxColumn2.UniqueName = "FormattedValue";
            gridViewTextBoxColumn2.Width = 280;
            gridViewTextBoxColumn3.FieldAlias = "GroupID";
            gridViewTextBoxColumn3.FieldName = "GroupID";
            gridViewTextBoxColumn3.HeaderText = "GroupID";
            gridViewTextBoxColumn3.IsVisible = false;
            gridViewTextBoxColumn3.UniqueName = "GroupID";
            gridViewTextBoxColumn4.FieldAlias = "GroupCaption";
            gridViewTextBoxColumn4.FieldName = "GroupCaption";
            gridViewTextBoxColumn4.HeaderText = "GroupCaption";
            gridViewTextBoxColumn4.IsVisible = false;
            gridViewTextBoxColumn4.UniqueName = "GroupCaption";
            this.grdData.MasterGridViewTemplate.Columns.Add(gridViewTextBoxColumn1);
            this.grdData.MasterGridViewTemplate.Columns.Add(gridViewTextBoxColumn2);
            this.grdData.MasterGridViewTemplate.Columns.Add(gridViewTextBoxColumn3);
            this.grdData.MasterGridViewTemplate.Columns.Add(gridViewTextBoxColumn4);
            this.grdData.MasterGridViewTemplate.EnableSorting = false;
            this.grdData.MasterGridViewTemplate.ShowFilteringRow = false;
            this.grdData.MasterGridViewTemplate.ShowRowHeaderColumn = false;
            this.grdData.Name = "grdData";
            this.grdData.SelectionMode = Telerik.WinControls.UI.GridViewSelectionMode.FullRowSelect;
            this.grdData.ShowGroupPanel = false;
            this.grdData.Size = new Size(538, 514);
            this.grdData.TabIndex = 0;
            this.grdData.ThemeName = "QuaviniaPatientGridView";
            this.grdData.CellDoubleClick += new Telerik.WinControls.UI.GridViewCellEventHandler(this.grdData_CellDoubleClick);
            this.grdData.CellEndEdit += new Telerik.WinControls.UI.GridViewCellEventHandler(this.grdData_CellEndEdit);
            this.grdData.CellValidating += new Telerik.WinControls.UI.CellValidatingEventHandler(this.grdData_CellValidating);
            // 
            // btnClose
            // 
            this.btnClose.Image = ((System.Drawing.Image)(resources.GetObject("btnClose.Image")));
            this.btnClose.IsImageButton = false;
            this.btnClose.Location = new Point(450, 582);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(100, 23);
            this.btnClose.TabIndex = 18;
            this.btnClose.Text = "Close";
            this.btnClose.ThemeName = "QuaviniaSmallBlueButtonWithIcon";
            // 
            // StudyDetailsForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Caption = "Study Details";
            this.ClientSize = new Size(562, 639);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.grdData);
            this.Name = "StudyDetailsForm";
            this.Text = "Study Details";
            this.FormClosing += new FormClosingEventHandler(this.StudyDetailsForm_FormClosing);
            this.Controls.SetChildIndex(this.grdData, 0);
            this.Controls.SetChildIndex(this.btnClose, 0);
            ((ISupportInitialize)(this.grdData.MasterGridViewTemplate)).EndInit();
            ((ISupportInitialize)(this.grdData)).EndInit();
            ((ISupportInitialize)(this.btnClose)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }


        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Masking with Keys.KeyCode drops modifier bits, so Shift+Escape or Ctrl+Return also
            // match below.
            Keys KeyCode = (keyData & Keys.KeyCode);


            // Escape and Return both close the dialog, and the key is still passed on to the base
            // class afterwards.
            if ((KeyCode == Keys.Escape) || (KeyCode == Keys.Return))
                btnClose_Click(null, null);


            return base.ProcessDialogKey(keyData);
        }


        /// <summary>
        /// Builds the rows from the XML definition, binds them, and groups the grid by section.
        /// </summary>
        private void DisplayData()
        {
            // Runs only once the definition, patient and manager are all present.
            if (_xmlDefinition == "" || _patient == null || _manager == null)
                return;

            var settingsXml = new SettingsXml();

            // If the XML cannot be initialised, no rows are added, but the grid is still bound and
            // grouped and the study is still closed.
            if (settingsXml.InitXML(_xmlDefinition))
            {
                // Each returned row holds one Group node's attributes in the order requested, each
                // given as a name, type code and default triple: column 0 is Name, column 1 is
                // Value.
                object[,] groupNodes = settingsXml.GetNodesArray("Group",
                                                                 new object[,]
                                                                     {
                                                                         {
                                                                             "Name", TypeCode.String, "", "Value",
                                                                             TypeCode.String, ""
                                                                             }
                                                                     });

                for (int i = 0; i < groupNodes.GetLength(0); i++)
                {
                    string groupName = Convert.ToString(groupNodes[i, 0]);
                    string groupCaption = Convert.ToString(groupNodes[i, 1]);

                    // Parameters are selected with an XPath predicate on the group's Name
                    // attribute, into which the name is inserted as read.
                    object[,] parameterNodes = settingsXml.GetNodesArray("Group[@Name=\"" + @groupName + "\"]/Parameter",
                                                                         new object[,]
                                                                             {
                                                                                 {
                                                                                     "Name", TypeCode.String, "", "Value",
                                                                                     TypeCode.String, "", "Editable",
                                                                                     TypeCode.Boolean, false
                                                                                     }
                                                                             });

                    for (int j = 0; j < parameterNodes.GetLength(0); j++)
                    {
                        string id = Convert.ToString(parameterNodes[j, 0]);
                        string caption = Convert.ToString(parameterNodes[j, 1]);
                        // Column 2 is the Editable attribute, false when the node omits it.
                        bool editable = Convert.ToBoolean(parameterNodes[j, 2]);

                        // The group index is prefixed to the group name to form the GroupID, e.g.
                        // the second group named Scan becomes "1Scan". Grouping sorts on this key,
                        // and FormClosing strips the digits off again.
                        var studyDetail = new StudyDetail(Convert.ToString(i) + @groupName, id, caption, groupCaption);
                        studyDetail.Value = GetValue(groupName, id);
                        studyDetail.Editable = editable;
                        _studyDetailsList.Add(studyDetail);
                    }
                }
            }


            grdData.DataSource = _studyDetailsList;
            // Editing stays off until a double-click on an editable Value cell turns it on.
            grdData.MasterTemplate.AllowEditRow = false;
            // Groups rows by GroupID ascending; grdData_GroupSummaryEvaluate then replaces each
            // header text with the group's caption.
            var gdSize = new Telerik.WinControls.Data.GroupDescriptor("GroupID Asc", "");
            this.grdData.GroupDescriptors.Clear();
            this.grdData.GroupDescriptors.Add(gdSize);
            this.grdData.MasterTemplate.ExpandAllGroups();
            // Every value has been read by this point, so the manager's study is closed here.
            _manager.CloseStudy();
        }

        /// <summary>
        /// The group name is matched case-insensitively. A parameter beginning with "@" in any
        /// other group is a composite name. All remaining parameters go to GetStudyParam with their
        /// original casing, because its enum check is case-sensitive.
        /// </summary>
        private object GetValue(string groupID, string paramID)
        {
            groupID = groupID.ToLower();
            object value = null;

            if (groupID == "patientdata")
                value = GetPatientParam(paramID.ToLower());
            else if (groupID == "fileinfo")
                value = GetFileParam(paramID.ToLower());
            else if (paramID.SafeSubstring(0, 1) == "@")
                value = GetStudyCompositeParam(paramID.ToLower());
            else
                value = GetStudyParam(paramID);


            return value;
        }

        /// <summary>
        /// Keys arrive lower-cased from GetValue; an unknown key leaves the value null.
        /// </summary>
        private object GetPatientParam(string paramID)
        {
            object value = null;
            switch (paramID)
            {
                case "patientid":
                    value = _patient.PatientID;
                    break;
                case "patientname":
                    // Last and first names are joined as "Last, First".
                    value = _patient.LastName + ", " + _patient.FirstName;
                    break;
                case "firstname":
                    value = _patient.FirstName;
                    break;
                case "lastname":
                    value = _patient.LastName;
                    break;
                case "dob":
                    value = _patient.DateOfBirth;
                    break;
                case "sex":
                    value = _patient.SexDisplay;
                    break;
                case "address":
                    value = _patient.Address;
                    break;
                case "city":
                    value = _patient.City;
                    break;
                case "country":
                    value = _patient.Country;
                    break;
                case "phone":
                    value = _patient.Phone;
                    break;
                case "patientsuniqueid":
                    value = _patient.PatientUniqueID;
                    break;
            }


            return value;
        }

        private object GetFileParam(string paramID)
        {
            object value = null;

            switch (paramID)
            {
                case "filesize":
                {
                    // A missing file yields "0" rather than an error.
                    var fi = new FileInfo(Study.FullPath);
                    if (fi.Exists)
                    {
                        // "n0" adds group separators and no decimals, e.g. 1234567 becomes
                        // "1,234,567" under an English culture.
                        value = fi.Length.ToString("n0");
                    }
                    else
                    {
                        value = "0";
                    }
                }
                break;
                case "filename":
                    value = Study.FileName;
                    break;
                case "filelocation":
                    value = Study.StudyFolder;
                    break;
            }


            return value;
        }

        /// <summary>
        /// Builds a physician's display name from three separate study parameters. An unknown key
        /// leaves all three parts empty, so the result is null.
        /// </summary>
        private object GetStudyCompositeParam(string paramID)
        {
            object value = null;

            string lastName = "";
            string firstName = "";
            string middleName = "";

            switch (paramID)
            {
                case "@referringphysicianname":
                {
                    lastName = (string)_manager.GetParameter(StudyParameter.ReferringPhysiciansLastName);
                    firstName = (string)_manager.GetParameter(StudyParameter.ReferringPhysiciansFirstName);
                    middleName = (string)_manager.GetParameter(StudyParameter.ReferringPhysiciansMiddleName);
                }
                break;
                case "@performingphysicianname":
                {
                    lastName = (string)_manager.GetParameter(StudyParameter.PerformingPhysiciansLastName);
                    firstName = (string)_manager.GetParameter(StudyParameter.PerformingPhysiciansFirstName);
                    middleName = (string)_manager.GetParameter(StudyParameter.PerformingPhysiciansMiddleName);
                }
                break;
                case "@orderingphysicianname":
                {
                    lastName = (string)_manager.GetParameter(StudyParameter.RequestingPhysiciansLastName);
                    firstName = (string)_manager.GetParameter(StudyParameter.RequestingPhysiciansFirstName);
                    middleName = (string)_manager.GetParameter(StudyParameter.RequestingPhysiciansMiddleName);
                }
                break;
            }

            lastName = lastName.Trim();
            middleName = middleName.Trim();
            firstName = firstName.Trim();

            // The middle name is added only after a last name, and the first name only after both.
            // For example, last L, middle M and first F gives "L, M F"; last L and first F without
            // a middle name gives just "L"; no last name gives null.
            if (lastName != "")
            {
                value = lastName;

                if (middleName != "")
                {
                    value += ", " + middleName;

                    if (firstName != "")
                        value += " " + firstName;
                }
            }

            return value;
        }

        /// <summary>
        /// Only exact, case-sensitive StudyParameter names pass Enum.IsDefined; any other name
        /// returns null.
        /// </summary>
        private object GetStudyParam(string paramID)
        {
            object value = null;

            if (Enum.IsDefined(typeof(StudyParameter), paramID))
            {
                var param = (StudyParameter)Enum.Parse(typeof(StudyParameter), paramID, true);
                value = _manager.GetParameter(param);

                if (value is DateTime)
                {
                    // Dates are turned into display text here, so the grid holds strings for them.
                    // FormClosing formats the stored date the same way before comparing.
                    value = ViewParams.CurrentDataParser.FormatDateTime((DateTime)value);
                }
                else if (param == StudyParameter.VoxelSizeZ)
                {
                    float sliceThickness = 0;

                    if (value != null)
                        Single.TryParse(value.ToString(), out sliceThickness);

                    // The shown value is half the stored one, e.g. 1.2 becomes 0.6; text that does
                    // not parse as a float shows as 0.
                    value = sliceThickness/2;
                }
            }

            return value;
        }


        /// <summary>
        /// Replaces the designer texts with localized strings before the base load runs; columns 0
        /// and 1 are the Name and Value columns.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            btnClose.Image = Quavinia.Common.Resources.ResourceManager.GetImage("OK");

            this.Text = Quavinia.Common.Resources.LanguageManager.GetString("StudyDetails");
            btnClose.Text = Quavinia.Common.Resources.LanguageManager.GetString("Close");
            grdData.MasterGridViewTemplate.Columns[0].HeaderText =
                Quavinia.Common.Resources.LanguageManager.GetString("Name");
            grdData.MasterGridViewTemplate.Columns[1].HeaderText =
                Quavinia.Common.Resources.LanguageManager.GetString("Value");


            base.OnLoad(e);
        }


        /// <summary>
        /// Also called from ProcessDialogKey with null arguments, which it does not use.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }


        /// <summary>
        /// Decides whether the double-clicked cell may be edited, and records its row index for
        /// grdData_CellEndEdit.
        /// </summary>
        private void grdData_CellDoubleClick(object sender, Telerik.WinControls.UI.GridViewCellEventArgs e)
        {
            Telerik.WinControls.UI.GridViewRowInfo currRow = e.Row;

            _currRowIndex = e.RowIndex;


            var item = (StudyDetail)currRow.DataBoundItem;

            // Group header rows have no bound StudyDetail.
            if (item == null) // group
            {
                grdData.MasterGridViewTemplate.AllowEditRow = false;
            }
            else if (item.Editable & e.ColumnIndex == 1)
            {
                // Editing is allowed on the template only while this edit is open;
                // grdData_CellEndEdit switches it off again.
                grdData.MasterGridViewTemplate.AllowEditRow = true;
                EditField(e.ColumnIndex, currRow);
            }
            else
            {
                grdData.MasterGridViewTemplate.AllowEditRow = false;
            }
        }

        /// <summary>
        /// Opens the editor on the given cell and marks the edit as started, so
        /// grdData_CellValidating will process it.
        /// </summary>
        private void EditField(int colNumber, Telerik.WinControls.UI.GridViewRowInfo currRow)
        {
            if (currRow == null)
                return;

            currRow.Cells[colNumber].BeginEdit();
            _editCell = true;
        }

        /// <summary>
        /// Copies the finished edit into the bound item as text and closes editing again.
        /// </summary>
        private void grdData_CellEndEdit(object sender, Telerik.WinControls.UI.GridViewCellEventArgs e)
        {
            grdData.MasterGridViewTemplate.AllowEditRow = false;

            // Reads the cell from the row recorded at double-click time, not from e.RowIndex.
            string newValue = Convert.ToString(grdData.Rows[_currRowIndex].Cells[e.ColumnIndex].Value);

            var item = (StudyDetail)e.Row.DataBoundItem;
            if (item != null)
            {
                int index = GetItemIndexByStudyDetailID(item.ID);
                if (index >= 0)
                {
                    // The same item is removed and reinserted at its own index, so the list order
                    // and the grid order do not change.
                    _studyDetailsList.RemoveAt(index);
                    item.Value = newValue;
                    _studyDetailsList.Insert(index, item);
                }
            }


            _editCell = false;
        }

        /// <summary>
        /// Returns the first item with the given ID, or null if none matches.
        /// </summary>
        private StudyDetail GetItemByStudyDetailID(string studyDetailID)
        {
            StudyDetail item = null;
            if (_studyDetailsList != null)
                item = _studyDetailsList.Find(s => s.ID == studyDetailID);


            return item;
        }

        /// <summary>
        /// Returns -1 when no item has the ID.
        /// </summary>
        private int GetItemIndexByStudyDetailID(string studyDetailID)
        {
            StudyDetail item = GetItemByStudyDetailID(studyDetailID);
            if (item != null)
            {
                int index = _studyDetailsList.IndexOf(item);
                return index;
            }


            return -1;
        }


        /// <summary>
        /// Stores the new value in the bound item and flags the data as edited, but only for edits
        /// opened through EditField.
        /// </summary>
        private void grdData_CellValidating(object sender, Telerik.WinControls.UI.CellValidatingEventArgs e)
        {
            object newValue = e.Value;

            if (e.Row == null)
                return;

            if (!_editCell)
                return;

            var item = (StudyDetail)e.Row.DataBoundItem;
            if (item != null)
            {
                object originValue = item.Value;
                // The values are compared as objects by reference, so editor output that matches
                // the old text can still count as a change. Only the text comparison at close time
                // decides what is written.
                if (originValue != newValue)
                {
                    int index = GetItemIndexByStudyDetailID(item.ID);
                    if (index >= 0)
                    {
                        _studyDetailsList.RemoveAt(index);
                        item.Value = newValue;
                        _studyDetailsList.Insert(index, item);
                        
                        _editedData = true;
                    }
                }
            }
        }

        /// <summary>
        /// When edits exist and the user answers Yes, changed editable study parameters are written
        /// to the manager. Closing goes ahead whatever the answer.
        /// </summary>
        private void StudyDetailsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_studyDetailsList == null)
                return;

            if (_manager == null)
                return;


            if (_editedData)
            {
                string question = Quavinia.Common.Resources.LanguageManager.GetString("SaveStudyDetailsQuestion");
                string caption = Quavinia.Common.Resources.LanguageManager.GetString("StudyDetails");
                DialogResult result = MsgBox.Show(question, caption, QuaviniaEnums.CustomButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    bool somethingToSave = false;

                    foreach (StudyDetail item in _studyDetailsList)
                    {
                        if (item.Editable)
                        {
                            // Stripping the index prefix turns a GroupID such as "0PatientData"
                            // back into "patientdata". Patient and file rows are never written as
                            // study parameters.
                            switch (item.GroupID.TrimStart("0123456789".ToCharArray()).ToLower())
                            {
                                case "patientdata":
                                    continue;
                                case "fileinfo":
                                    continue;
                            }

                            // A result of 0 is treated as no matching parameter and skipped.
                            StudyParameter studyParameter = StudyManager.StudyParameterFromString(item.ID);
                            if (studyParameter != 0)
                            {
                                object newValue = item.Value;
                                object orgValue = _manager.GetParameter(studyParameter);

                                // Dates are held in the grid as formatted text, so the stored
                                // date is formatted the same way before the comparison.
                                if (orgValue is DateTime)
                                    orgValue = ViewParams.CurrentDataParser.FormatDateTime((DateTime)orgValue);

                                // Both sides are parsed to float here. The grid holds half of the
                                // stored value, so the edited value is doubled before it is
                                // compared and written back.
                                if (studyParameter == StudyParameter.VoxelSizeZ)
                                {
                                    float v1 = 0;
                                    if (newValue != null) 
                                        float.TryParse(newValue.ToString(), out v1);
                                    
                                    float v2 = 0;
                                    if (orgValue != null) 
                                        float.TryParse(orgValue.ToString(), out v2);
                                    
                                    // For example, a grid value of 0.6 becomes 1.2. If the stored
                                    // value is also 1.2, the texts match and nothing is written.
                                    newValue = v1 * 2;
                                    orgValue = v2;
                                }

                                // newValue and orgValue are compared as text, so two values with
                                // the same content count as equal.
                                if (Convert.ToString(newValue) != Convert.ToString(orgValue))
                                {
                                    // Only parameters whose text actually differs are written
                                    // back.
                                    _manager.SetParameter(studyParameter, newValue);
                                    somethingToSave = true;
                                }
                            }
                        }
                    }

                    // The header is overwritten once, after all changed parameters have been set.
                    if (somethingToSave)
                        _manager.OverwriteHeader();
                }
            }
        }

        /// <summary>
        /// Uses the hidden GroupCaption of the group's first row as the header text. Every row in a
        /// group shares that caption, because the GroupID includes the group index.
        /// </summary>
        private void grdData_GroupSummaryEvaluate(object sender, Telerik.WinControls.UI.GroupSummaryEvaluationEventArgs e)
        {
            // Empty groups keep their default header.
            if (e.Group != null && e.Group.ItemCount > 0)
                e.FormatString = e.Group.Rows[0].Cells["GroupCaption"].Value.ToString();
        }
    }
}
