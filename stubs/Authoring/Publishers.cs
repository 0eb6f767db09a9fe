// Stand-in for the publisher and unpublisher of Authoring.dll, TT's authoring component, which
// cannot be had: a published session (.tts) is the cabinet of the session folder, with the cached
// assemblies in its code replaced by placeholders.
using System;
using System.ComponentModel;
using System.IO;
using TT;
using TT.Properties;

namespace Authoring
{
    /// <summary>
    /// Copies the session folder to a temporary folder, replaces the cached assemblies in its code
    /// by placeholders and packs it with CABer into the .tts, on a worker thread.
    /// </summary>
    public class Publisher : ITTPublisher
    {
        public ISessionManager SessionManager { get; set; }
        public ICodeManager CodeManager { get; set; }
        public IProgressManager ProgressManager { get; set; }

        public void Publish(string fullFileName)
        {
            string tempFolder = FileUtils.GetTempDir("Publish");
            string codeFolder = Path.Combine(tempFolder, Path.GetFileName(CodeManager.CodeFolderPath));
            var cachedAssemblies = CodeManager.GetCachedDLLs();
            BackgroundWorker worker = new BackgroundWorker() { WorkerReportsProgress = true };
            worker.DoWork += (sender, e) =>
            {
                ProgressManager.ShowMessage(Resources.ProgressCopyingFiles, false);
                FileUtils.CopyToTempDir(SessionManager.BaseFolder, tempFolder);
                ProgressManager.ShowMessage(Resources.ProgressCreatingPlaceholders, false);
                if (Directory.Exists(codeFolder))
                {
                    PlaceHolderMaker.CreatePlaceHolders(new DirectoryInfo(codeFolder), cachedAssemblies);
                }
                ProgressManager.ShowMessage(Resources.ProgressPublishing, true);
                CABer compressor = Singleton<CABManager>.Instance.Compressor;
                compressor.SourceRootPath = tempFolder;
                compressor.CAB(worker, e, fullFileName, true);
            };
            worker.ProgressChanged += (sender, e) => ProgressManager.SetPercent(e.ProgressPercentage);
            worker.RunWorkerCompleted += (sender, e) =>
            {
                ProgressManager.HideMessage();
                new DirectoryInfo(tempFolder).DeleteAll(true);
                if (e.Error != null)
                {
                    Singleton<FeedbackManager>.Instance.ShowException(Resources.PublishErrorTitle, fullFileName, e.Error);
                }
                else
                {
                    Singleton<FeedbackManager>.Instance.ShowInfoMessage(Resources.PublishCompleteTitle, string.Format(Resources.PublishCompleteMessage, fullFileName));
                }
            };
            worker.RunWorkerAsync();
        }
    }

    /// <summary>
    /// Unpacks a .tts with DeCABer into a folder and puts the cached assemblies back in place of
    /// the placeholders; it returns when done.
    /// </summary>
    public class Unpublisher : ITTUnpublisher
    {
        public ISessionManager SessionManager { get; set; }
        public ICodeManager CodeManager { get; set; }
        public IProgressManager ProgressManager { get; set; }

        public void Unpublish(string fullFileName, string uncompressDir)
        {
            ProgressManager.ShowMessage(Resources.ProgressUncompressingFile, true);
            try
            {
                BackgroundWorker progress = new BackgroundWorker() { WorkerReportsProgress = true };
                progress.ProgressChanged += (sender, e) => ProgressManager.SetPercent(e.ProgressPercentage);
                DeCABer decompressor = Singleton<CABManager>.Instance.Decompressor;
                decompressor.CABFullFileName = fullFileName;
                decompressor.DeCABWhole(progress, new DoWorkEventArgs(null), uncompressDir, true);
                CodeManager.ReplacePlaceHolders(uncompressDir);
            }
            finally
            {
                ProgressManager.HideMessage();
            }
        }
    }
}
