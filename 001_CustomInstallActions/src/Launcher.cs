/*
 * Starts the installed executable after installation, but only when the installer passes both a
 * launch flag and a target directory and the flag is set. The constructor hooks AfterInstall, so
 * nothing runs until the install step completes.
 */
using System.ComponentModel;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Configuration.Install;

/// <summary>
/// Launches the newly installed Total Teacher, if the launch checkbox is ticked.
/// </summary>
namespace CustomInstallActions
{
    [RunInstaller(true)]
    public class Launcher : Installer
    {
        private const string PARAM_LAUNCHWHENDONE = "LAUNCHWHENDONE";
        private const string PARAM_TARGETDIR = "TARGETDIR";

        /// <summary>
        /// Any launch flag value other than exactly "1", such as "0", leaves launching off.
        /// </summary>
        private const string CHECKED_VALUE = "1";

        private const string EXECUTABLE_NAME = "TT.exe";

        public Launcher()
        {
            AfterInstall += new InstallEventHandler(Launcher_AfterInstall);
        }

        private void Launcher_AfterInstall(object sender, InstallEventArgs e)
        {
            // If either parameter is absent, the handler returns without doing anything.
            if (Context.Parameters.ContainsKey(PARAM_LAUNCHWHENDONE) &&
                Context.Parameters.ContainsKey(PARAM_TARGETDIR)) 
            {
                string targetDir = Context.Parameters[PARAM_TARGETDIR];
                bool launchWhenDone = Context.Parameters[PARAM_LAUNCHWHENDONE] == CHECKED_VALUE;

                if (launchWhenDone)
                {
                    System.Diagnostics.Process p = new System.Diagnostics.Process();
                    // The name carries no path; the working directory is set to the target
                    // directory supplied by the installer.
                    p.StartInfo.FileName = EXECUTABLE_NAME;
                    p.StartInfo.WorkingDirectory = targetDir;
                    p.Start();
                }
            }
        }

    }
}
