/*
 * Maps rows of the Study database table to Study objects. The Database constructor builds one
 * Column per field, each defined by a name from ColumnName, a column type and an optional size or
 * alias, and registers most of them with the base table through AddColumn. The public properties
 * expose those Column objects, and Get uses them to read a DataRow through the base GetInt,
 * GetString and GetDateTime helpers. InitializeColumnList must run before Get, because Get finds
 * every value through the column fields.
 */
using System;
using System.Data;

using Quavinia.Data;
using Quavinia.Common.Logic.Entity;

using DICOMLib;

namespace Quavinia.Common.Logic.Entity.Tables
{
    /// <summary>
    /// Serializable description of the Study table's columns; only the Database constructor fills
    /// the column fields in.
    /// </summary>
    [Serializable]
    public class StudyTable : BaseTable
    {
        #region Public Properties

        /// <summary>
        /// Keeps the raw column names as constants, so the column definitions and any other code
        /// naming a Study column share one spelling; several columns also get a separate alias
        /// further down.
        /// </summary>
        public struct ColumnName
        {
            public const string StudyID = "StudyID";
            public const string PatientID = "PatientID";
            public const string VisitID = "VisitID";
            public const string ParentStudyID = "ParentStudyID";
            public const string StudyDate = "StudyDate";
            public const string FileName = "FileName";
            public const string FileType = "FileType";
            public const string Type = "Type";
            public const string Title = "Title";
            public const string CharacteristicFrame = "CharacteristicFrame";
            public const string Description = "Description";
            public const string OrderingDoctorID = "OrderingDoctorID";
            public const string ReferringDoctorID = "ReferringDoctorID";
            public const string AcquiredBy = "AcquiredBy";
            public const string Note = "Note";
            public const string Status = "Status";
            public const string StudyUniqueID = "StudyUniqueID";
            public const string CreatedDate = "CreatedDate";
            public const string ModifiedDate = "ModifiedDate";
            public const string TransferDate = "TransferDate";
            public const string FileContent = "FileContent";
            public const string PlanningFileContent = "PlanningFileContent";
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Each field is set once in InitializeColumnList and is only read after that, through its
        /// matching property.
        /// </summary>
        private Column _studyIdColumn;
        private Column _patientIdColumn;
        private Column _visitIdColumn;
        private Column _parentStudyIdColumn;
        private Column _studyDateColumn;
        private Column _fileNameColumn;
        private Column _fileTypeColumn;
        private Column _typeColumn;
        private Column _titleColumn;
        private Column _characteristicFrameColumn;
        private Column _descriptionColumn;
        private Column _orderingDoctorIdColumn;
        private Column _referringDoctorIdColumn;
        private Column _acquiredByColumn;
        private Column _noteColumn;
        private Column _statusColumn;
        private Column _studyUniqueIdColumn;
        private Column _createdDateColumn;
        private Column _modifiedDateColumn;
        private Column _transferDateColumn;
        private Column _fileContentColumn;
        private Column _planningFileContentColumn;
        
        #endregion

        #region Constructors

        /// <summary>
        /// Creates no columns, so every Column property returns null until a table is built with a
        /// Database.
        /// </summary>
        public StudyTable()
        {
        }

        /// <summary>
        /// Binds the table to the name Study in the given database, then builds its column list.
        /// </summary>
        public StudyTable(Database database) : base(database, "Study")
        {
            InitializeColumnList();
        }
        
        #endregion

        #region Private Methods

