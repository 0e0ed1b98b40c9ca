using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Quavinia.Data;
using Xunit;

namespace Tests.Data
{
    /// <summary>
    /// A PostgreSQL server on 127.0.0.1:5433 behind the SQL Server stand-in: reused when one answers,
    /// else a cluster of the tests' own in /tmp, started here (as the postgres user when run as root)
    /// and stopped again at the end.
    /// </summary>
    public sealed class PostgresFixture : IDisposable
    {
        public const int Port = 5433;
        private readonly string _dataDir = "/tmp/quavinia-tests-pg";
        private readonly bool _started;

        public PostgresFixture()
        {
            if (Run("pg_isready", $"-h 127.0.0.1 -p {Port}") == 0) return;
            string bin = Directory.GetDirectories("/usr/lib/postgresql").OrderBy(d => d).Last() + "/bin/";
            if (!File.Exists(Path.Combine(_dataDir, "PG_VERSION")))
            {
                Directory.CreateDirectory(_dataDir);
                if (IsRoot) Run("chown", "postgres " + _dataDir);
                Check(AsServerUser(bin + "initdb", $"-A trust -U postgres -D {_dataDir}"), "initdb");
            }
            Check(AsServerUser(bin + "pg_ctl", $"-D {_dataDir} -l {_dataDir}/log -w -o \"-p {Port} -c listen_addresses=127.0.0.1 -k {_dataDir}\" start"), "pg_ctl start");
            _started = true;
        }

        /// <summary>A fresh empty database of that name; its Database object speaks to it as SQL Server.</summary>
        public Database CreateDatabase(string name)
        {
            using (var connection = Connect("postgres").OpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = $"DROP DATABASE IF EXISTS {name}";
                command.ExecuteNonQuery();
                command.CommandText = $"CREATE DATABASE {name}";
                command.ExecuteNonQuery();
            }
            return Connect(name);
        }

        /// <summary>The study tables, made by the README example's upgrade from version 1.0.</summary>
        public Database StudyDatabase => _studyDatabase ?? (_studyDatabase = Upgraded("quavinia_jobs"));
        private Database _studyDatabase;

        private Database Upgraded(string name)
        {
            Database database = CreateDatabase(name);
            Check(RunExample("upgrade", name, "1.0"), "upgrade");
            return database;
        }

        /// <summary>Runs the README example (its own entry assembly) on database name; returns its exit code.</summary>
        public static int RunExample(string verb, string name, string version = "") =>
            Run("mono", $"\"{Path.Combine(Path.GetDirectoryName(typeof(PostgresFixture).Assembly.Location), "DataExample.exe")}\" {verb} \"{ConnectionString(name)}\" {version}");

        public static string ConnectionString(string name) =>
            $"Provider=SQLOLEDB;Data Source=127.0.0.1,{Port};Initial Catalog={name};User ID=postgres";

        public static Database Connect(string name) => new Database(ConnectionString(name));

        public void Dispose()
        {
            if (_started) AsServerUser(Directory.GetDirectories("/usr/lib/postgresql").OrderBy(d => d).Last() + "/bin/pg_ctl", $"-D {_dataDir} -m fast -w stop");
        }

        private static bool IsRoot => Environment.UserName == "root";

        private static int AsServerUser(string file, string args) =>
            IsRoot ? Run("runuser", $"-u postgres -- {file} {args}") : Run(file, args);

        private static void Check(int exitCode, string what)
        {
            if (exitCode != 0) throw new InvalidOperationException(what + " failed: " + exitCode);
        }

        public static int Run(string file, string args)
        {
            var info = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(info))
            {
                process.StandardOutput.ReadToEnd();
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }

    [CollectionDefinition("Postgres")]
    public class PostgresCollection : ICollectionFixture<PostgresFixture> { }
}
