// Stand-in for the Plugin.FilePicker package, written from this app's calls.
// There is no picker screen: a pick answers the next file the run queued
// (CrossFilePicker.QueueFile), else null, as when the user cancels.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        static readonly ConcurrentQueue<string> files = new ConcurrentQueue<string>();

        public static IFilePicker Current { get; } = new QueuedFilePicker();

        /// <summary>Names the file that the next PickFile answers.</summary>
        public static void QueueFile(string path) => files.Enqueue(path);

        /// <summary>Drops files queued and not yet picked.</summary>
        public static void ClearQueuedFiles() { while (files.TryDequeue(out _)) { } }

        sealed class QueuedFilePicker : IFilePicker
        {
            public Task<PickedFileData> PickFile()
            {
                if (!files.TryDequeue(out var path))
                {
                    Console.WriteLine("[FilePicker] PickFile: nothing queued, cancelled");
                    return Task.FromResult<PickedFileData>(null);
                }
                var full = Path.GetFullPath(path);
                Console.WriteLine($"[FilePicker] PickFile -> {full}");
                return Task.FromResult(new PickedFileData(full, Path.GetFileName(full), File.ReadAllBytes(full)));
            }
        }
    }
}

namespace Plugin.FilePicker.Abstractions
{
    public interface IFilePicker
    {
        Task<PickedFileData> PickFile();
    }

    // Not named FileData: 001's FSMobileApp.Models.Ticket.FileData is used in files that import
    // this namespace too, and a second FileData here would make those names ambiguous. The
    // callers only hold the picked file in a var.
    public class PickedFileData
    {
        public PickedFileData(string filePath, string fileName, byte[] dataArray)
        {
            FilePath = filePath; FileName = fileName; DataArray = dataArray;
        }

        public string FilePath { get; }
        public string FileName { get; }
        public byte[] DataArray { get; }
    }
}
