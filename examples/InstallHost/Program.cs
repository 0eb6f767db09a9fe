using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

/// <summary>
/// Does Windows Installer's part for the custom actions, and no more: every [RunInstaller(true)]
/// installer in CustomInstallActions.dll gets the arguments (/TARGETDIR=... /LAUNCHWHENDONE=1) as
/// the parameters of its Context and is installed, so its AfterInstall handlers run.
///   mono InstallHost.exe /TARGETDIR=/opt/tt /LAUNCHWHENDONE=1
/// </summary>
public class InstallHost
{
    public static void Main(string[] args)
    {
        Assembly actions = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CustomInstallActions.dll"));
        foreach (Type type in actions.GetTypes().Where(t => t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller)))
        {
            Installer installer = (Installer)Activator.CreateInstance(type);
            installer.Context = new InstallContext();
            foreach (string[] parameter in args.Select(a => a.TrimStart('/').Split(new[] { '=' }, 2)))
            {
                installer.Context.Parameters[parameter[0]] = parameter.Length > 1 ? parameter[1] : String.Empty;
            }

            // Mono's Installer.Install raises no events; then the host raises AfterInstall itself,
            // as .NET's Install does once the install has run.
            Hashtable state = new Hashtable();
            bool afterInstallRaised = false;
            installer.AfterInstall += (sender, e) => afterInstallRaised = true;
            installer.Install(state);
            if (!afterInstallRaised)
            {
                typeof(Installer).GetMethod("OnAfterInstall", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(installer, new object[] { state });
            }
        }
    }
}
