/*
 * Starts a Python script from the repository's stubs folder on a free loopback port for one test
 * class and removes it afterwards. The constructor creates a new work folder, finds a port,
 * launches python3 with --port and the given arguments, and waits until the port accepts
 * connections. Dispose kills the process and deletes the folder. SqlStub and ApiStub choose the
 * script and arguments and expose a connection string or base URL built from Port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace torteDor.Tests
{
    /// <summary>
    /// Starts one stand-in of stubs/ (python3) on a free loopback port for the tests of a class.
    /// </summary>
    public abstract class StubProcess : IDisposable
    {
        private readonly Process _proc;

        public int Port { get; }

        public string WorkDir { get; }

        protected StubProcess(string script, string args)
        {
            WorkDir = Path.Combine(Path.GetTempPath(), "torteDorTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(WorkDir);
            // Binding to port 0 lets the system choose a free port, which is read and released
            // before the script binds it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // {work} in the arguments is replaced by WorkDir.
            var psi = new ProcessStartInfo("python3", "\"" + Path.Combine(RepoDir, "stubs", script) + "\" --port " + Port + " " + args.Replace("{work}", WorkDir))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            _proc = Process.Start(psi);
            // Polls up to 100 times, 100 ms apart, and returns on the first successful connection.
            // After about ten seconds without one, it throws with the script's error output.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (var c = new TcpClient()) { c.Connect(IPAddress.Loopback, Port); return; }
                }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new InvalidOperationException(script + " did not start: " + _proc.StandardError.ReadToEnd());
        }

        public static string RepoDir
        {
            get
            {
                string dir = Path.GetDirectoryName(typeof(StubProcess).Assembly.Location);
                // Walks up from the test assembly's folder until it finds one containing a stubs
                // subfolder. TrimEnd keeps a trailing separator from making GetDirectoryName
                // return the same folder again.
                while (!Directory.Exists(Path.Combine(dir, "stubs")))
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                return dir;
            }
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited; that
            // exception is ignored, as is an IOException while deleting the work folder.
            try { _proc.Kill(); } catch (InvalidOperationException) { }
            _proc.Dispose();
            try { Directory.Delete(WorkDir, true); } catch (IOException) { }
        }
    }

    /// <summary>The SQL Server stand-in with a new database file.</summary>
    public sealed class SqlStub : StubProcess
    {
        /// <summary>
        /// The database file lives in WorkDir, so each fixture starts on its own database.
        /// </summary>
        public SqlStub() : base("tds_server.py", "--user sa --password heslo --db \"{work}/erp.sqlite\"") { }

        /// <summary>
        /// The default password matches the one passed to the script, and the server is given as
        /// host,port.
        /// </summary>
        public string ConnString(string password = "heslo")
        {
            return belmeLin.gdata.GetConnStringData("127.0.0.1," + Port, "erp", "sa", password);
        }
    }
}

namespace torteDor.Tests
{
    /// <summary>The provider API stand-in with an empty inbox.</summary>
    public sealed class ApiStub : StubProcess
    {
        public ApiStub() : base("api_server.py", "--client-id demo --client-secret tajne") { }

        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }
    }
}
