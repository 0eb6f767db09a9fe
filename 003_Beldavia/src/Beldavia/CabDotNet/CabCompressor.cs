using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Beldavia.CabDotNet
{
  /// <summary>
  /// How the data of a file is stored in the cabinet.
  /// </summary>
  public enum FciCompression
  {
    None = 0,
    MsZip = 1
  }

  public delegate void FilePlacedEventHandler(object sender, FilePlacedEventArgs e);

  /// <summary>
  /// Raised once a file's data has been placed in the cabinet.
  /// </summary>
  public class FilePlacedEventArgs : EventArgs
  {
    public FilePlacedEventArgs(string fileName, long fileSize)
    {
      FileName = fileName;
      FileSize = fileSize;
    }

    /// <summary>
    /// The name the file has inside the cabinet, as it was given to AddFile.
    /// </summary>
    public string FileName { get; private set; }
    public long FileSize { get; private set; }
  }

  /// <summary>
  /// The parameters of the cabinet being built.
  /// </summary>
  public class CabinetInfo
  {
    public int MaxCabinetSize { get; set; }
    /// <summary>
    /// A new folder is begun once the uncompressed data of the current one reaches this size.
    /// </summary>
    public int MaxFolderSize { get; set; }
    public int HeaderReserve { get; set; }
    public int FolderReserve { get; set; }
    public int DataReserve { get; set; }
    /// <summary>
    /// One-based; the header stores it from zero.
    /// </summary>
    public int CabinetNumber { get; set; }
    public int DiskNumber { get; set; }
    public int SetId { get; set; }
    public string DiskName { get; set; }
    public string CabPath { get; set; }
    public string CabName { get; set; }
  }

  /// <summary>
  /// Writes a Microsoft cabinet (MSCF version 1.3) in managed code: files are added one after the
  /// other and FlushCabinet writes the cabinet to CabPath + CabName. MSZIP data blocks hold one
  /// complete deflate stream each behind the "CK" signature; stored blocks hold the bytes as they
  /// are. A folder holds files of one compression type only.
  /// </summary>
  public class CabCompressor : IDisposable
  {
    private const int BlockSize = 32768;
    private const int HeaderSize = 36;
    private const ushort FlagReservePresent = 0x0004;
    private const ushort AttributeExecute = 0x40;
    private const ushort AttributeNameIsUtf = 0x80;

    private class FolderEntry
    {
      internal long DataOffset;
      internal int DataBlocks;
      internal FciCompression Compression;
      internal long UncompressedSize;
    }

    private class FileEntry
    {
      internal byte[] Name;
      internal long Size;
      internal long FolderOffset;
      internal int Folder;
      internal ushort Date;
      internal ushort Time;
      internal ushort Attributes;
    }

    private readonly CabinetInfo cabInfo = new CabinetInfo();
    private readonly List<FolderEntry> folders = new List<FolderEntry>();
    private readonly List<FileEntry> files = new List<FileEntry>();
    private readonly byte[] block = new byte[BlockSize];
    private int blockFill;
    private FileStream data;

    public event FilePlacedEventHandler FilePlaced;

    public CabinetInfo CabInfo { get { return cabInfo; } }

    /// <summary>
    /// Kept for the caller; the compressor does not use it.
    /// </summary>
    public object UserData { get; set; }

    /// <summary>
    /// Reads the whole file into the current folder, beginning a new folder when the compression
    /// changes or the folder is full, then raises FilePlaced.
    /// </summary>
    public void AddFile(string sourceFile, string nameInCab, bool execute, FciCompression compression)
    {
      if (data == null)
      {
        data = new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
      }
      FolderEntry folder = folders.Count == 0 ? null : folders[folders.Count - 1];
      if (folder == null || folder.Compression != compression || (cabInfo.MaxFolderSize > 0 && folder.UncompressedSize >= cabInfo.MaxFolderSize))
      {
        CloseFolder();
        folder = new FolderEntry() { DataOffset = data.Position, Compression = compression };
        folders.Add(folder);
      }

      FileInfo source = new FileInfo(sourceFile);
      string name = nameInCab.Replace('/', '\\');
      bool ascii = Encoding.UTF8.GetByteCount(name) == name.Length;
      FileEntry entry = new FileEntry()
      {
        Name = Encoding.UTF8.GetBytes(name),
        Folder = folders.Count - 1,
        FolderOffset = folder.UncompressedSize,
        Attributes = (ushort)(((int)source.Attributes & 0x27) | (execute ? AttributeExecute : 0) | (ascii ? 0 : AttributeNameIsUtf))
      };
      DateTime written = source.LastWriteTime;
      entry.Date = (ushort)(((written.Year - 1980) << 9) | (written.Month << 5) | written.Day);
      entry.Time = (ushort)((written.Hour << 11) | (written.Minute << 5) | (written.Second / 2));

      using (FileStream input = source.OpenRead())
      {
        int read;
        while ((read = input.Read(block, blockFill, BlockSize - blockFill)) > 0)
        {
          blockFill += read;
          entry.Size += read;
          if (blockFill == BlockSize)
          {
            WriteBlock(folder);
          }
        }
      }
      folder.UncompressedSize += entry.Size;
      files.Add(entry);

      if (FilePlaced != null)
      {
        FilePlaced(this, new FilePlacedEventArgs(nameInCab, entry.Size));
      }
    }

    /// <summary>
    /// Writes the cabinet file and starts the compressor afresh.
    /// </summary>
    public void FlushCabinet()
    {
      CloseFolder();
      bool reserve = cabInfo.HeaderReserve > 0 || cabInfo.FolderReserve > 0 || cabInfo.DataReserve > 0;
      long folderTable = HeaderSize + (reserve ? 4 + cabInfo.HeaderReserve : 0);
      long fileTable = folderTable + folders.Count * (8 + cabInfo.FolderReserve);
      long dataStart = fileTable;
      foreach (FileEntry file in files)
      {
        dataStart += 16 + file.Name.Length + 1;
      }
      long dataLength = data == null ? 0 : data.Length;

      using (BinaryWriter writer = new BinaryWriter(new FileStream(Path.Combine(cabInfo.CabPath, cabInfo.CabName), FileMode.Create, FileAccess.Write)))
      {
        writer.Write(Encoding.ASCII.GetBytes("MSCF"));
        writer.Write(0u);
        writer.Write((uint)(dataStart + dataLength));
        writer.Write(0u);
        writer.Write((uint)fileTable);
        writer.Write(0u);
        writer.Write((byte)3);
        writer.Write((byte)1);
        writer.Write((ushort)folders.Count);
        writer.Write((ushort)files.Count);
        writer.Write(reserve ? FlagReservePresent : (ushort)0);
        writer.Write((ushort)cabInfo.SetId);
        writer.Write((ushort)Math.Max(0, cabInfo.CabinetNumber - 1));
        if (reserve)
        {
          writer.Write((ushort)cabInfo.HeaderReserve);
          writer.Write((byte)cabInfo.FolderReserve);
          writer.Write((byte)cabInfo.DataReserve);
          writer.Write(new byte[cabInfo.HeaderReserve]);
        }
        foreach (FolderEntry folder in folders)
        {
          writer.Write((uint)(dataStart + folder.DataOffset));
          writer.Write((ushort)folder.DataBlocks);
          writer.Write((ushort)folder.Compression);
          writer.Write(new byte[cabInfo.FolderReserve]);
        }
        foreach (FileEntry file in files)
        {
          writer.Write((uint)file.Size);
          writer.Write((uint)file.FolderOffset);
          writer.Write((ushort)file.Folder);
          writer.Write(file.Date);
          writer.Write(file.Time);
          writer.Write(file.Attributes);
          writer.Write(file.Name);
          writer.Write((byte)0);
        }
        if (data != null)
        {
          data.Position = 0;
          data.CopyTo(writer.BaseStream);
        }
      }
      Reset();
    }

    public void Dispose()
    {
      Reset();
    }

    private void Reset()
    {
      if (data != null)
      {
        data.Dispose();
        data = null;
      }
      folders.Clear();
      files.Clear();
      blockFill = 0;
    }

    private void CloseFolder()
    {
      if (folders.Count > 0 && blockFill > 0)
      {
        WriteBlock(folders[folders.Count - 1]);
      }
    }

    /// <summary>
    /// Writes one CFDATA block of the buffered bytes; the checksum is left at zero, which readers
    /// take as none.
    /// </summary>
    private void WriteBlock(FolderEntry folder)
    {
      byte[] payload;
      int length = blockFill;
      if (folder.Compression == FciCompression.MsZip)
      {
        using (MemoryStream ms = new MemoryStream())
        {
          ms.WriteByte((byte)'C');
          ms.WriteByte((byte)'K');
          using (DeflateStream deflate = new DeflateStream(ms, CompressionMode.Compress, true))
          {
            deflate.Write(block, 0, blockFill);
          }
          payload = ms.ToArray();
          length = payload.Length;
        }
      }
      else
      {
        payload = block;
      }
      BinaryWriter writer = new BinaryWriter(data);
      writer.Write(0u);
      writer.Write((ushort)length);
      writer.Write((ushort)blockFill);
      writer.Write(new byte[cabInfo.DataReserve]);
      writer.Write(payload, 0, length);
      writer.Flush();
      folder.DataBlocks++;
      blockFill = 0;
    }
  }
}
