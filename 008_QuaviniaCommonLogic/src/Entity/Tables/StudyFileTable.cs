/*
 * Declares the columns of the table named StudyFileTable: an auto-incrementing identity, an
 * integer StudyId, and two long binary columns, StudyFile and PlanningFile. Each column is exposed
 * through a read-only property.
 */
using System;
using Quavinia.Data;
using System.Data.OleDb;

namespace Quavinia.Common.Logic.Entity.Tables
{
  #region StudyFileTable class
  [Serializable]
  public class StudyFileTable : BaseTable
  {
    #region Private Members

    private Column _studyFileIdColumn = null;
    private Column _studyIdColumn = null;
    private Column _studyFileColumn = null;
    private Column _planningFileColumn = null;
    #endregion

    /// <summary>
    /// These constant names are passed to ColumnProperties when the columns are built.
    /// </summary>
    public struct ColumnName
    {
      public const string StudyFileId = "StudyFileId";
      public const string StudyId = "StudyId";
      public const string StudyFile = "StudyFile";
      public const string PlanningFile = "PlanningFile";
    }

    #region Public Methods

    /// <summary>
    /// This is an phony constructor that allows designers to operate successfully. Never use this constructor.
    /// </summary>
    public StudyFileTable() : base() {}

    /// <summary>
    /// Only this constructor creates the columns; after the parameterless one, every column
    /// property returns null.
    /// </summary>
    public StudyFileTable(Database database) : base(database, "StudyFileTable")
    {
        InitializeColumnList();
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Each column takes its name from ColumnName and its type from ColumnType; StudyFileId is the
    /// only one flagged as the identity column.
    /// </summary>
    private void InitializeColumnList()
    {
      _studyFileIdColumn = new Column(this, new ColumnProperties(ColumnName.StudyFileId, ColumnType.AutoInt) { IsIdColumn = true });
      _studyIdColumn = new Column(this, new ColumnProperties(ColumnName.StudyId, ColumnType.Int));
      _studyFileColumn = new Column(this, new ColumnProperties(ColumnName.StudyFile, ColumnType.LongVarBinary));
      _planningFileColumn = new Column(this, new ColumnProperties(ColumnName.PlanningFile, ColumnType.LongVarBinary));
    }
    #endregion

    #region Public Properties

    public Column StudyFileIdColumn
    {
      get { return _studyFileIdColumn; }
    }
    public Column StudyIdColumn
    {
      get { return _studyIdColumn; }
    }

    public Column StudyFileColumn
    {
      get { return _studyFileColumn; }
    }

    public Column PlanningFileColumn
    {
      get { return _planningFileColumn; }
    }
    #endregion
  }
  #endregion
}
