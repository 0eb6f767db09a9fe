/*
 * Reads an MSCF cabinet's header, folder table and file table, then walks each folder's data
 * blocks in order. MSZIP blocks are decompressed with the folder's last 32 KB as history, and the
 * plain bytes are cut into the files by their folder offsets. Empty files are made first, and
 * CABer's empty-folder placeholders either become directories or are skipped. Each file gets a
 * ChangingFile report before it and an UnpackingFile report after it, both sent to a
 * BackgroundWorker with the percentage of files done.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace TT
{
    /// <summary>
    /// The stage a progress report stands for: CABer reports Starting and Ending around each file
    /// it packs, DeCABer reports ChangingFile and UnpackingFile around each file it unpacks.
    /// </summary>
    public enum FileProgress
    {
        Starting,
        Ending,
        ChangingFile,
        UnpackingFile
    }

    /// <summary>
    /// Unpacks a whole cabinet (stored or MSZIP folders) below a directory.
    /// </summary>
    public class DeCABer
    {
        /// <summary>
        /// One file-table entry: Offset is the position of the file's first byte in its folder's
        /// uncompressed data.
        /// </summary>
        private class CabFile
        {
            internal string Name;
            internal long Size;
            internal long Offset;
            internal int Folder;
        }

        /// <summary>
        /// An MSZIP back-reference can reach at most this many bytes back, so this is all the
        /// history that is kept.
        /// </summary>
        private const int WindowSize = 32768;

        /// <summary>
        /// Must be set before DeCABWhole, which opens it for reading.
        /// </summary>
        public string CABFullFileName { get; set; }

        /// <summary>
        /// Unpacks every file of CABFullFileName under destDir, recreating its folders.
        /// </summary>
        /// <param name="worker">The background worker that receives the progress reports.</param>
        /// <param name="e">The work arguments of the worker; left as they are.</param>
        /// <param name="destDir">The directory the files are unpacked into.</param>
        /// <param name="recreateEmptyFolders">Should CABer's empty folder placeholders become empty folders again</param>
        public void DeCABWhole(BackgroundWorker worker, DoWorkEventArgs e, string destDir, bool recreateEmptyFolders)
        {
            if (worker == null)
            {
                throw new ArgumentNullException("BackgroundWorker must not be null");
            }

            using (BinaryReader reader = new BinaryReader(File.OpenRead(CABFullFileName)))
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "MSCF")
                {
                    throw new InvalidDataException(String.Format(Beldavia.CabDotNet.Properties.Resources.NotACabinet, CABFullFileName));
                }
                // Skips reserved1, the cabinet size and reserved2; the field after them is the
                // file table's offset.
                reader.ReadBytes(12);
                uint fileTable = reader.ReadUInt32();
                // Skips reserved3 and the two version bytes; the version is not checked.
                reader.ReadBytes(6);
                int folderCount = reader.ReadUInt16();
                int fileCount = reader.ReadUInt16();
                int flags = reader.ReadUInt16();
                // Skips the set ID and the cabinet index, which the unpacking does not use.
                reader.ReadBytes(4);
                int folderReserve = 0, dataReserve = 0;
                // Flag 4 (reserve present) adds the three reserve sizes and the header reserve
                // bytes, as CabCompressor writes them when any reserve is set.
                if ((flags & 4) != 0)
                {
                    int headerReserve = reader.ReadUInt16();
                    folderReserve = reader.ReadByte();
                    dataReserve = reader.ReadByte();
                    reader.ReadBytes(headerReserve);
                }
                // Flags 1 and 2 (previous and next cabinet) each add two zero-terminated strings,
                // a cabinet name and a disk name, which are read past; with both flags set, four
                // strings are skipped.
                for (int names = ((flags & 1) != 0 ? 2 : 0) + ((flags & 2) != 0 ? 2 : 0); names > 0; names--)
                {
                    while (reader.ReadByte() != 0) { }
                }

                long[] dataOffsets = new long[folderCount];
                int[] blockCounts = new int[folderCount];
                int[] compressions = new int[folderCount];
                for (int i = 0; i < folderCount; i++)
                {
                    dataOffsets[i] = reader.ReadUInt32();
                    blockCounts[i] = reader.ReadUInt16();
                    // Only the low four bits give the compression type (0 stored, 1 MSZIP); the
                    // higher bits carry parameters of other types.
                    compressions[i] = reader.ReadUInt16() & 0x0F;
                    reader.ReadBytes(folderReserve);
                }

                List<CabFile> files = new List<CabFile>();
                // Jumps to the file table by its offset, so any bytes between the folder table and
                // the file table are passed over.
                reader.BaseStream.Position = fileTable;
                for (int i = 0; i < fileCount; i++)
                {
                    CabFile file = new CabFile() { Size = reader.ReadUInt32(), Offset = reader.ReadUInt32(), Folder = reader.ReadUInt16() };
                    // Skips the date and time; the attributes are read only for the 0x80 flag,
                    // which marks a UTF-8 name.
                    reader.ReadBytes(4);
                    bool utf = (reader.ReadUInt16() & 0x80) != 0;
                    List<byte> name = new List<byte>();
                    for (byte b = reader.ReadByte(); b != 0; b = reader.ReadByte())
                    {
                        name.Add(b);
                    }
                    // Names without the flag are decoded with Encoding.Default, and backslashes
                    // become this platform's separator.
                    file.Name = (utf ? Encoding.UTF8 : Encoding.Default).GetString(name.ToArray()).Replace('\\', Path.DirectorySeparatorChar);
                    files.Add(file);
                }

                int done = 0;
                for (int folder = 0; folder < folderCount; folder++)
                {
                    // Files are handled folder by folder in order of their offsets, so each
                    // folder's data is read in one forward pass.
                    List<CabFile> folderFiles = files.FindAll(f => f.Folder == folder);
                    folderFiles.Sort((a, b) => a.Offset.CompareTo(b.Offset));
                    // Zero-length files have no bytes in the blocks, so they are made here; a
                    // placeholder named under a\b yields only the directory a\b, and only when
                    // recreateEmptyFolders is set.
                    foreach (CabFile file in folderFiles.FindAll(f => f.Size == 0))
                    {
                        string target = Path.Combine(destDir, file.Name);
                        bool isJustAnEmptyFolder = Path.GetFileName(file.Name) == CABer.emptyFolderPlacholderName;
                        Report(worker, FileProgress.ChangingFile, done, fileCount, file, isJustAnEmptyFolder);
                        if (!isJustAnEmptyFolder)
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(target));
                            File.Create(target).Dispose();
                        }
                        else if (recreateEmptyFolders)
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(target));
                        }
                        Report(worker, FileProgress.UnpackingFile, ++done, fileCount, file, isJustAnEmptyFolder);
                    }
                    // Removing them leaves only files with data for the block loop below.
                    folderFiles.RemoveAll(f => f.Size == 0);

                    reader.BaseStream.Position = dataOffsets[folder];
                    // History starts empty for each folder, since each folder is a separate
                    // compressed stream.
                    byte[] history = new byte[0];
                    long blockStart = 0;
                    int current = 0;
                    FileStream output = null;
                    try
                    {
                        // Stops once every file is written, so any trailing blocks are left
                        // unread.
                        for (int block = 0; block < blockCounts[folder] && current < folderFiles.Count; block++)
                        {
                            reader.ReadUInt32();
                            int compressedSize = reader.ReadUInt16();
                            int uncompressedSize = reader.ReadUInt16();
                            reader.ReadBytes(dataReserve);
                            byte[] raw = reader.ReadBytes(compressedSize);
                            byte[] plain = ReadBlock(compressions[folder], raw, history, uncompressedSize);
                            history = LastWindow(history, plain);

                            int pos = 0;
                            while (pos < plain.Length && current < folderFiles.Count)
                            {
                                CabFile file = folderFiles[current];
                                long fileEnd = file.Offset + file.Size;
                                if (output == null)
                                {
                                    // A file starts at its folder offset, which may lie further
                                    // into this block; with blockStart 32768 and Offset 40000,
                                    // writing starts at pos 7232. An offset past this block's end
                                    // waits for a later block.
                                    pos = (int)Math.Max(pos, file.Offset - blockStart);
                                    if (pos >= plain.Length)
                                    {
                                        break;
                                    }
                                    string target = Path.Combine(destDir, file.Name);
                                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                                    Report(worker, FileProgress.ChangingFile, done, fileCount, file, false);
                                    output = new FileStream(target, FileMode.Create, FileAccess.Write);
                                }
                                // Writes up to the end of the block or of the file, whichever
                                // comes first; for a file ending at 50000, in a 32768-byte block
                                // starting at 32768, from pos 7232 this is min(25536, 10000) =
                                // 10000 bytes.
                                int count = (int)Math.Min(plain.Length - pos, fileEnd - (blockStart + pos));
                                output.Write(plain, pos, count);
                                pos += count;
                                // Only when the file's last byte is written is it closed;
                                // otherwise output stays open and the next block continues it.
                                if (blockStart + pos == fileEnd)
                                {
                                    output.Dispose();
                                    output = null;
                                    current++;
                                    Report(worker, FileProgress.UnpackingFile, ++done, fileCount, file, false);
                                }
                            }
                            blockStart += plain.Length;
                        }
                    }
                    finally
                    {
                        // Closes a half-written file when reading throws partway.
                        if (output != null)
                        {
                            output.Dispose();
                        }
                    }
                    // Unwritten files mean the folder's blocks ended before their data.
                    if (current < folderFiles.Count)
                    {
                        throw new InvalidDataException(String.Format(Beldavia.CabDotNet.Properties.Resources.NotACabinet, CABFullFileName));
                    }
                }
            }
        }

        /// <summary>
        /// Reports through ReportProgress, which throws unless the worker's WorkerReportsProgress
        /// is set; 3 files done of 8 gives 37 percent.
        /// </summary>
        private static void Report(BackgroundWorker worker, FileProgress mode, int done, int total, CabFile file, bool isJustAnEmptyFolder)
        {
            int percentComplete = (int)(100D * done / total);
            worker.ReportProgress(percentComplete, new ProgressUpdateEventArgs()
              { ProgressMode = mode
              , PercentComplete = percentComplete
              , Filename = isJustAnEmptyFolder ? Path.GetDirectoryName(file.Name) : file.Name
              , FileSize = file.Size
              , IsJustAnEmptyFolder = isJustAnEmptyFolder
              });
        }

        /// <summary>
        /// An MSZIP block is "CK" and a deflate stream that may refer back into the last 32 KB of
        /// the folder; those bytes go in front of it as a stored deflate block, so DeflateStream
        /// sees them as its own output.
        /// </summary>
        private static byte[] ReadBlock(int compression, byte[] raw, byte[] history, int size)
        {
            // Stored blocks are returned as read, and size is not used.
            if (compression == 0)
            {
                return raw;
            }
            // Anything other than stored data or a CK-prefixed MSZIP block is refused.
            if (compression != 1 || raw.Length < 2 || raw[0] != 'C' || raw[1] != 'K')
            {
                throw new NotSupportedException(Beldavia.CabDotNet.Properties.Resources.UnsupportedCompression);
            }
            MemoryStream input = new MemoryStream();
            if (history.Length > 0)
            {
                // A stored deflate block header: byte 0 (not final, stored type), then LEN and its
                // ones' complement, as BitConverter writes them; 32768 bytes of history give 00,
                // 00 80, FF 7F on a little-endian machine.
                input.WriteByte(0);
                input.Write(BitConverter.GetBytes((ushort)history.Length), 0, 2);
                input.Write(BitConverter.GetBytes((ushort)~history.Length), 0, 2);
                input.Write(history, 0, history.Length);
            }
            input.Write(raw, 2, raw.Length - 2);
            input.Position = 0;
            // The inflated stream is the history followed by this block's bytes, so the block is
            // copied out from just after the history.
            byte[] output = new byte[history.Length + size];
            using (DeflateStream inflate = new DeflateStream(input, CompressionMode.Decompress))
            {
                int read, total = 0;
                // Reads until the expected size is filled or the stream ends; a short stream
                // leaves zeros at the end.
                while (total < output.Length && (read = inflate.Read(output, total, output.Length - total)) > 0)
                {
                    total += read;
                }
            }
            byte[] plain = new byte[size];
            Array.Copy(output, history.Length, plain, 0, size);
            return plain;
        }

        /// <summary>
        /// Keeps the last WindowSize bytes of history followed by plain; 20000 bytes of history and
        /// a 20000-byte block keep the last 12768 bytes of history, then the whole block.
        /// </summary>
        private static byte[] LastWindow(byte[] history, byte[] plain)
        {
            int keep = Math.Min(WindowSize, history.Length + plain.Length);
            byte[] window = new byte[keep];
            int fromPlain = Math.Min(keep, plain.Length);
            Array.Copy(history, history.Length - (keep - fromPlain), window, 0, keep - fromPlain);
            Array.Copy(plain, plain.Length - fromPlain, window, keep - fromPlain, fromPlain);
            return window;
        }
    }
}
