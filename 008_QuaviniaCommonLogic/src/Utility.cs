/*
 * Static helpers that turn colours into A,R,G,B text and back, and build study and planning file
 * names.
 */
using System;
using System.Drawing;
using System.IO;

namespace Quavinia.Common.Logic
{
  public static class Utility
  {
    #region Public Methods

    /// <summary>
    /// Example: opaque red gives "255,255,0,0", and StringToColor reads the same order back.
    /// </summary>
    public static string ColorToString(Color clr)
    {
      return
        Convert.ToString(clr.A) + "," +
        Convert.ToString(clr.R) + "," +
        Convert.ToString(clr.G) + "," +
        Convert.ToString(clr.B);
    }

    /// <summary>
    /// Fewer than four comma-separated parts throws IndexOutOfRangeException, a part over 255
    /// throws in Color.FromArgb, and parts beyond the fourth are ignored.
    /// </summary>
    public static Color StringToColor(string str)
    {
      string[] splt = str.Split(new char[] { ',' });

      int a = Convert.ToInt32(splt[0]);
      int r = Convert.ToInt32(splt[1]);
      int g = Convert.ToInt32(splt[2]);
      int b = Convert.ToInt32(splt[3]);

      Color clr = Color.FromArgb(a, r, g, b);
      return clr;
    }

    public static string CreateStudyName(int vlngPatientID, DateTime vdatVisitDate, string vstrFolderName, string vstrSuffix)
    {
      Guid guid = Guid.NewGuid();

      // Patient 42 becomes "000042" and the visit date is written as MMddyy. A new GUID keeps
      // names distinct, and the suffix is appended unchanged.
      return string.Concat(vlngPatientID.ToString("000000"), ".", vdatVisitDate.Date.ToString("MMddyy"), ".", guid, vstrSuffix);
    }

    public static string GetPlanningFileName(string studyFile, string planningFileExt)
    {
      string path;
      string dir = Path.GetDirectoryName(studyFile);
      string file = Path.GetFileNameWithoutExtension(studyFile);
      string ext = "." + planningFileExt;

      // Example: "dir\study.dcm" with extension "pln" gives "dir\study.pln".
      path = Path.Combine(dir, file + ext);

      return path;
    }

    public static string GetUniqueFileName(int patientID, DateTime visitDate, string folderName, string suffix)
    {
      string uniqueStudyName;
      string fileName;

      // Regenerates the name until no file with it exists in folderName, then returns only the
      // name, not the combined path.
      do
      {
        uniqueStudyName = Utility.CreateStudyName(patientID, visitDate, folderName, suffix);
        fileName = Path.Combine(folderName, uniqueStudyName);
      }
      while (File.Exists(fileName));

      return uniqueStudyName;
    }

    #endregion
  }
}
