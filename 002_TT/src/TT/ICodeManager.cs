/*
 * Contract for managing code held as XElement: current and root elements, code and preview
 * folders, saving new or updated elements, cached DLLs and placeholder replacement.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace TT
{
    public interface ICodeManager
    {
        string PreviewFolder { get; }
        string CodeFolderPath { get; }
        string PreviewFolderPath { get; }
        XElement CurrentElement { get; }
        XElement RootElement { get; }
        bool IsNewCode { get; }

        bool SaveNewCode(XElement el);
        bool UpdateCodeCommand(XElement el);
        List<string> GetCachedDLLs();
        void ReplacePlaceHolders(string codeDir);
    }
}
