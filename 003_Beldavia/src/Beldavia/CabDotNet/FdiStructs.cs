using System;
using System.Runtime.InteropServices;

namespace Beldavia.CabDotNet
{
  /// <summary>
  /// The arguments passed during a fdintNEWFOLDER decryption callback.
  /// </summary>
  public struct FdiNewFolderArgs
  {
    /// <summary>
    /// These fields are marshaled in declaration order, so their order and types must stay as they
    /// are to match the native struct.
    /// </summary>
    IntPtr pFolderReserve;
    Int16 cbFolderReserve;
    Int16 iFolder;

    /// <summary>
    /// Get the folder reserve.
    /// </summary>
    public IntPtr FolderReserve { get { return pFolderReserve; } }
    /// <summary>
    /// Gets the length (size) of the folder reserve.
    /// </summary>
    public Int16 FolderReserveLength { get { return cbFolderReserve; } }
    /// <summary>
    /// Gets the number of the new folder.
    /// </summary>
    public Int16 FolderNumber { get { return iFolder; } }
  }

  /// <summary>
  /// The struct passed during a fdintDECRYPT callback.
  /// </summary>
  /// <remarks>
  /// Use the %D:DecryptType% property to determine which struct member to use.
  ///<para/>
  /// Based on the struct definition at http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cabinet/html/_cabinet_fdidecrypt.asp
  /// as of 06/09/2005.
  /// </remarks>
  [StructLayout(LayoutKind.Explicit)]
  public struct FdiDecrypt
  {
    /// <summary>
    /// Offsets 0, 4 and 8 assume that the enum and IntPtr each take 4 bytes, as in a 32-bit
    /// process.
    /// </summary>
    [FieldOffset(0)]
    FdiDecryptType fdidt;
    /// <summary>
    /// NewCabinet, NewFolder and Decrypt overlap at offset 8. Only the one named by DecryptType
    /// holds meaningful data.
    /// </summary>
    [FieldOffset(4)]
    IntPtr pvUser;
    /// <summary>
    /// Represents the arguments for a new cabinet.
    /// </summary>
    [FieldOffset(8)]
    public FdiNewCabinetArgs NewCabinet;
    /// <summary>
    /// Represents the arguments for a new folder.
    /// </summary>
    [FieldOffset(8)]
    public FdiNewFolderArgs NewFolder;
    /// <summary>
    /// Represents the arguments for a decryption of data.
    /// </summary>
    [FieldOffset(8)]
    public FdiDecryptArgs Decrypt;

    #region Public Members
    /// <summary>
    /// Gets the type of struct that triggered the callback.
    /// </summary>
    public FdiDecryptType DecryptType { get { return fdidt; } }
    /// <summary>
    /// Gets the user data passed to FDICopy.
    /// </summary>
    public object UserData { get { return ((GCHandle)pvUser).Target; } }
    #endregion
  }
}
