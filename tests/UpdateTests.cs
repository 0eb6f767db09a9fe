/*
 * Drives the update path on real files. Cab packs throwaway trees into cabinets in a download
 * folder, and UpdateManager installs them according to each action and keeps the client list. The
 * BootStrapUtility program is called through reflection, and the MRU list is checked for order,
 * eviction and XML round-trip. Each test starts with the preferences folder deleted, so client
 * lists are made fresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using TT;
using Xunit;

namespace TT.Tests
{
    /// <summary>
    /// These tests use the preferences folder under HOME, which the test run points at a
    /// temporary folder; the collection keeps them from running side by side.
    /// </summary>
    [Collection("Preferences folder")]
    public class UpdateTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "updatetests_" + Guid.NewGuid().ToString("N"));

        public UpdateTests()
        {
            Directory.CreateDirectory(root);
            if (Directory.Exists(UserProfileManager.TTPrefsFolder))
            {
                Directory.Delete(UserProfileManager.TTPrefsFolder, true);
            }
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// files is read in pairs, path then text; for example "Docs/guide.txt", "guide" makes a
        /// subfolder Docs holding guide.txt.
        /// </summary>
        private string Cab(string name, params string[] files)
        {
            string source = Path.Combine(root, "source_" + name);
            for (int i = 0; i < files.Length; i += 2)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(source, files[i])));
                File.WriteAllText(Path.Combine(source, files[i]), files[i + 1]);
            }
            // Cabinets go into the download folder under a root whose name holds a space, and the
            // tests later check that this folder is emptied or removed.
            string cab = Path.Combine(root, "up date", UpdateManager.DIR_DOWNLOAD, name);
            Directory.CreateDirectory(Path.GetDirectoryName(cab));
            var caber = new CABer() { SourceRootPath = source };
            CabTests.Run((w, e) => caber.CAB(w, e, cab, false));
            return cab;
        }

        private static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        [Fact]
        public async Task InstallsEachActionAsItsRulesSay()
        {
            string app = Path.Combine(root, "app");
            Write(Path.Combine(app, "readme.txt"), "old");
            Write(Path.Combine(app, "Release", "old.dll"), "old");
            Write(Path.Combine(app, "Release", "sub", "older.dll"), "old");
            Write(Path.Combine(app, "Db1", "Data.mdf"), "user data");
            // Relative DestinationPath values resolve under the folder given to ChangePath, while
            // Core's absolute path is used as given; the actions cover existing and missing
            // folders and files.
            var cabs = new List<UnpackInfo>()
            {
                new UnpackInfo() { Filename = "Other.cab", FullFilename = Cab("Other.cab", "new.dll", "new"), DestinationPath = "Other", Action = UpdateManager.ACTION_CAB_REPLACEDIRECTORY },
                new UnpackInfo() { Filename = "Core.cab", FullFilename = Cab("Core.cab", "readme.txt", "new"), DestinationPath = app, Action = "CABUnpack" },
                new UnpackInfo() { Filename = "Lib.cab", FullFilename = Cab("Lib.cab", "new.dll", "new"), DestinationPath = "Release", Action = UpdateManager.ACTION_CAB_REPLACEDIRECTORY },
                new UnpackInfo() { Filename = "Guide.cab", FullFilename = Cab("Guide.cab", "guide.txt", "guide"), DestinationPath = "Docs", Action = UpdateManager.ACTION_REPLACEFILE },
                new UnpackInfo() { Filename = "Data.cab", FullFilename = Cab("Data.cab", "Data.mdf", "shipped"), DestinationPath = "Db1", Action = UpdateManager.ACTION_DONTOVERWRITE },
                new UnpackInfo() { Filename = "Fresh.cab", FullFilename = Cab("Fresh.cab", "Fresh.mdf", "shipped"), DestinationPath = "Db2", Action = UpdateManager.ACTION_DONTOVERWRITE },
            };

            var manager = new UpdateManager();
            manager.ChangePath(app);
            int progress = 0;
            var complete = new ManualResetEvent(false);
            // Progress events can arrive on another thread, hence Interlocked.
            manager.UnpackProgressChanged += (s, e) => Interlocked.Increment(ref progress);
            manager.UpdateComplete += (s, e) => complete.Set();
            await Task.Run(() => manager.GetTheUpdates(cabs));
            // Completion is signalled by UpdateComplete, with the wait capped at 30 seconds so a
            // missing event fails the test instead of hanging it.
            Assert.True(complete.WaitOne(30000));

            Assert.Equal("new", File.ReadAllText(Path.Combine(app, "readme.txt")));
            // ReplaceDirectory leaves Release holding only new.dll: old.dll and the sub folder
            // with older.dll are gone.
            Assert.Equal(new[] { Path.Combine(app, "Release", "new.dll") }, Directory.GetFileSystemEntries(Path.Combine(app, "Release")));
            // ReplaceFile puts the cabinet itself into Docs, unopened.
            Assert.True(File.Exists(Path.Combine(app, "Docs", "Guide.cab")));
            // DontOverwrite keeps the existing Data.mdf but writes Fresh.mdf where none existed.
            Assert.Equal("user data", File.ReadAllText(Path.Combine(app, "Db1", "Data.mdf")));
            Assert.Equal("shipped", File.ReadAllText(Path.Combine(app, "Db2", "Fresh.mdf")));
            // ReplaceDirectory aimed at a folder that did not exist leaves it absent.
            Assert.False(Directory.Exists(Path.Combine(app, "Other")));
            Assert.True(progress > 0);
            Assert.Empty(Directory.GetFiles(Path.Combine(root, "up date", UpdateManager.DIR_DOWNLOAD)));
        }

        [Fact]
        public async Task BootStrapUtilityInstallsTheListedCabinetsReplacesTheClientListAndRemovesTheTemporaryFiles()
        {
            string app = Path.Combine(root, "app");
            string temp = Path.Combine(root, "up date");
            string clientList = Path.Combine(UserProfileManager.TTPrefsFolder, UpdateManager.DIR_TEMP, UpdateManager.FILE_CLIENTLIST);
            Directory.CreateDirectory(Path.GetDirectoryName(clientList));
            new FileManager().NewClientList(new List<ClientComponent>() { new ClientComponent() { Name = "Core", VersionNo = "1.0.0.1" } }, clientList);
            Cab("Core.cab", "readme.txt", "new", "Docs/guide.txt", "guide");
            Directory.CreateDirectory(Path.Combine(temp, UpdateManager.DIR_XML));
            // The bootstrap XML names the cabinet, the application folder, the action and the root
            // client location.
            new XElement("Components", new XElement("Component",
                new XAttribute("ApplicationPath", app), new XAttribute("Action", "CABUnpack"),
                new XAttribute("ClientLocation", UpdateManager.FILETYPE_ROOT), new XAttribute("FileName", "Core.cab")))
                .Save(Path.Combine(temp, UpdateManager.DIR_XML, UpdateManager.FILE_BOOTSTRAPXML));

            // Main is static and non-public, so it is found and invoked through reflection, on a
            // worker thread.
            Type program = Type.GetType("TT.Program, BootStrapUtility", true);
            // temp.Split(' ') breaks the folder at its space, as an unquoted command line would,
            // so Main receives it as two arguments.
            await Task.Run(() => program.GetMethod("Main", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                .Invoke(null, new object[] { temp.Split(' ') }));

            Assert.Equal("new", File.ReadAllText(Path.Combine(app, "readme.txt")));
            Assert.Equal("guide", File.ReadAllText(Path.Combine(app, "Docs", "guide.txt")));
            Assert.False(Directory.Exists(Path.Combine(temp, UpdateManager.DIR_DOWNLOAD)));
            Assert.False(Directory.Exists(Path.Combine(temp, UpdateManager.DIR_XML)));
            // The temp copy must also be gone, and the download and XML folders are removed as
            // well.
            Assert.Equal("1.0.0.1", Assert.Single(new FileManager().CreateFileList(Path.Combine(UserProfileManager.TTPrefsFolder, UpdateManager.FILE_CLIENTLIST))).VersionNo);
            Assert.False(File.Exists(clientList));
        }

        [Fact]
        public void ClientListIsCreatedWhenMissingAndReadBack()
        {
            var manager = new UpdateManager();
            manager.ChangePath(root);
            // With no list on disk, ChangePath creates one holding a single entry, FILE_TRAINER at
            // VERSION_DEFAULT.
            var created = Assert.Single(manager.ClientList);
            Assert.Equal(UpdateManager.FILE_TRAINER, created.Name);
            Assert.Equal(UpdateManager.VERSION_DEFAULT, created.VersionNo);

            string path = Path.Combine(UserProfileManager.TTPrefsFolder, UpdateManager.FILE_CLIENTLIST);
            // Overwriting that list at the same path shows that a fresh manager reads what is on
            // disk rather than recreating it.
            new FileManager().NewClientList(new List<ClientComponent>() { new ClientComponent() { Name = "Authoring", VersionNo = "2.1.0.0" } }, path);
            var again = new UpdateManager();
            again.ChangePath(root);
            Assert.Equal("2.1.0.0", Assert.Single(again.ClientList).VersionNo);
        }

        [Fact]
        public void RecentFilesKeepTheNewestFirstAndSurviveSerialization()
        {
            var mru = new MRU<string, RecentFile>() { MaxCapacity = 2 };
            var purged = new List<string>();
            mru.PurgedFromCache += (s, e) => purged.Add(e.Key);
            mru.Add("a.ttml", new RecentFile("A", "first", "a.ttml"));
            mru.Add("b.ttml", new RecentFile("B", "second", "b.ttml"));
            // Reading a.ttml through the indexer makes it the newest, so adding c.ttml beyond the
            // capacity of 2 evicts b.ttml, not a.ttml.
            Assert.Equal("A", mru["a.ttml"].Content);
            mru.Add("c.ttml", new RecentFile("C", "third", "c.ttml"));
            Assert.Equal(new[] { "b.ttml" }, purged);
            Assert.Equal(new[] { "c.ttml", "a.ttml" }, mru);
            // A purged key is no longer known, so removing it throws.
            Assert.Throws<ArgumentException>(() => mru.Remove("b.ttml"));

            var serializer = new XmlSerializer(typeof(MRU<string, RecentFile>));
            var text = new StringWriter();
            serializer.Serialize(text, mru);
            // The XML round trip keeps key order, MaxCapacity and the stored values.
            var read = (MRU<string, RecentFile>)serializer.Deserialize(new StringReader(text.ToString()));
            Assert.Equal(new[] { "c.ttml", "a.ttml" }, read);
            Assert.Equal(2, read.MaxCapacity);
            Assert.Equal("third", read["c.ttml"].Description);
        }
    }
}
