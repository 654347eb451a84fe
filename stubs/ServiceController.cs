// Stand-in for the Windows service manager, compiled into the client in place of System.ServiceProcess
// when the build is not on Windows. Each service is a file, named after it, in the folder that the
// environment variable NETTRANS_SERVICES names (no variable: no services); Stop writes Stopped into
// it, Start writes Running, and WaitForStatus waits until it holds the status.
namespace System.ServiceProcess
{
    using System;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// 服务的状态
    /// </summary>
    public enum ServiceControllerStatus
    {
        Stopped = 1
    }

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
        /// 等待服务进入指定的状态，超时则抛出异常
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (File.ReadAllText(file) != desiredStatus.ToString())
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("服务" + ServiceName + "未能在时限内进入" + desiredStatus + "状态");
                }
                Thread.Sleep(100);
            }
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
