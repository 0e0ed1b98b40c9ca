using System;
using System.Diagnostics;
using System.IO;
using Quavinia.Data;
using Xunit;

namespace Tests.Data
{
    /// <summary>
    /// A PostgreSQL server on 127.0.0.1:5433 behind the SQL Server stand-in: reused when one answers,
    /// else started by the README example's postgres.sh and stopped again at the end.
    /// </summary>
    public sealed class PostgresFixture : IDisposable
    {
        public const int Port = 5433;
        private readonly bool _started;

        public PostgresFixture()
        {
            if (Run("pg_isready", $"-h 127.0.0.1 -p {Port}") == 0) return;
            Check(Script("start"), "starting PostgreSQL");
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
            if (_started) Script("stop");
        }

        private static int Script(string verb) =>
            Run("bash", $"\"{Path.Combine(Path.GetDirectoryName(typeof(PostgresFixture).Assembly.Location), "../../../examples/DataExample/postgres.sh")}\" {verb}");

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
