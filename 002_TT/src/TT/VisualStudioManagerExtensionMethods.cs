/*
 * Maps VisualStudioVersion and ProgrammingLanguage values to and from years, display names and
 * short codes. Each switch handles only the 2005 and 2008 versions and the CS and VB languages,
 * and any other input raises NotSupportedException with a resource message. Display names
 * round-trip: GetVersionName output parses back through the string ToVisualStudioVersion, and
 * GetLanguageName output parses back through ToProgrammingLanguage.
 */
using System;
using System.Windows.Forms;
using TT.Properties;

namespace TT
{
    public static class VisualStudioManagerExtensionMethods
    {
        #region version
        /// <summary>
        /// Only the exact years 2005 and 2008 are accepted, so 2010 or 0 throws.
        /// </summary>
        public static VisualStudioVersion ToVisualStudioVersion(this int version)
        {
            switch (version)
            {
                case 2005:
                    return VisualStudioVersion.VS2005;
                case 2008:
                    return VisualStudioVersion.VS2008;
                default:
                    throw new NotSupportedException(Resources.E_Unsupported_VS_Version);
            }
        } 

        public static VisualStudioVersion ToVisualStudioVersion(this string version)
        {
            // Matching is exact and case-sensitive, unlike ToProgrammingLanguage, so "visual
            // studio 2008" throws.
            switch (version)
            {
                case "Visual Studio 2005":
                    return VisualStudioVersion.VS2005;
                case "Visual Studio 2008":
                    return VisualStudioVersion.VS2008;
                default:
                    throw new NotSupportedException(Resources.E_Unsupported_VS_Version);
            }
        } 
        #endregion

        #region language
        public static ProgrammingLanguage ToProgrammingLanguage(this string language)
        {
            // Input is upper-cased first, so "c#", "vb" and "Vb.Net" all match, while a null
            // language throws NullReferenceException before the switch. The short code "CS" from
            // GetLanguageCode is not among the cases and throws.
            switch (language.ToUpper())
            {
                case "C#":
                    return ProgrammingLanguage.CS;
                case "VB":
                case "VB.NET":
                    return ProgrammingLanguage.VB;
                default:
                    throw new NotSupportedException(Resources.E_Unsupported_Language);
            }
        }

        /// <summary>
        /// Returns the code name of the Programming language.
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public static string GetLanguageCode(this ProgrammingLanguage language)
        {
            switch (language)
            {
                case ProgrammingLanguage.CS:
                    return "CS";
                case ProgrammingLanguage.VB:
                    return "VB";
                default:
                    // The message formats the enum value itself, so an undefined value such as
                    // (ProgrammingLanguage)7 appears as 7.
                    throw new NotSupportedException(string.Format(Resources.UnsupportedLanguage,language));
            }
        }

        /// <summary>
        /// Returns the display name based on the Programming language
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public static string GetLanguageName(this ProgrammingLanguage language)
        {
            switch (language)
            {
                case ProgrammingLanguage.CS:
                    return "C#";
                case ProgrammingLanguage.VB:
                    return "VB.NET";
                default:
                    throw new NotSupportedException(string.Format(Resources.UnsupportedLanguage, language));
            }
        } 
        #endregion

        public static string GetVersionName(this VisualStudioVersion version)
        {
            switch (version)
            {
                case VisualStudioVersion.VS2005:
                    return "Visual Studio 2005";
                case VisualStudioVersion.VS2008:
                    return "Visual Studio 2008";
                default:
                    throw new NotSupportedException(Resources.E_Unsupported_VS_Version);
            }
        }

        /// <summary>
        /// Short codes such as "VS2008" differ from the display names and are not parsed back by
        /// either ToVisualStudioVersion overload.
        /// </summary>
        public static string GetVersionCode(this VisualStudioVersion version)
        {
            switch (version)
            {
                case VisualStudioVersion.VS2005:
                    return "VS2005";
                case VisualStudioVersion.VS2008:
                    return "VS2008";
                default:
                    throw new NotSupportedException(Resources.E_Unsupported_VS_Version);
            }
        }

        public static int ToInt32(this VisualStudioVersion version)
        {
            // This is the inverse of the int ToVisualStudioVersion: VS2008 gives 2008, and 2008
            // maps back to VS2008.
            switch (version)
            {
                case VisualStudioVersion.VS2005:
                    return 2005;
                case VisualStudioVersion.VS2008:
                    return 2008;
                default:
                    throw new NotSupportedException(Resources.E_Unsupported_VS_Version);
            }
        }
    }
}
