/*
 * Drives the service from outside: each test puts study files on the SFTP store with AddStudy,
 * calls GetStudy or OrderStudies through the WCF client, and polls with Until until the file
 * appears in Studies or the reply changes. Retries are seen through the dispatcher stub's log via
 * DispatcherCalls, and failures are caused by moving a remote file away or rewriting the
 * dispatcher's data file, then undoing it. Every test shares one FetcherServers through xUnit's
 * class fixture, so each one uses file names, ids and scanners of its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MelsaTia.StudyViewerService.Model;
using Xunit;

namespace Tests.Fetcher
{
    /// <summary>The fetcher service's jobs, through its WCF endpoint, as started by mono-service.</summary>
    public class FetcherTests : IClassFixture<FetcherServers>
    {
        /// <summary>
        /// Created once for the class and disposed after its last test, so the servers keep the
        /// state earlier tests left.
        /// </summary>
        readonly FetcherServers _servers;

        public FetcherTests(FetcherServers servers)
        {
            _servers = servers;
        }

        /// <summary>
        /// Seeding with size gives the same bytes for the same size and different bytes for
        /// different sizes, which the byte-for-byte checks rely on.
        /// </summary>
        static byte[] Content(int size)
        {
            byte[] bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            return bytes;
        }

        [Fact]
        public void GetStudyDownloadsAStudyThatIsNotLocal()
        {
            byte[] content = Content(300000);
            Guid id = _servers.AddStudy("remote.std", content);
            StudyInfo ask = new StudyInfo { StudyId = id, Name = "remote.std" };
            // The first answer comes before any download has finished, since the file exists only
            // on the storage server.
            Assert.False(_servers.Client.GetStudy(ask).IsAvailable);

            StudyInfo answer = null;
            // The reply is kept from inside the lambda so its LocalPath can be checked once it is
            // available.
            Assert.True(FetcherServers.Until(() => (answer = _servers.Client.GetStudy(ask)).IsAvailable, 30));
            Assert.Equal(Path.Combine(_servers.Studies, "remote.std"), answer.LocalPath);
            Assert.Equal(content, File.ReadAllBytes(answer.LocalPath));

            // A file written straight into Studies is reported available at once, even under an id
            // the dispatcher never heard of.
            File.WriteAllBytes(Path.Combine(_servers.Studies, "local.std"), Content(10));
            answer = _servers.Client.GetStudy(new StudyInfo { StudyId = Guid.NewGuid(), Name = "local.std" });
            Assert.True(answer.IsAvailable);
            Assert.Equal(Path.Combine(_servers.Studies, "local.std"), answer.LocalPath);
        }

        [Fact]
        public void RepliesCarryTheScannerFolderTheDispatcherGaveForThatStudy()
        {
            foreach (Guid scanner in new[] { Guid.NewGuid(), Guid.NewGuid() })
            {
                // Passing the scanner puts the file in that scanner's own folder and names that
                // scanner on the dispatcher's line.
                StudyInfo ask = new StudyInfo { StudyId = _servers.AddStudy(scanner + ".std", Content(300000), scanner), Name = scanner + ".std" };
                StudyInfo answer = null;
                // Transferring and Transferred replies come after the dispatcher's answer for the study.
                Assert.True(FetcherServers.Until(() => (answer = _servers.Client.GetStudy(ask)).TransferStatus >= peTransferStatus.Transferring, 30));
                // Each pass expects its own scanner, not the fixture's default or the other
                // pass's.
                Assert.Equal(scanner, answer.ScannerID);
            }
        }

        [Fact]
        public void OrderStudiesBringsEachIntoStudies()
        {
            byte[] first = Content(200000), second = Content(100000);
            // The call returns without a reply per study, so the test waits for both files to
            // appear.
            _servers.Client.OrderStudies(new List<StudyInfo>
            {
                new StudyInfo { StudyId = _servers.AddStudy("first.std", first), Name = "first.std" },
                new StudyInfo { StudyId = _servers.AddStudy("second.std", second), Name = "second.std" },
            });
            string a = Path.Combine(_servers.Studies, "first.std"), b = Path.Combine(_servers.Studies, "second.std");
            Assert.True(FetcherServers.Until(() => File.Exists(a) && File.Exists(b), 30));
            Assert.Equal(first, File.ReadAllBytes(a));
            Assert.Equal(second, File.ReadAllBytes(b));
        }

        [Fact]
        public void FailedDownloadIsRetriedOnceTheFileIsThere()
        {
            byte[] content = Content(5000);
            Guid scanner = Guid.NewGuid();
            // A scanner of its own keeps the moved file from affecting any other study.
            StudyInfo ask = new StudyInfo { StudyId = _servers.AddStudy("late.std", content, scanner), Name = "late.std" };
            string remote = Path.Combine(_servers.Root, "srv", scanner.ToString(), "late.std");
            // The dispatcher still knows the study, but the SFTP download fails while the file is
            // renamed.
            File.Move(remote, remote + ".away");
            Assert.False(_servers.Client.GetStudy(ask).IsAvailable);
            // A failed download goes back to the queue and is asked for again.
            Assert.True(FetcherServers.Until(() => _servers.DispatcherCalls(ask.StudyId) > 1, 10));
            File.Move(remote + ".away", remote);
            Assert.True(FetcherServers.Until(() => _servers.Client.GetStudy(ask).IsAvailable, 30));
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(_servers.Studies, "late.std")));
        }

        [Fact]
        public void StudyWhoseServerRefusesTheLoginIsRetriedOnceItLetsIn()
        {
            byte[] content = Content(5000);
            Guid scanner = Guid.NewGuid();
            StudyInfo ask = new StudyInfo { StudyId = _servers.AddStudy("refused.std", content, scanner), Name = "refused.std" };
            // The study's storage line names a wrong password, so the connect in StudyDownload's constructor fails.
            string data = Path.Combine(_servers.Root, "dispatcher.txt");
            // The original content, put back later so the retry can log in.
            string right = File.ReadAllText(data);
            File.WriteAllText(data, right.Replace(" test " + scanner, " refusing " + scanner) + right.Split('\n')[0].Replace(" test ", " refusing ").Replace(" studystore studystore ", " studystore wrong ") + "\n");
            Assert.False(_servers.Client.GetStudy(ask).IsAvailable);
            Assert.True(FetcherServers.Until(() => _servers.DispatcherCalls(ask.StudyId) > 1, 10));
            File.WriteAllText(data, right);
            Assert.True(FetcherServers.Until(() => _servers.Client.GetStudy(ask).IsAvailable, 30));
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(_servers.Studies, "refused.std")));
        }

        [Fact]
        public void UnknownStudyStaysUnavailableWithoutSpinningTheQueue()
        {
            // The dispatcher's data file has no line for this id.
            StudyInfo unknown = new StudyInfo { StudyId = Guid.NewGuid(), Name = "unknown.std" };
            Assert.False(_servers.Client.GetStudy(unknown).IsAvailable);
            Assert.True(FetcherServers.Until(() => _servers.DispatcherCalls(unknown.StudyId) > 0, 10));
            // After 1.5 s, one to three lookups show the queue did not ask for the unknown study
            // in a tight loop.
            Thread.Sleep(1500);
            StudyInfo answer = _servers.Client.GetStudy(unknown);
            Assert.False(answer.IsAvailable);
            Assert.InRange(_servers.DispatcherCalls(unknown.StudyId), 1, 3);

            // The queue goes on serving other studies, and a later pass asks for the unknown one again.
            StudyInfo known = new StudyInfo { StudyId = _servers.AddStudy("known.std", Content(1000)), Name = "known.std" };
            Assert.True(FetcherServers.Until(() => _servers.Client.GetStudy(known).IsAvailable, 30));
            Assert.True(_servers.DispatcherCalls(unknown.StudyId) > 1);
            Assert.False(_servers.Client.GetStudy(unknown).IsAvailable);
        }
    }
}
