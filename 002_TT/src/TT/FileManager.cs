using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TT
{
    /// <summary>
    /// A component of the application and its installed version, as listed in ClientList.xml.
    /// </summary>
    public class ClientComponent
    {
        public string Name { get; set; }
        public string VersionNo { get; set; }
    }

    /// <summary>
    /// Reads and writes the client list: &lt;ClientList&gt; with one &lt;Component Name=".." VersionNo=".."/&gt;
    /// per installed component.
    /// </summary>
    public class FileManager
    {
        public List<ClientComponent> CreateFileList(string path)
        {
            return XElement.Load(path).Elements("Component")
                .Select(c => new ClientComponent() { Name = (string)c.Attribute("Name"), VersionNo = (string)c.Attribute("VersionNo") })
                .ToList();
        }

        public void NewClientList(List<ClientComponent> list, string path)
        {
            new XElement("ClientList",
                list.Select(c => new XElement("Component", new XAttribute("Name", c.Name), new XAttribute("VersionNo", c.VersionNo))))
                .Save(path);
        }
    }
}
