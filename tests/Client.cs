/*
 * Test fixture with a temporary program folder (App) and a server folder (Srv). It serves Srv
 * through server.py on a free port and collects the server's stderr lines as a request log. It
 * writes UpdateSetting.info pointing at the server, and Run calls Program.Main in-process from
 * App. Parallel runs are disabled because Run changes the current directory, Console.Out and the
 * static Pub flags, and one test also sets an environment variable, all of them process-wide.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace NetTrans.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using Pub;

    /// <summary>
    /// 一个程序目录（App）和一个升级服务器替身（其目录为Srv），客户端在本进程内启动
    /// </summary>
    public class Client : IDisposable
    {
        public string App;
        public string Srv;
        public int Port;
        public string Output;

        /// <summary>
        /// Dispose kills this process before the folders are deleted.
        /// </summary>
        private Process server;
        /// <summary>
        /// Every read and write locks this builder, because ErrorDataReceived fires on a
        /// thread-pool thread.
        /// </summary>
        private StringBuilder requests = new StringBuilder();

        /// <summary>
        /// 服务器列出这些记录，设置文件指向它，并记录这些文件版本
        /// </summary>
        public Client(string[] records, params string[] settings)
        {
            // A new GUID in the folder name keeps each fixture's folders apart.
            string root = Path.Combine(Path.GetTempPath(), "nettrans-" + Guid.NewGuid().ToString("N"));
            App = Directory.CreateDirectory(Path.Combine(root, "app")).FullName;
            Srv = Directory.CreateDirectory(Path.Combine(root, "srv")).FullName;
            File.WriteAllLines(Path.Combine(Srv, "list"), records);
            Port = FreePort();
            // The stubs folder is found four levels above the test binaries.
            string stubs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs");
            ProcessStartInfo si = new ProcessStartInfo("python3", Path.Combine(stubs, "server.py") + " " + Port + " " + Srv);
            si.UseShellExecute = false;
            si.RedirectStandardOutput = true;
            si.RedirectStandardError = true;
            server = Process.Start(si);
            // The handler is attached before BeginErrorReadLine, so no early line is missed.
            server.ErrorDataReceived += (s, e) => { lock (requests) requests.AppendLine(e.Data); };
            server.BeginErrorReadLine();
            // Blocks until the server writes its first stdout line, so the client is never run
            // before the server has started.
            server.StandardOutput.ReadLine();
            File.WriteAllLines(Path.Combine(App, "UpdateSetting.info"), settings);
            // ServerUrl is appended after the caller's settings, and since ReadCSetting lets the
            // later line win, this URL takes precedence over any ServerUrl passed in.
            File.AppendAllText(Path.Combine(App, "UpdateSetting.info"), "ServerUrl=http://127.0.0.1:" + Port + "\n");
        }

        /// <summary>
        /// 服务器替身收到的请求，等到其中出现waitFor（最后一个请求）为止，最多10秒
        /// </summary>
        public string Requests(string waitFor)
        {
            // Polls up to 101 times at 100 ms intervals and then returns the log anyway, so a
            // failing assertion shows what was received.
            for (int i = 0; ; i++)
            {
                string log;
                lock (requests)
                {
                    log = requests.ToString();
                }
                if (log.Contains(waitFor) || i == 100)
                {
                    return log;
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// 一条服务器列表记录，GUID即服务器目录中的文件名
        /// </summary>
        public static string Record(string guid, string name, string ver, string savePath = "", bool reg = false, bool restart = false,
            int copyType = 0, bool zip = false, string newVer = null, bool rollBack = false, string stop = "", string start = "")
        {
            // The record has 17 fields: the version string fills fields 11 and 12, and the size is
            // always 1. For example, Record("g1","a.txt","2") gives
            // "a.txt|@2|@1|@a.txt|@False|@False|@0|@g1|@|@False|@False|@0|@0|@g1.zip|@False|@|@".
            return string.Join("|@", name, ver, 1, name, reg, restart, copyType, guid, savePath, zip,
                newVer != null, (newVer ?? "0.0").Replace(".", "|@"), guid + ".zip", rollBack, stop, start);
        }

        /// <summary>
        /// 服务器替身提供的文件
        /// </summary>
        public void Serve(string guid, string content)
        {
            File.WriteAllText(Path.Combine(Srv, guid), content);
        }

        /// <summary>
        /// 程序目录中的文件，不存在时为null
        /// </summary>
        public string Read(string name)
        {
            string path = Path.Combine(App, name);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        /// <summary>
        /// 像用户一样在程序目录中启动客户端，返回退出码
        /// </summary>
        public int Run()
        {
            // The flags are static and would otherwise carry over from an earlier Run in the same
            // process.
            Pub.NeedReStart = Pub.NeedRegFile = Pub.NeedUnZipFile = false;
            Directory.SetCurrentDirectory(App);
            TextWriter stdout = Console.Out;
            StringWriter sw = new StringWriter();
            Console.SetOut(sw);
            try
            {
                return Program.Main(new string[0]);
            }
            finally
            {
                // Restoring in finally means the output is captured even when Main throws.
                Console.SetOut(stdout);
                Output = sw.ToString();
            }
        }

        /// <summary>
        /// 一个没有程序监听的端口
        /// </summary>
        public static int FreePort()
        {
            // Port 0 lets the operating system choose a port; it is freed again before the method
            // returns.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            // Moves the current directory out of the tree first, because Windows cannot delete a
            // folder that is the process's current directory.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            // The parent of App is the GUID root, so both app and srv are deleted.
            Directory.Delete(Path.GetDirectoryName(App), true);
        }
    }
}
