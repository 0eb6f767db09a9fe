/*
 * Contract for a window that is given its code manager, session manager and loaded XML element.
 */
using System.Xml.Linq;

namespace TT
{
    public interface ICodeWindow
    {
        ICodeManager CodeManager { get; set; }
        ISessionManager SessionManager { get; set; }
        XElement LoadedElement { get; set; }
    }
}
