using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Obberio.Tests
{
    /// <summary>
    /// Starts a server of stubs/servers (installed with npm on first use) on a free port of 127.0.0.1, and stops it on Dispose.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        public const string AzuriteAccountKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

        private readonly Process process;
        private readonly string workFolder;

        private LocalServer(string command, Func<int, string, string> arguments)
        {
            Port = GetFreePort();
            workFolder = Directory.CreateTempSubdirectory("obberio-server-").FullName;
            var serversFolder = EnsureInstalled();
            process = Process.Start(new ProcessStartInfo(Path.Combine(serversFolder, "node_modules", ".bin", command), arguments(Port, workFolder))
            {
                WorkingDirectory = workFolder,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            });
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Dispose();
            WaitUntilListening();
        }

        public int Port { get; }

        public Uri Uri => new Uri($"http://127.0.0.1:{Port}/");

        public string AzuriteConnectionString =>
            $"DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey={AzuriteAccountKey};BlobEndpoint=http://127.0.0.1:{Port}/devstoreaccount1";

        public static LocalServer StartCouchDb()
        {
            return new LocalServer("pouchdb-server", (port, folder) => $"--in-memory --host 127.0.0.1 --port {port} --config {Path.Combine(folder, "config.json")}");
        }

        public static LocalServer StartAzurite()
        {
            return new LocalServer("azurite-blob", (port, folder) => $"--inMemoryPersistence --skipApiVersionCheck --blobHost 127.0.0.1 --blobPort {port}");
        }

        public void Dispose()
        {
            try
            {
                if (!process.HasExited)
                {
                    process.Kill(true);
                }
            }
            catch (InvalidOperationException)
            {
            }
        }

        private static string EnsureInstalled()
        {
            var folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "Obberio.sln")))
            {
                folder = Path.GetDirectoryName(folder) ?? throw new DirectoryNotFoundException("Obberio.sln not found above the test folder");
            }

            folder = Path.Combine(folder, "stubs", "servers");
            using (AcquireLock(Path.Combine(folder, ".install.lock")))
            {
                if (!File.Exists(Path.Combine(folder, "node_modules", ".installed")))
                {
                    using var npm = Process.Start(new ProcessStartInfo("npm", "install --no-audit --no-fund") { WorkingDirectory = folder, UseShellExecute = false });
                    npm.WaitForExit();
                    if (npm.ExitCode != 0)
                    {
                        throw new InvalidOperationException($"npm install failed in {folder}");
                    }

                    File.WriteAllText(Path.Combine(folder, "node_modules", ".installed"), DateTime.UtcNow.ToString("O"));
                }
            }

            return folder;
        }

        private static FileStream AcquireLock(string path)
        {
            while (true)
            {
                try
                {
                    return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException)
                {
                    Thread.Sleep(500);
                }
            }
        }

        internal static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private void WaitUntilListening()
        {
            var deadline = DateTime.UtcNow.AddSeconds(120);
            while (DateTime.UtcNow < deadline)
            {
                if (process.HasExited)
                {
                    throw new InvalidOperationException($"The server exited with code {process.ExitCode}");
                }

                try
                {
                    using var client = new TcpClient();
                    client.Connect(IPAddress.Loopback, Port);
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }

            throw new TimeoutException($"The server did not listen on port {Port}");
        }
    }
}
