// Stand-in for TT's update service, a server that cannot be had. It hosts Common.dll's IAutoUpdate
// contract with a streamed basicHttpBinding, as TT.exe.config's client endpoint expects, and serves
// the components that FOLDER/Components.xml lists, with their cabinets beside it:
//   UpdateService.exe FOLDER [ADDRESS]
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using TT.ServiceReference1;

namespace TT
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    class UpdateService : IAutoUpdate
    {
        public const string FILE_COMPONENTS = "Components.xml";
        public const string DEFAULT_ADDRESS = "http://localhost:8080/AutoUpdate.svc";

        private readonly string folder;

        public UpdateService(string folder)
        {
            this.folder = folder;
        }

        public bool GetServiceStatus()
        {
            return true;
        }

        /// <summary>
        /// The list is read again on every call, so the folder can be changed while the service runs.
        /// Each component's versions come newest first: TT installs and records Versions[0].
        /// </summary>
        public TrainerComponent[] CheckForUpdates()
        {
            return XElement.Load(Path.Combine(folder, FILE_COMPONENTS)).Elements("Component").Select(c => new TrainerComponent()
            {
                Name = (string)c.Attribute("Name"),
                Installer = (string)c.Attribute("Installer"),
                ClientLocation = (string)c.Attribute("ClientLocation"),
                Action = (string)c.Attribute("Action"),
                IsOptional = (bool?)c.Attribute("IsOptional") ?? false,
                Versions = c.Elements("Version").Select(v => new ComponentVersion()
                {
                    VersionNo = (string)v.Attribute("VersionNo"),
                    FileName = (string)v.Attribute("FileName")
                }).OrderByDescending(v => new Version(v.VersionNo)).ToArray()
            }).ToArray();
        }

        public UploadFileResponse UploadFile(RemoteFileInfo request)
        {
            throw new NotSupportedException();
        }

        public RemoteFileInfo DownloadFile(DownloadRequest request)
        {
            ComponentVersion version = CheckForUpdates().Where(c => c.Name == request.ComponentName)
                .SelectMany(c => c.Versions).First(v => v.VersionNo == request.VersionNo);
            FileStream stream = File.OpenRead(Path.Combine(folder, Path.GetFileName(version.FileName)));
            return new RemoteFileInfo(request.ComponentName, stream.Length, request.VersionNo, stream);
        }

        static void Main(string[] args)
        {
            var binding = new BasicHttpBinding() { TransferMode = TransferMode.Streamed, MaxReceivedMessageSize = int.MaxValue };
            using (var host = new ServiceHost(new UpdateService(Path.GetFullPath(args[0]))))
            {
                host.AddServiceEndpoint(typeof(IAutoUpdate), binding, args.Length > 1 ? args[1] : DEFAULT_ADDRESS);
                host.Open();
                Console.WriteLine("Serving {0} at {1}; Ctrl+C stops.", args[0], host.Description.Endpoints[0].Address);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
