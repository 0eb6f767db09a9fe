/*
 * Enumerations for choosing a database server type and its authentication method.
 */
namespace TT.Classes
{
    public enum DBServerType { LocalSQLExpress, LocalSQLServerOrNetwork }
    public enum AuthenticationMethod { WindowsIntegrated, SQLServer }
}
