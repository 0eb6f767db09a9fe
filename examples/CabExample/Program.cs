using System;
using System.ComponentModel;
using TT;

/// <summary>
/// Packs a folder into a cabinet, or unpacks a cabinet into a folder, with CABUtils.dll:
///   CabExample.exe pack FOLDER FILE.cab
///   CabExample.exe unpack FILE.cab FOLDER
/// </summary>
class CabExample
{
    static void Main(string[] args)
    {
        var worker = new BackgroundWorker() { WorkerReportsProgress = true };
        worker.ProgressChanged += (s, e) => Console.WriteLine("{0,3}% {1}", e.ProgressPercentage, ((ProgressUpdateEventArgs)e.UserState).Filename);
        worker.DoWork += (s, e) =>
        {
            if (args[0] == "pack")
                new CABer() { SourceRootPath = System.IO.Path.GetFullPath(args[1]) }.CAB(worker, e, args[2], true);
            else
                new DeCABer() { CABFullFileName = args[1] }.DeCABWhole(worker, e, args[2], true);
        };
        worker.RunWorkerCompleted += (s, e) => { if (e.Error != null) { Console.Error.WriteLine(e.Error); Environment.ExitCode = 1; } };
        worker.RunWorkerAsync();
        while (worker.IsBusy) System.Threading.Thread.Sleep(50);
    }
}
