/*
 * Runs the data center server script under python3 on a free loopback port, with a new temporary
 * data folder that holds files and arms subfolders. The constructor returns only once that port
 * accepts a TCP connection. Tests then place content in the folder with Write, and Dispose kills
 * the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace JalvaTor.Framework.Tests
{
    /// <summary>
    /// Starts the stand-in data center (stubs/cdb/server.py) on 127.0.0.1 with a data folder of its own.
    /// </summary>
    public class DataCenter : IDisposable
    {
        private readonly Process process;

        public int Port { get; private set; }
        public string Data { get; private set; }

        /// <summary>
        /// Binding to port 0 makes the system pick an unused port, and the listener is stopped at
        /// once so the server can bind the same number.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public DataCenter()
        {
            // Walks up from the output directory to the folder that holds JalvaTor.sln, and the
            // script path is built from there.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "JalvaTor.sln"))) root = Path.GetDirectoryName(root);
            Data = Path.Combine(Path.GetTempPath(), "cdb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Data, "files"));
            Directory.CreateDirectory(Path.Combine(Data, "arms"));
            Port = FreePort();
            process = Process.Start(new ProcessStartInfo("python3",
                Path.Combine(root, "stubs", "cdb", "server.py") + " --port " + Port + " --data " + Data) { UseShellExecute = false });
            // Up to 100 tries 100 ms apart, about ten seconds; the first connection that succeeds
            // ends the constructor.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (var client = new TcpClient("127.0.0.1", Port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("the stand-in data center did not start");
        }

        /// <summary>
        /// Missing folders on the way are created, so relativePath may name nested folders under
        /// Data.
        /// </summary>
        public void Write(string relativePath, byte[] content)
        {
            string path = Path.Combine(Data, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content);
        }

        public void Write(string relativePath, string content)
        {
            Write(relativePath, System.Text.Encoding.UTF8.GetBytes(content));
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            process.Dispose();
        }
    }
}
