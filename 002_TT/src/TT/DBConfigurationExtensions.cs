/*
 * Converts AuthenticationMethod values to and from their resource-defined names, in both
 * directions, and throws NotSupportedException for anything the two cases do not cover.
 */
using System;
using System.Net.NetworkInformation;
using TT.Properties;

namespace TT
{
    public static class DBConfigurationExtensions
    {
        public static TT.Classes.AuthenticationMethod ToAuthenticationMethodAsEnum(this string authenticationMethod)
        {
            // Matching ignores case, so any casing of either resource string maps to its value;
            // null or unmatched text falls through to the throw.
            if (string.Compare(authenticationMethod, Resources.DB_PROPERTY_AUTHMETHOD_SQLSERVER, true) == 0)
                return TT.Classes.AuthenticationMethod.SQLServer;
            else if (string.Compare(authenticationMethod, Resources.DB_PROPERTY_AUTHMETHOD_WINDOWSINTEGRATED, true) == 0)
                return TT.Classes.AuthenticationMethod.WindowsIntegrated;

            throw new NotSupportedException(Resources.DB_ERROR_INVALIDAUTHENTICATIONMETHOD);
        }

        public static string GetAuthenticationMethodAsString(this TT.Classes.AuthenticationMethod authenticationMethod)
        {
            // Returns the exact resource text, so passing the result to
            // ToAuthenticationMethodAsEnum gives back the same value.
            switch (authenticationMethod)
            {
                case TT.Classes.AuthenticationMethod.SQLServer:
                    return Resources.DB_PROPERTY_AUTHMETHOD_SQLSERVER;
                case TT.Classes.AuthenticationMethod.WindowsIntegrated:
                    return Resources.DB_PROPERTY_AUTHMETHOD_WINDOWSINTEGRATED;
                default:
                    throw new NotSupportedException(Resources.DB_ERROR_INVALIDAUTHENTICATIONMETHOD);
            }
        }
    }
}
