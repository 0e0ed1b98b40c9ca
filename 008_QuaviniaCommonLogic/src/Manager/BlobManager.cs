/*
 * Reads and writes a study row's binary file content in pieces through SQL sent to the study
 * table. It uses SUBSTRING for reads, DATALENGTH for the total size, and UPDATE with .WRITE for
 * in-place writes. A chunk is read back through an alias column so the base table's binary reader
 * can find it in the result row.
 */
using System.Text;
using Quavinia.Data;
using System.Data;
using Quavinia.Common.Diagnostics.Exception;
using System.Data.OleDb;
using Quavinia.Framework.Common.Errors;
using System.Data.Common;

namespace Quavinia.Common.Logic.Manager
{
  public class BlobManager : BaseManager
  {
    private Column _fileChunkColumn = null;

    #region Private Properties
    /// <summary>
    /// Built on first use from StudyTable.FileContentColumn, with the alias set to
    /// FileContentChunk. GetChunk names its SUBSTRING result with this alias and reads it back
    /// through the same column.
    /// </summary>
    private Column fileChunkColumn
    {
      get
      {
        if (_fileChunkColumn == null)
        {
          _fileChunkColumn = StudyTable.FileContentColumn;
          _fileChunkColumn.Properties.AliasName = "FileContentChunk";
        }

        return _fileChunkColumn;
      }
    }
    #endregion

    #region Public Methods

    public BlobManager()
    {
      BaseTable = StudyTable;
    }

    /// <summary>
    /// from is 1-based, as in SQL SUBSTRING: from 1 with length 1024 returns the first 1024 bytes.
    /// Returns null when no row matches studyId.
    /// </summary>
    public byte[] GetChunk(int studyId, int from, int length)
    {
      string columns = string.Format("SUBSTRING({0}, {1}, {2}) AS {3}", StudyTable.FileContentColumn.Name, from, length, fileChunkColumn.AliasName);
      string select = string.Format("SELECT {0} FROM {1} WHERE StudyId={2}", columns, StudyTable.Name, studyId);

      DataRow row = Read(select);
      if (row == null)
        return null;

      byte[] bytes = StudyTable.GetBinary(row, fileChunkColumn);

      return bytes;
    }

    /// <summary>
    /// Returns the size in bytes, or -1 when no row matches studyId.
    /// </summary>
    public long GetFileContentLength(int studyId)
    {
      const string aliasName = "FileContentLength";
      string select = string.Format("SELECT {0}= DATALENGTH({1}) FROM {2} WHERE StudyId={3}", aliasName, StudyTable.FileContentColumn.Name, StudyTable.Name, studyId);

      DataRow row = Read(select);
      if (row == null)
        return -1;

      long length = (long)row[aliasName];

      return length;
    }

    /// <summary>
    /// offset is zero-based in .WRITE, so bytes that GetChunk read from position 1 are rewritten at
    /// offset 0. length is the number of existing bytes replaced by the value bound to the ?
    /// placeholder.
    /// </summary>
    public Result UpdateChunk(int studyId, byte[] bytes, int offset, int length)
    {
      string writeClause = string.Format(".WRITE(?, {0}, {1})", offset, length);
      string sql = string.Format("UPDATE {0} SET {1}{2} WHERE StudyID = {3}", StudyTable.Name, StudyTable.FileContentColumn.Name, writeClause, studyId);
      DbParameter param = GetBinaryOleDbParameter(StudyTable.FileContentColumn, bytes);

      Result result = Update(sql, param);

      return result;
    }

    /// <summary>
    /// Writes each byte as two upper-case hex digits, high nibble first: 0xA5 gives 0xA then 0x5,
    /// so "A5".
    /// </summary>
    public static string HexStr(byte[] data)
    {
      var hexCols = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

      StringBuilder sb = new StringBuilder(data.Length * 2);
      for (int i = 0; i < data.Length; i++)
      {
        sb.Append(hexCols[data[i] >> 4 & 0xF]);
        sb.Append(hexCols[data[i] & 0xF]);
      }

      return sb.ToString();
    }
    #endregion
  }
}
