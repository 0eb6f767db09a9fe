using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace TT
{
    /// <summary>
    /// Installs the bootstrap components after TT has closed. UpdateServiceManager starts it from
    /// TempPath\BootStrap with TempPath as its argument; TempPath\XmlFiles\BootStrap.xml lists the
    /// components and their cabinets wait in TempPath\Download. It waits until TT has exited, since
    /// the files TT holds cannot be replaced before, and then replaces the client list as
    /// AUManager does after other installs.
    /// </summary>
    static class Program
    {
        const string PROCESS_TRAINER = "TT";

        static void Main(string[] args)
        {
            // The path comes unquoted, so a space in it splits it into several arguments.
            string tempPath = string.Join(" ", args);
            foreach (Process trainer in Process.GetProcessesByName(PROCESS_TRAINER))
            {
                trainer.WaitForExit();
            }

            List<XElement> components = XElement.Load(Path.Combine(tempPath, Path.Combine(UpdateManager.DIR_XML, UpdateManager.FILE_BOOTSTRAPXML))).Elements("Component").ToList();
            if (components.Count == 0)
            {
                return;
            }

            UpdateManager manager = new UpdateManager();
            manager.ChangePath((string)components[0].Attribute("ApplicationPath"));
            List<UnpackInfo> cabs = components.Select(c => new UnpackInfo()
            {
                Filename = (string)c.Attribute("FileName"),
                FullFilename = Path.Combine(tempPath, Path.Combine(UpdateManager.DIR_DOWNLOAD, (string)c.Attribute("FileName"))),
                DestinationPath = string.Compare((string)c.Attribute("ClientLocation"), UpdateManager.FILETYPE_ROOT, true) == 0
                    ? manager.ApplicationPath : (string)c.Attribute("ClientLocation"),
                Action = (string)c.Attribute("Action")
            }).ToList();

            ManualResetEvent done = new ManualResetEvent(false);
            manager.UpdateComplete += (sender, e) => done.Set();
            manager.GetTheUpdates(cabs);
            done.WaitOne();
            manager.ReplaceClientList();

            manager.TempPath = tempPath;
            manager.DeleteTempFiles();
        }
    }
}
