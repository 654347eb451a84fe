// Stand-in for the Windows service manager, compiled into the client in place of System.ServiceProcess
// when the build is not on Windows. Each service is a file, named after it, in the folder that the
// environment variable NETTRANS_SERVICES names (no variable: no services); Stop writes Stopped into
// it and Start writes Running.
namespace System.ServiceProcess
{
    using System;
    using System.IO;

    /// <summary>
    /// Windows服务的替身
    /// </summary>
    public class ServiceController
    {
        private string file;

        /// <summary>
        /// 服务名
        /// </summary>
        public string ServiceName
        {
            get { return Path.GetFileName(file); }
        }

        /// <summary>
        /// 列出所有服务
        /// </summary>
        public static ServiceController[] GetServices()
        {
            string folder = Environment.GetEnvironmentVariable("NETTRANS_SERVICES");
            if (string.IsNullOrEmpty(folder))
            {
                return new ServiceController[0];
            }
            return Array.ConvertAll(Directory.GetFiles(folder), f => new ServiceController { file = f });
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        public void Stop()
        {
            File.WriteAllText(file, "Stopped");
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        public void Start()
        {
            File.WriteAllText(file, "Running");
        }
    }
}
