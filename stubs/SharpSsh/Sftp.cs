// Stand-in for Tamir.SharpSsh (not served by NuGet): only the members the fetcher service calls
// (Sftp, SshTransferProtocolBase, FileTransferEvent), handing the SFTP work on to SSH.NET.
using System;
using System.IO;
using Renci.SshNet;
using Renci.SshNet.Sftp;

namespace Tamir.SharpSsh
{
    public delegate void FileTransferEvent(string src, string dst, int transferredBytes, int totalBytes, string message);

    public abstract class SshTransferProtocolBase
    {
        public string Host { get; private set; }
        public string Username { get; private set; }
        public string Password { get; set; }

        public event FileTransferEvent OnTransferStart;
        public event FileTransferEvent OnTransferProgress;
        public event FileTransferEvent OnTransferEnd;

        protected SshTransferProtocolBase(string host, string user)
        {
            Host = host;
            Username = user;
        }

        public abstract void Connect();
        public abstract void Close();
        public abstract void Get(string fromFilePath, string toFilePath);
        public abstract void Cancel();

        protected void SendStartMessage(string src, string dst, int transferred, int total, string msg)
        {
            if (OnTransferStart != null) OnTransferStart(src, dst, transferred, total, msg);
        }

        protected void SendProgressMessage(string src, string dst, int transferred, int total, string msg)
        {
            if (OnTransferProgress != null) OnTransferProgress(src, dst, transferred, total, msg);
        }

        protected void SendEndMessage(string src, string dst, int transferred, int total, string msg)
        {
            if (OnTransferEnd != null) OnTransferEnd(src, dst, transferred, total, msg);
        }
    }

    public class Sftp : SshTransferProtocolBase
    {
        private SftpClient _client;
        private volatile bool _cancel;

        public Sftp(string host, string user) : base(host, user)
        {
        }

        /// <summary>Connects on port 22, or on the port that a "host:port" host names.</summary>
        public override void Connect()
        {
            // A "host:port" host is split here into host and port. Tamir.SharpSsh passes the host
            // on as given and takes another port only through its Connect(int) overload, which
            // this stub lacks.
            int colon = Host.LastIndexOf(':');
            _client = colon < 0 ? new SftpClient(Host, Username, Password)
                : new SftpClient(Host.Substring(0, colon), int.Parse(Host.Substring(colon + 1)), Username, Password);
            _client.Connect();
        }

        public override void Close()
        {
            if (_client != null) _client.Dispose();
        }

        /// <summary>Blocks until the file is downloaded; progress is reported after each block, on this thread.
        /// A cancelled download sends no end message.</summary>
        public override void Get(string fromFilePath, string toFilePath)
        {
            _cancel = false;
            int total = (int)_client.GetAttributes(fromFilePath).Size;
            int transferred = 0;
            SendStartMessage(fromFilePath, toFilePath, transferred, total, "Transfer started");
            using (SftpFileStream src = _client.OpenRead(fromFilePath))
            using (FileStream dst = File.Create(toFilePath))
            {
                byte[] buffer = new byte[32768];
                int n;
                while (!_cancel && (n = src.Read(buffer, 0, buffer.Length)) > 0)
                {
                    dst.Write(buffer, 0, n);
                    transferred += n;
                    SendProgressMessage(fromFilePath, toFilePath, transferred, total, "Transferring...");
                }
            }
            if (!_cancel)
                SendEndMessage(fromFilePath, toFilePath, transferred, total, "Transfer ended");
        }

        /// <summary>Stops the running download before its next block.</summary>
        public override void Cancel()
        {
            _cancel = true;
        }
    }
}
