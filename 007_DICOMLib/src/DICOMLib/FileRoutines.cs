using System;
using System.IO;

namespace DICOMLib
{
    /// <summary>
    /// File copy with progress reports, in the manner of CopyFileEx: the callback is asked after
    /// every block and may go on, go on quietly (no more reports), cancel (the partial copy is
    /// deleted) or stop (the partial copy stays); cancel and stop end with an IOException.
    /// </summary>
    public static class FileRoutines
    {
        private const int BlockSize = 1 << 20;

        public static void CopyFile(FileInfo sourceFile, FileInfo destinationFile, CopyFileOptions options, CopyFileCallback progressHandler)
        {
            if ((options & CopyFileOptions.FailIfDestinationExists) != 0 && File.Exists(destinationFile.FullName))
                throw new IOException("The destination file exists: " + destinationFile.FullName);

            CopyFileCallbackAction action = CopyFileCallbackAction.Continue;
            using (FileStream source = File.OpenRead(sourceFile.FullName))
            using (FileStream destination = File.Create(destinationFile.FullName))
            {
                long total = source.Length;
                long transferred = 0;
                byte[] buffer = new byte[BlockSize];
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    destination.Write(buffer, 0, read);
                    transferred += read;
                    if (progressHandler != null && action != CopyFileCallbackAction.Quiet)
                    {
                        action = progressHandler(sourceFile, destinationFile, null, total, transferred);
                        if (action == CopyFileCallbackAction.Cancel || action == CopyFileCallbackAction.Stop)
                            break;
                    }
                }
            }
            if (action == CopyFileCallbackAction.Cancel)
                File.Delete(destinationFile.FullName);
            if (action == CopyFileCallbackAction.Cancel || action == CopyFileCallbackAction.Stop)
                throw new IOException("The copy was " + (action == CopyFileCallbackAction.Cancel ? "cancelled" : "stopped") + ".");
        }
    }
}
