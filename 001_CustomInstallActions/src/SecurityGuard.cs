/*
 * After installation, gives the built-in Users group modify rights on the target directory named
 * by the installer, inherited by its subfolders and files. The handler acts only when that
 * parameter is present and the current process holds the Administrator role. Errors while changing
 * the access list are caught and ignored, so they do not fail the install.
 */
using System.IO;
using System.ComponentModel;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Configuration.Install;

/// <summary>
/// Grants the BUILTIN\Users account modify rights on the application directory, which the
/// update install, run as the signed-in user, writes to.
/// </summary>
namespace CustomInstallActions
{
    [RunInstaller(true)]
    public class SecurityGuard : Installer
    {
        private const string PARAM_TARGETDIR = "TARGETDIR";

        /// <summary>
        /// Created by InitializeComponent and released in Dispose; nothing is added to it in the
        /// code shown.
        /// </summary>
        private IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }

        public SecurityGuard()
        {
            InitializeComponent();

            AfterInstall += new InstallEventHandler(SecurityGuard_AfterInstall);
        }

        private void SecurityGuard_AfterInstall(object sender, InstallEventArgs e)
        {
            if (Context.Parameters.ContainsKey(PARAM_TARGETDIR)) 
            {
                string targetDir = Context.Parameters[PARAM_TARGETDIR];
                // Without the Administrator role the access list is left untouched.
                if (IAmAdmin())
                {
                    try
                    {
                        // Builtin Users group
                        SecurityIdentifier userAccount = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                        // Modify covers reading, writing, executing and deleting, but not changing
                        // permissions or taking ownership.
                        AddFileSecurity(targetDir, userAccount, FileSystemRights.Modify, AccessControlType.Allow);
                    }
                    catch
                    {
                    }
                }
            }
        }

        bool IAmAdmin()
        {
            WindowsIdentity user = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(user);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }


        //Adds an ACL entry on the specified directory for the specified account  
        public void AddFileSecurity(string filepath, SecurityIdentifier userAccount, FileSystemRights rights, AccessControlType controlType)
        {
            // Get a DirectorySecurity object that represents the current security settings.
            DirectorySecurity dSecurity = new DirectorySecurity(filepath, AccessControlSections.Access);
            
            // ContainerInherit with ObjectInherit and no propagation flags makes the rule apply to
            // the directory itself, its subdirectories and its files.
            dSecurity.AddAccessRule(
                new FileSystemAccessRule(userAccount, rights, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, controlType));
            // The new rule joins the existing access rules read above, and the whole set is
            // written back; nothing changes on disk until this call.
            Directory.SetAccessControl(filepath, dSecurity);
        }

    }

}
