using System;

namespace Beldavia.CabDotNet
{
  /// <summary>
  /// Which member of FdiDecrypt a decryption callback carries.
  /// </summary>
  public enum FdiDecryptType
  {
    NewCabinet,
    NewFolder,
    Decrypt
  }

  /// <summary>
  /// The arguments passed during a fdintNEWCABINET decryption callback.
  /// </summary>
  public struct FdiNewCabinetArgs
  {
    /// <summary>
    /// Marshaled in declaration order, like FdiNewFolderArgs.
    /// </summary>
    IntPtr pHeaderReserve;
    UInt16 cbHeaderReserve;
    UInt16 setID;
    Int32 iCabinet;
  }

  /// <summary>
  /// The arguments passed during a fdintDECRYPT callback for one data block.
  /// </summary>
  public struct FdiDecryptArgs
  {
    IntPtr pDataReserve;
    UInt16 cbDataReserve;
    IntPtr pbData;
    UInt16 cbData;
    Int32 fSplit;
    UInt16 cbPartial;
  }
}
