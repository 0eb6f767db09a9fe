/*
 * Round-trip and failure tests for the cabinet code: CABer packs a folder into one file and
 * DeCABer unpacks it, each run on a BackgroundWorker through Run, which blocks until the work ends
 * and returns the last progress report. Each test works in its own temporary root, which Dispose
 * deletes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using TT;
using Xunit;

namespace TT.Tests
{
    public class CabTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own Guid-named folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "cabtests_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Runs work on a BackgroundWorker, as the program does, and hands back the last progress
        /// reported.
        /// </summary>
        internal static ProgressUpdateEventArgs Run(Action<BackgroundWorker, DoWorkEventArgs> work)
        {
            ProgressUpdateEventArgs last = null;
            Exception error = null;
            var worker = new BackgroundWorker() { WorkerReportsProgress = true };
            var done = new System.Threading.ManualResetEvent(false);
            // The worker is passed in so the work can call ReportProgress on it, and each report's
            // UserState replaces last.
            worker.DoWork += (s, e) => work(worker, e);
            worker.ProgressChanged += (s, e) => last = (ProgressUpdateEventArgs)e.UserState;
            worker.RunWorkerCompleted += (s, e) => { error = e.Error; done.Set(); };
            worker.RunWorkerAsync();
            // RunWorkerAsync returns at once, so the event set in RunWorkerCompleted is what holds
            // the test until the work has ended.
            done.WaitOne();
            // An exception thrown inside the work only arrives as e.Error, so it is rethrown here
            // to fail the caller; last stays null if nothing was reported.
            if (error != null) throw error;
            return last;
        }

        [Fact]
        public void PacksAndUnpacksATree()
        {
            string source = Path.Combine(root, "src");
            Directory.CreateDirectory(Path.Combine(source, "Code", "Empty"));
            // 4000 lines of 24 characters give 96,000 characters, and the 70,000 random bytes from
            // a fixed seed repeat on every run; both files are larger than a 32 KB cabinet data
            // block.
            var text = string.Concat(Enumerable.Repeat("public class Lesson { }\n", 4000));
            File.WriteAllText(Path.Combine(source, "Code", "Lesson.cs"), text);
            var jpg = new byte[70000];
            new Random(1).NextBytes(jpg);
            File.WriteAllBytes(Path.Combine(source, "preview.jpg"), jpg);
            string cab = Path.Combine(root, "session.tts");

            var caber = new CABer() { SourceRootPath = source };
            Assert.Equal(100, Run((w, e) => caber.CAB(w, e, cab, true)).PercentComplete);
            // After packing, no placeholder file may remain in the empty source folder; after
            // unpacking, that folder must exist and stay empty.
            Assert.False(File.Exists(Path.Combine(source, "Code", "Empty", CABer.emptyFolderPlacholderName)));

            string dest = Path.Combine(root, "dest");
            var decaber = new DeCABer() { CABFullFileName = cab };
            var last = Run((w, e) => decaber.DeCABWhole(w, e, dest, true));

            Assert.Equal(100, last.PercentComplete);
            Assert.Equal(FileProgress.UnpackingFile, last.ProgressMode);
            Assert.Equal(text, File.ReadAllText(Path.Combine(dest, "Code", "Lesson.cs")));
            Assert.Equal(jpg, File.ReadAllBytes(Path.Combine(dest, "preview.jpg")));
            Assert.True(Directory.Exists(Path.Combine(dest, "Code", "Empty")));
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(dest, "Code", "Empty")));
        }

        /// <summary>
        /// data/window.cab holds one file in two MSZIP blocks, the second of which refers back
        /// into the first, as cabinets from other tools may.
        /// </summary>
        [Fact]
        public void UnpacksMsZipBlocksThatReferToTheBlockBefore()
        {
            string dest = Path.Combine(root, "window");
            var decaber = new DeCABer() { CABFullFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "window.cab") };
            Run((w, e) => decaber.DeCABWhole(w, e, dest, true));
            // The expected text is rebuilt in code: 2000 lines that repeat every 500, cut to their
            // first 50,000 characters.
            string expected = string.Concat(Enumerable.Range(0, 2000).Select(i => $"Line {i % 500}: the quick brown fox jumps over the lazy dog\n")).Substring(0, 50000);
            Assert.Equal(expected, File.ReadAllText(Path.Combine(dest, "lesson.txt")));
        }

        [Fact]
        public void ReportsAMissingSourceAndAnUnwritableCabinet()
        {
            string missing = Path.Combine(root, "missing");
            var caber = new CABer();
            var notFound = Assert.Throws<DirectoryNotFoundException>(() => caber.SourceRootPath = missing);
            Assert.Contains(missing, notFound.Message);

            Directory.CreateDirectory(root);
            File.WriteAllText(Path.Combine(root, "a.txt"), "a");
            caber.SourceRootPath = root;
            // The cabinet path sits under folders that do not exist; the failure comes back from
            // the worker through Run and must carry the underlying exception.
            var failure = Assert.Throws<IOException>(() => Run((w, e) => caber.CAB(w, e, Path.Combine(root, "no", "such", "x.cab"), false)));
            Assert.NotNull(failure.InnerException);
        }
    }
}
