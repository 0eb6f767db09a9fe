/*
 * Runs the uninstaller and the install launcher as real programs against throwaway folders. Run
 * starts a child with its output captured and the stubs folder first on PATH. It can also move
 * HOME into the test root, and it fails the test on a nonzero exit code. The shared collection
 * keeps these tests from running at the same time as UpdateTests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace TT.Tests
{
    [Collection("Preferences folder")]
    public class InstallTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "installtests_" + Guid.NewGuid().ToString("N"));
        private static readonly string binaries = AppDomain.CurrentDomain.BaseDirectory;

        public InstallTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private static string Run(string fileName, string arguments, string workingDirectory, string home)
        {
            var start = new ProcessStartInfo(fileName, arguments) { WorkingDirectory = workingDirectory, UseShellExecute = false, RedirectStandardOutput = true };
            // The folder four levels above the output folder is put ahead of the existing PATH, so
            // commands the child starts by name are looked up there first.
            start.EnvironmentVariables["PATH"] = Path.GetFullPath(Path.Combine(binaries, "..", "..", "..", "..", "stubs")) + Path.PathSeparator + start.EnvironmentVariables["PATH"];
            // With HOME inside the test root, the child's TT folder under home is the one the test
            // creates and later checks.
            if (home != null) start.EnvironmentVariables["HOME"] = home;
            using (Process process = Process.Start(start))
            {
                // All output is read before WaitForExit, so a child that fills the pipe is never
                // left blocked waiting for a reader.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        [Fact]
        public void UninstallerRemovesAuthoringCachedAssembliesAndPreferencesThenStartsMsiexec()
        {
            string install = Path.Combine(root, "install");
            string home = Path.Combine(root, "home");
            Directory.CreateDirectory(Path.Combine(install, "CachedAssemblies", "Telerik"));
            Directory.CreateDirectory(Path.Combine(home, "TT"));
            foreach (string file in new[] { "TTUninstaller.exe", "Common.dll", "CABUtils.dll" })
                File.Copy(Path.Combine(binaries, file), Path.Combine(install, file));
            File.WriteAllText(Path.Combine(install, "Authoring.dll"), "");
            File.WriteAllText(Path.Combine(install, "TT.exe"), "");
            File.WriteAllText(Path.Combine(install, "CachedAssemblies", "Telerik", "Grid.dll"), "");
            File.WriteAllText(Path.Combine(home, "TT", "Preferences.xml"), "");

            string output = Run("mono", "TTUninstaller.exe", install, home);

            Assert.Contains("msiexec /x {", output);
            Assert.False(File.Exists(Path.Combine(install, "Authoring.dll")));
            Assert.False(Directory.Exists(Path.Combine(install, "CachedAssemblies")));
            Assert.False(Directory.Exists(Path.Combine(home, "TT")));
            Assert.True(File.Exists(Path.Combine(install, "TT.exe")));
            // A second run, with everything already removed, must still exit with code 0.
            Run("mono", "TTUninstaller.exe", install, home);
        }

        [Fact]
        public void LauncherStartsTTOnlyWhenLaunchWhenDoneIsTicked()
        {
            string target = Path.Combine(root, "target");
            Directory.CreateDirectory(target);
            // A minimal TT.exe, compiled with mcs, whose only effect is to create a file named
            // launched in its working directory.
            File.WriteAllText(Path.Combine(root, "TT.cs"), "class TT { static void Main() { System.IO.File.WriteAllText(\"launched\", \"\"); } }");
            Run("mcs", "-out:" + Path.Combine(target, "TT.exe") + " " + Path.Combine(root, "TT.cs"), root, null);
            string mark = Path.Combine(target, "launched");
            string previous = Environment.CurrentDirectory;
            try
            {
                // The current directory is process-wide, so it is put back in finally for the
                // tests that follow.
                Environment.CurrentDirectory = target;
                InstallHost.Main(new[] { "/TARGETDIR=" + target, "/LAUNCHWHENDONE=0" });
                // An absence cannot be polled for, so a fixed two seconds is allowed before
                // checking that nothing started.
                Thread.Sleep(2000);
                Assert.False(File.Exists(mark));

                InstallHost.Main(new[] { "/TARGETDIR=" + target, "/LAUNCHWHENDONE=1" });
                // Polls up to 100 times at 100 ms each, so TT gets about ten seconds to write its
                // mark.
                for (int i = 0; i < 100 && !File.Exists(mark); i++) Thread.Sleep(100);
                Assert.True(File.Exists(mark));
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
        }
    }
}
