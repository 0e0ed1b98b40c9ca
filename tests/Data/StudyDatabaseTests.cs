/*
 * Runs the data layer against the shared PostgreSQL server. It covers the example program's
 * upgrade path on fresh databases, chunked blob reads and writes through BlobManager, and the
 * mapping of Study and Activity rows onto entities. Each test gets its databases from the fixture,
 * seeds or inspects them with parameterised SQL through the Sql helper, and checks the schema
 * through information_schema. The blob and entity tests share the fixture's study database, built
 * once by an upgrade from 1.0. BlobManager reaches that database through the static
 * BaseManager.Database, which each such test sets before creating a manager.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Quavinia.Common.Logic.Entity;
using Quavinia.Common.Logic.Entity.Tables;
using Quavinia.Common.Logic.Manager;
using Quavinia.Data;
using Xunit;

namespace Tests.Data
{
    /// <summary>
    /// Joins the Postgres collection, so xUnit builds one PostgresFixture for every class in it and
    /// runs their tests one at a time rather than in parallel.
    /// </summary>
    [Collection("Postgres")]
    public class StudyDatabaseTests
    {
        private readonly PostgresFixture _pg;

        public StudyDatabaseTests(PostgresFixture pg)
        {
            _pg = pg;
        }

        /// <summary>Runs SQL whose @names take the values in order of appearance; returns the first row, if any.</summary>
        private static DataRow Sql(Database database, string sql, params object[] values)
        {
            using (DbConnection connection = database.OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                // Parameter names come from the SQL text in order of appearance, and values bind
                // to them by position. Passing more values than there are @names fails at
                // names[i], and a name written twice takes two values.
                var names = System.Text.RegularExpressions.Regex.Matches(sql, @"@\w+").Cast<System.Text.RegularExpressions.Match>().ToList();
                for (int i = 0; i < values.Length; i++)
                {
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = names[i].Value;
                    // A null argument is sent as DBNull; this is how the entity test stores a null
                    // ParentStudyID and TransferDate.
                    parameter.Value = values[i] ?? DBNull.Value;
                    command.Parameters.Add(parameter);
                }
                var table = new DataTable();
                // The whole result is loaded into a table, so a statement with no result set, such
                // as an INSERT, returns null.
                using (DbDataReader reader = command.ExecuteReader()) table.Load(reader);
                return table.Rows.Count > 0 ? table.Rows[0] : null;
            }
        }

        /// <summary>
        /// PostgreSQL folds unquoted identifiers to lower case, so table and column names are
        /// looked up in lower case here.
        /// </summary>
        private static bool HasColumn(Database database, string table, string column) =>
            Convert.ToInt32(Sql(database, "SELECT count(*) FROM information_schema.columns WHERE table_name = @t AND column_name = @c", table, column)[0]) == 1;

        private static int Tables(Database database) =>
            Convert.ToInt32(Sql(database, "SELECT count(*) FROM information_schema.tables WHERE table_schema = 'public'")[0]);

        [Fact]
        public void UpgradeRunsTheScriptsOfEveryNewerVersionInOrder()
        {
            Database database = _pg.CreateDatabase("upgrade_new");
            // Exit code 0 means the example program's upgrade succeeded; the fixture runs it as a
            // separate process against this database.
            Assert.Equal(0, PostgresFixture.RunExample("upgrade", "upgrade_new", "1.0"));
            // 1.4 alters the Study table that 1.1 creates, so it ran after it.
            Assert.Equal(6, Tables(database));
            Assert.True(HasColumn(database, "study", "transferdate"));
        }

        [Fact]
        public void UpgradeStopsAtTheFirstFailingCommand()
        {
            Database database = _pg.CreateDatabase("upgrade_fail");
            // A table that the upgrade itself creates is made beforehand, so the upgrade is
            // expected to hit a failing command and exit with 1.
            Sql(database, "CREATE TABLE StudyFileTable (StudyFileId int)");
            Assert.Equal(1, PostgresFixture.RunExample("upgrade", "upgrade_fail", "1.0"));
            // Changes made before the failing command remain (Activity has UserName), while later
            // ones, such as Study's TransferDate, never ran.
            Assert.True(HasColumn(database, "activity", "username"));
            Assert.False(HasColumn(database, "study", "transferdate"));
        }

        [Fact]
        public void UpgradeLeavesADatabaseAtTheMinimumVersionAlone()
        {
            Database database = _pg.CreateDatabase("upgrade_current");
            // Starting from 1.4 nothing is applied, so the database keeps no tables; the blob test
            // later connects to it to make a write fail.
            Assert.Equal(0, PostgresFixture.RunExample("upgrade", "upgrade_current", "1.4"));
            Assert.Equal(0, Tables(database));
        }

        private int NewStudy(Database database, byte[] content)
        {
            Sql(database, "INSERT INTO Study (Title, FileContent) VALUES (@Title, @FileContent)", "blob", content);
            // MAX(StudyID) is the row just inserted only because tests in this collection never
            // run at the same time.
            return Convert.ToInt32(Sql(database, "SELECT MAX(StudyID) FROM Study")[0]);
        }

        [Fact]
        public void BlobChunksAreWrittenAtAnOffsetAndReadBack()
        {
            BaseManager.Database = _pg.StudyDatabase;
            int studyId = NewStudy(BaseManager.Database, new byte[0]);
            var blobs = new BlobManager();

            // UpdateChunk offsets are zero-based: abcdef at 0, then XY over cd gives abXYef, then
            // gh at 6 extends it to abXYefgh, 8 bytes in all.
            Assert.True(blobs.UpdateChunk(studyId, Encoding.ASCII.GetBytes("abcdef"), 0, 6).IsSuccessful);
            Assert.True(blobs.UpdateChunk(studyId, Encoding.ASCII.GetBytes("XY"), 2, 2).IsSuccessful);
            Assert.True(blobs.UpdateChunk(studyId, Encoding.ASCII.GetBytes("gh"), 6, 2).IsSuccessful);

            Assert.Equal(8L, blobs.GetFileContentLength(studyId));
            // GetChunk counts from 1: reading from 1 for 8 bytes returns everything, and reading
            // from 3 for 3 returns XYe.
            Assert.Equal("abXYefgh", Encoding.ASCII.GetString(blobs.GetChunk(studyId, 1, 8)));
            Assert.Equal("XYe", Encoding.ASCII.GetString(blobs.GetChunk(studyId, 3, 3)));
        }

        [Fact]
        public void BlobsOfAMissingStudyAreNoneAndAFailedWriteIsReported()
        {
            BaseManager.Database = _pg.StudyDatabase;
            var blobs = new BlobManager();
            // For a study that does not exist, the length is -1 and the chunk is null, with no
            // exception.
            Assert.Equal(-1L, blobs.GetFileContentLength(int.MaxValue));
            Assert.Null(blobs.GetChunk(int.MaxValue, 1, 4));

            // This database has no Study table, or may not exist yet, so the write fails; the
            // failure comes back in the result with its exception instead of being thrown.
            BaseManager.Database = PostgresFixture.Connect("upgrade_current");
            var result = new BlobManager().UpdateChunk(1, new byte[1], 0, 1);
            Assert.False(result.IsSuccessful);
            Assert.NotNull(result.Exception);
        }

        [Fact]
        public void StudyAndActivityRowsReadBackAsEntities()
        {
            Database database = _pg.StudyDatabase;
            var date = new DateTime(2020, 3, 4, 5, 6, 7);
            // Inserts one row with every column set and with ParentStudyID and TransferDate null;
            // the values follow the order of the @names.
            Sql(database, "INSERT INTO Study (PatientID, VisitID, ParentStudyID, StudyDate, FileName, FileType, Type, Title, CharacteristicFrame, Description, " +
                "OrderingDoctorID, ReferringDoctorID, AcquiredBy, Note, Status, StudyUniqueID, CreatedDate, ModifiedDate, TransferDate) VALUES " +
                "(@PatientID, @VisitID, @ParentStudyID, @StudyDate, @FileName, @FileType, @Type, @Title, @CharacteristicFrame, @Description, " +
                "@OrderingDoctorID, @ReferringDoctorID, @AcquiredBy, @Note, @Status, @StudyUniqueID, @CreatedDate, @ModifiedDate, @TransferDate)",
                3, 4, null, date, "a.std", 4, "CT", "Jaw", "12", "Upper", 5, 6, 7, "Dr's note", 1, "U-1", date.AddDays(1), date.AddDays(2), null);

            var studyTable = new StudyTable(database);
            Study study = studyTable.Get(Sql(database, "SELECT " + studyTable.GetSelector() + " FROM Study WHERE StudyUniqueID = 'U-1'"));
            // The expected mapping reads a null ParentStudyID back as 0, FileType 4 as
            // StudyType.Reconstructed and ReferringDoctorID into ReferringUserID, while a null
            // TransferDate stays null.
            Assert.Equal(new object[] { 3, 4, 0, date, "a.std", DICOMLib.StudyType.Reconstructed, "CT", "Jaw", "12", "Upper", 5, 6, 7, "Dr's note", 1, "U-1", date.AddDays(1), date.AddDays(2), null },
                new object[] { study.PatientID, study.VisitID, study.ParentStudyID, study.StudyDate, study.FileName, study.FileType, study.Type, study.Title, study.CharacteristicFrame,
                    study.Description, study.OrderingDoctorID, study.ReferringUserID, study.AcquiredBy, study.Note, study.Status, study.StudyUniqueID, study.CreatedDate, study.ModifiedDate, study.TransferDate });
            Assert.True(study.StudyID > 0);

            Sql(database, "INSERT INTO Activity (UserName, LastChecked) VALUES (@UserName, @LastChecked)", "ann", date);
            var activityTable = new ActivityTable(database);
            Activity activity = activityTable.Get(Sql(database, "SELECT " + activityTable.GetSelector() + " FROM Activity"));
            Assert.Equal(("ann", date), (activity.UserName, activity.LastChecked));
            Assert.True(activity.ActivityID > 0);
            // Get of a null row, which is what Sql returns when there are no rows, gives null.
            Assert.Null(activityTable.Get(null));
        }
    }
}