        private void InitializeColumnList()
        {
            bool isSqlServer = Database.IsSqlServer;

            // StudyID has the Identity type and is the only column flagged as the id column.
            _studyIdColumn = new Column(this, new ColumnProperties(ColumnName.StudyID, ColumnType.Identity) { IsIdColumn = true });
            // Several columns get an AliasName with a Study prefix, such as StudyPatientId for
            // PatientID, which gives them a name distinct from the raw column name; columns
            // without one, like ParentStudyID, have only their raw name.
            _patientIdColumn = new Column(this, new ColumnProperties(ColumnName.PatientID, ColumnType.Integer) { AliasName = "StudyPatientId" });
            _visitIdColumn = new Column(this, new ColumnProperties(ColumnName.VisitID, ColumnType.Integer) { AliasName = "StudyVisitId" });
            _parentStudyIdColumn = new Column(this, new ColumnProperties(ColumnName.ParentStudyID, ColumnType.Integer));
            _studyDateColumn = new Column(this, new ColumnProperties(ColumnName.StudyDate, ColumnType.DateTime));
            // Sized String columns set the text length each column is defined to hold: 255 for
            // FileName and Type, 100 for Title and Description, 50 for StudyUniqueID and 10 for
            // CharacteristicFrame.
            _fileNameColumn = new Column(this, new ColumnProperties(ColumnName.FileName, ColumnType.String) { Size = 255 });
            _fileTypeColumn = new Column(this, new ColumnProperties(ColumnName.FileType, ColumnType.Integer));
            _typeColumn = new Column(this, new ColumnProperties(ColumnName.Type, ColumnType.String) { Size = 255, AliasName = "StudyType" });
            _titleColumn = new Column(this, new ColumnProperties(ColumnName.Title, ColumnType.String) { Size = 100 });
            _characteristicFrameColumn = new Column(this, new ColumnProperties(ColumnName.CharacteristicFrame, ColumnType.String) { Size = 10 });
            _descriptionColumn = new Column(this, new ColumnProperties(ColumnName.Description, ColumnType.String) { Size = 100, AliasName = "StudyDescription" });
            _orderingDoctorIdColumn = new Column(this, new ColumnProperties(ColumnName.OrderingDoctorID, ColumnType.Integer));
            _referringDoctorIdColumn = new Column(this, new ColumnProperties(ColumnName.ReferringDoctorID, ColumnType.Integer));
            _acquiredByColumn = new Column(this, new ColumnProperties(ColumnName.AcquiredBy, ColumnType.Integer));
            // Note uses the Lob type rather than a sized String, so it has no Size, yet Get still
            // reads it with GetString.
            _noteColumn = new Column(this, new ColumnProperties(ColumnName.Note, ColumnType.Lob) { AliasName = "StudyNote" });
            _statusColumn = new Column(this, new ColumnProperties(ColumnName.Status, ColumnType.Integer) { AliasName = "StudyStatus" });
            _studyUniqueIdColumn = new Column(this, new ColumnProperties(ColumnName.StudyUniqueID, ColumnType.String) { Size = 50 });
            _createdDateColumn = new Column(this, new ColumnProperties(ColumnName.CreatedDate, ColumnType.DateTime) { AliasName = "StudyCreatedDate" });
            _modifiedDateColumn = new Column(this, new ColumnProperties(ColumnName.ModifiedDate, ColumnType.DateTime) { AliasName = "StudyModifiedDate" });
            _transferDateColumn = new Column(this, new ColumnProperties(ColumnName.TransferDate, ColumnType.DateTime) { AliasName = "StudyTransferDate" });
            // The two Blob columns are built here but are not among the AddColumn calls below, so
            // they are reached only through FileContentColumn and PlanningFileContentColumn, and
            // Get never reads them.
            _fileContentColumn = new Column(this, new ColumnProperties(ColumnName.FileContent, ColumnType.Blob));
            _planningFileContentColumn = new Column(this, new ColumnProperties(ColumnName.PlanningFileContent, ColumnType.Blob));
            
            // Registers columns in the same order as ColumnName, from StudyID through
            // TransferDate; a new column must be both created above and added here to join the
            // list.
            AddColumn(_studyIdColumn);
            AddColumn(_patientIdColumn);
            AddColumn(_visitIdColumn);
            AddColumn(_parentStudyIdColumn);
            AddColumn(_studyDateColumn);
            AddColumn(_fileNameColumn);
            AddColumn(_fileTypeColumn);
            AddColumn(_typeColumn);
            AddColumn(_titleColumn);
            AddColumn(_characteristicFrameColumn);
            AddColumn(_descriptionColumn);
            AddColumn(_orderingDoctorIdColumn);
            AddColumn(_referringDoctorIdColumn);
            AddColumn(_acquiredByColumn);
            AddColumn(_noteColumn);
            AddColumn(_statusColumn);
            AddColumn(_studyUniqueIdColumn);
            AddColumn(_createdDateColumn);
            AddColumn(_modifiedDateColumn);
            AddColumn(_transferDateColumn);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Each property returns the Column built in InitializeColumnList, so other code can name a
        /// Study column without its raw string.
        /// </summary>
        public Column StudyIdColumn
        {
            get { return _studyIdColumn; }
        }

        public Column PatientIdColumn
        {
            get { return _patientIdColumn; }
        }

        public Column VisitIdColumn
        {
            get { return _visitIdColumn; }
        }

        public Column ParentStudyIdColumn
        {
            get { return _parentStudyIdColumn; }
        }

        public Column StudyDateColumn
        {
            get { return _studyDateColumn; }
        }

        public Column FileNameColumn
        {
            get { return _fileNameColumn; }
        }

        public Column FileTypeColumn
        {
            get { return _fileTypeColumn; }
        }

        public Column TypeColumn
        {
            get { return _typeColumn; }
        }

        public Column TitleColumn
        {
            get { return _titleColumn; }
        }

        public Column CharacteristicFrameColumn
        {
            get { return _characteristicFrameColumn; }
        }

        public Column DescriptionColumn
        {
            get { return _descriptionColumn; }
        }

        public Column OrderingDoctorIdColumn
        {
            get { return _orderingDoctorIdColumn; }
        }

        public Column ReferringDoctorIdColumn
        {
            get { return _referringDoctorIdColumn; }
        }

        public Column AcquiredByColumn
        {
            get { return _acquiredByColumn; }
        }

        public Column NoteColumn
        {
            get { return _noteColumn; }
        }

        public Column StatusColumn
        {
            get { return _statusColumn; }
        }

        public Column StudyUniqueIdColumn
        {
            get { return _studyUniqueIdColumn; }
        }

        public Column CreatedDateColumn
        {
            get { return _createdDateColumn; }
        }

        public Column ModifiedDateColumn
        {
            get { return _modifiedDateColumn; }
        }

        public Column TransferDateColumn
        {
            get { return _transferDateColumn; }
        }

        public Column FileContentColumn
        {
            get { return _fileContentColumn; }
        }

        public Column PlanningFileContentColumn
        {
            get { return _planningFileContentColumn; }
        }
        
        #endregion
        
        #region Public Methods
        
        /// <summary>
        /// Builds a Study from one DataRow by reading each registered column through the base typed
        /// getters. All dates come from GetDateTime except TransferDate, which uses
        /// GetNullableDateTime so that a Study can have no transfer date.
        /// </summary>
        public Study Get(DataRow dataRow)
        {
            // A null row gives null rather than an empty Study, so callers must check the result.
            if (dataRow == null) return null;

            // FileType is cast from its stored integer to StudyType, and a C# enum cast does not
            // check the value, so an integer outside the enum passes through unchanged.
            // ReferringDoctorID goes into the ReferringUserID property, and Status stays a plain
            // int rather than a StudyStatus.
            return new Study
            {
                StudyID = GetInt(dataRow, StudyIdColumn),
                VisitID = GetInt(dataRow, VisitIdColumn),
                PatientID = GetInt(dataRow, PatientIdColumn),
                ParentStudyID = GetInt(dataRow, ParentStudyIdColumn),
                StudyDate = GetDateTime(dataRow, StudyDateColumn),
                FileName = GetString(dataRow, FileNameColumn),
                FileType = (StudyType)GetInt(dataRow, FileTypeColumn),
                Type = GetString(dataRow, TypeColumn),
                Title = GetString(dataRow, TitleColumn),
                CharacteristicFrame = GetString(dataRow, CharacteristicFrameColumn),
                Description = GetString(dataRow, DescriptionColumn),
                OrderingDoctorID = GetInt(dataRow, OrderingDoctorIdColumn),
                ReferringUserID = GetInt(dataRow, ReferringDoctorIdColumn),
                AcquiredBy = GetInt(dataRow, AcquiredByColumn),
                Note = GetString(dataRow, NoteColumn),
                Status = GetInt(dataRow, StatusColumn),
                StudyUniqueID = GetString(dataRow, StudyUniqueIdColumn),
                CreatedDate = GetDateTime(dataRow, CreatedDateColumn),
                ModifiedDate = GetDateTime(dataRow, ModifiedDateColumn),
                TransferDate = GetNullableDateTime(dataRow, TransferDateColumn),
            };
        }

        #endregion
    }
}
