/*
 * Runs one update pass in the current directory. It reads the settings, asks the handler for the
 * files to update, and downloads and installs each one. The unzip, register and restart steps run
 * only when the static Pub flags are set by then. It then checks for rollback, saves, prints the
 * log and checks for a self-update.
 */
namespace NetTrans
{
    using System;
    using System.Collections.Generic;
    using ClientSettingOperator;
    using Pub;

    /// <summary>
    /// 客户端的启动：检查并实施升级，程序目录为当前目录
    /// </summary>
    public class Program
    {
        /// <summary>
        /// 依次检查、下载、升级、解压缩、注册、重启、回滚、保存，再打印日志并升级自身
        /// </summary>
        public static int Main(string[] args)
        {
            NetTransHandler handler = new NetTransHandler(CSettingOper.ReadCSetting(), ".");
            Dictionary<string, UpdateFileInfo> files = handler.GetNeedUpdate();
            foreach (KeyValuePair<string, UpdateFileInfo> p in files)
            {
                // A null entry reports a failure, and its key is the message that gets printed.
                // The return comes before any save, so the settings stay as they were.
                if (p.Value == null)
                {
                    Console.WriteLine(p.Key);
                    return 1;
                }
                // Because && short-circuits, the state is checked only after a successful
                // download, and only files that are still Downed get installed.
                if (handler.DownLoadFile(p.Value) && p.Value.UpdateState == emUpdateState.Downed)
                {
                    handler.UpDateFile(p.Value);
                }
            }
            string message;
            // These flags are static and are not cleared here, so a second call in the same
            // process sees whatever the previous call left.
            if (Pub.NeedUnZipFile)
            {
                handler.UnZipFiles(files, out message);
            }
            if (Pub.NeedRegFile)
            {
                handler.RegFiles(files);
            }
            if (Pub.NeedReStart)
            {
                handler.BeginRestart(files);
            }
            handler.CheckIfRollBack(files);
            handler.SaveAndClosed();
            foreach (string s in handler.GetLogInfo())
            {
                Console.WriteLine(s);
            }
            handler.CheckIfUpdateSelf();
            return 0;
        }
    }
}
