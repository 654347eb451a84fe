/*
 * Self-update helper. It waits until no process named NetTrans is running, then copies every file
 * under _updatesystemtempfiles, including subfolders, into the current directory and overwrites
 * existing files.
 */
namespace NetTrans.Update
{
    using System;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// 升级客户端自身，与NetTrans.exe部署在同一程序目录，由客户端在该目录中启动
    /// </summary>
    public class Program
    {
        /// <summary>
        /// 等客户端退出后，把_updatesystemtempfiles中的文件连同子目录复制到程序目录，覆盖旧文件
        /// </summary>
        public static void Main(string[] args)
        {
            foreach (Process p in Process.GetProcessesByName("NetTrans"))
            {
                p.WaitForExit();
            }
            // The path is resolved against the current directory; if the folder is missing,
            // GetFiles throws.
            string from = Path.GetFullPath("_updatesystemtempfiles");
            foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                // Strips the folder prefix and its separator to get a path relative to the current
                // directory; for example "…\_updatesystemtempfiles\lib\x.dll" becomes "lib\x.dll".
                string to = f.Substring(from.Length + 1);
                // A top-level file has an empty directory name, and Directory.CreateDirectory
                // would throw on an empty string.
                if (Path.GetDirectoryName(to).Length > 0)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                }
                File.Copy(f, to, true);
            }
        }
    }
}
