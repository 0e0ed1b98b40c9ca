/*
 * Defines the Activity table's columns and uses them to turn a data row into an Activity object.
 */
using System;
using Quavinia.Data;
using System.Data;

namespace Quavinia.Common.Logic.Entity.Tables
{
  [Serializable]
  public class ActivityTable : BaseTable
  {
    #region Public structures

    public struct ColumnName
    {
      public const string ActivityID = "ActivityID";
      public const string UserName = "UserName";
      public const string LastChecked = "LastChecked";
    }

    #endregion

    #region Private fields

    private Column _activityIdColumn = null;
    private Column _usernameColumn = null;
    private Column _lastCheckedColumn = null;


    #endregion

    #region Constructors

    /// <summary>
    /// Leaves every column field null, so Get and the column properties rely on the Database
    /// constructor having run.
    /// </summary>
    public ActivityTable(): base() {}

    public ActivityTable(Database database)
      : base(database, "Activity")
    {
      InitializeColumnList();
    }

    #endregion

    #region Private functions

    /// <summary>
    /// Builds each column and registers it with the base table in the order ActivityID, UserName,
    /// LastChecked. ActivityID is the auto-incrementing identity column, and UserName is limited to
    /// 255 characters.
    /// </summary>
    private void InitializeColumnList()
    {
      _activityIdColumn = new Column(this, new ColumnProperties(ColumnName.ActivityID, ColumnType.AutoInt) { IsIdColumn = true });
      _usernameColumn = new Column(this, new ColumnProperties(ColumnName.UserName, ColumnType.VarChar) { Size = 255 });
      _lastCheckedColumn = new Column(this, new ColumnProperties(ColumnName.LastChecked, ColumnType.Date));

      AddColumn(_activityIdColumn);
      AddColumn(_usernameColumn);
      AddColumn(_lastCheckedColumn);
    }
    #endregion

    /// <summary>
    /// Returns null for a null row; otherwise reads each field through the column objects created
    /// in InitializeColumnList.
    /// </summary>
    public Activity Get(DataRow dataRow)
    {
      if (dataRow == null)
        return null;

      Activity activity = new Activity()
      {
        ActivityID = GetInt(dataRow, _activityIdColumn),
        UserName = GetString(dataRow, _usernameColumn),
        LastChecked = GetDateTime(dataRow, _lastCheckedColumn)
      };

      return activity;
    }

    #region Properties
    public Column ActivityIdColumn
    {
      get { return _activityIdColumn; }
    }

    public Column UsernameColumn
    {
      get { return _usernameColumn; }
    }

    public Column LastCheckedColumn
    {
      get { return _lastCheckedColumn; }
    }

    #endregion
  }
}
