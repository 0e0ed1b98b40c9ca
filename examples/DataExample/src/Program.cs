// README's example of the study database library (008 over 011). It carries the DatabaseUpgrade
// scripts in its resources (set Quavinia._3DCT.Client.Resources.Resource), which
// DatabaseUpgradeManager reads from the entry assembly.
//   DataExample.exe upgrade "<connection string>" <database version>   runs the upgrade scripts
//   DataExample.exe demo "<connection string>"                         stores a study, writes and
//       reads its file content in chunks, reads rows back into entities, selects studies
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Quavinia.Common.Logic.Entity;
using Quavinia.Common.Logic.Entity.Tables;
using Quavinia.Common.Logic.Manager;
using Quavinia.Common.Logic.Manager.Upgrade;
using Quavinia.Common.Logic.Model.Grid;
using Quavinia.Data;
using Quavinia.Framework.Common.Errors;

namespace DataExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Both modes take the connection string from args[1] and store it in the static
            // BaseManager.Database; missing arguments throw IndexOutOfRangeException.
            BaseManager.Database = new Database(args[1]);

            if (args[0] == "upgrade")
            {
                // args[2] is parsed as a Version, so a malformed version string throws here.
                Result result = new DatabaseUpgradeManager(new Version(args[2])).UpgradeIfNeeded();
                Console.WriteLine(result.IsSuccessful ? "Upgrade done" : "Upgrade failed: " + result.Exception.Message);
                // The exit code is 0 on success and 1 on failure.
                return result.IsSuccessful ? 0 : 1;
            }

            Database database = BaseManager.Database;
            Execute(database, "INSERT INTO Patient (FirstName, LastName, Sex) VALUES (@FirstName, @LastName, @Sex)", "Ann", "Lee", "F");
            // The new patient's ID is read back as the highest PatientID in the table.
            int patientId = Convert.ToInt32(Execute(database, "SELECT MAX(PatientID) FROM Patient"));
            // FileContent starts as an empty byte array; the chunks below write into it.
            Execute(database, "INSERT INTO Study (PatientID, Title, StudyDate, FileContent) VALUES (@PatientID, @Title, @StudyDate, @FileContent)",
                patientId, "Upper jaw", DateTime.Today, new byte[0]);
            int studyId = Convert.ToInt32(Execute(database, "SELECT MAX(StudyID) FROM Study"));

            var blobs = new BlobManager();
            byte[] first = Encoding.ASCII.GetBytes("CT study "), second = Encoding.ASCII.GetBytes("file");
            blobs.UpdateChunk(studyId, first, 0, first.Length);
            // first.Length is 9, so the second chunk is passed offset 9, right after "CT study ".
            blobs.UpdateChunk(studyId, second, first.Length, second.Length);
            Console.WriteLine("File content: {0} bytes, bytes 4-8: \"{1}\"", blobs.GetFileContentLength(studyId),
                Encoding.ASCII.GetString(blobs.GetChunk(studyId, 4, 5)));

            var studyTable = new StudyTable(database);
            // GetSelector supplies the column list that studyTable.Get reads from the returned
            // row.
            Study study = studyTable.Get(Read(database, "SELECT " + studyTable.GetSelector() + " FROM Study WHERE StudyID = @StudyID", studyId));
            // The Patient is attached by hand because only the Study row was read.
            study.Patient = new Patient { PatientID = patientId, FirstName = "Ann", LastName = "Lee", Sex = "F" };
            // TransferDate is nullable; when it is null, "no" is printed.
            Console.WriteLine("Study {0}: \"{1}\" of {2:d}, transferred: {3}", study.StudyID, study.Title, study.StudyDate, study.TransferDate?.ToString() ?? "no");

            var selection = new PatientSelection();
            // The selection holds a fake study for the same patient, followed by the stored study.
            selection.SelectedObject = new List<Study> { new Study { IsFake = true, Patient = study.Patient }, study };
            Console.WriteLine("Selected: {0} study of {1} ({2}), export enabled: {3}", selection.GetSelectedStudies().Count,
                selection.GetCurrentPatient().LastName, selection.GetCurrentPatient().SexDisplay, selection.IsExportEnabled);
            return 0;
        }

        /// <summary>Runs SQL with its values as parameters @A, @B, ... in the order they appear in it.</summary>
        private static object Execute(Database database, string sql, params object[] values)
        {
            // Each call opens and disposes its own connection and command. ExecuteScalar returns
            // the first column of the first row, which is null when there is no row.
            using (DbConnection connection = database.OpenConnection())
            using (DbCommand command = Command(connection, sql, values))
                return command.ExecuteScalar();
        }

        private static DataRow Read(Database database, string sql, params object[] values)
        {
            using (DbConnection connection = database.OpenConnection())
            using (DbCommand command = Command(connection, sql, values))
            using (DbDataReader reader = command.ExecuteReader())
            {
                var table = new DataTable();
                table.Load(reader);
                // Rows[0] throws if the query returned no rows.
                return table.Rows[0];
            }
        }

        private static DbCommand Command(DbConnection connection, string sql, object[] values)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            // Parameter names are collected in order of appearance, so values[i] binds to the i-th
            // name. For the Study insert, @PatientID, @Title, @StudyDate and @FileContent get
            // patientId, "Upper jaw", today's date and the empty array. A repeated name is counted
            // again. More values than names throws IndexOutOfRangeException.
            string[] names = Regex.Matches(sql, @"@\w+").Cast<Match>().Select(m => m.Value).ToArray();
            for (int i = 0; i < values.Length; i++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = names[i];
                parameter.Value = values[i];
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}
