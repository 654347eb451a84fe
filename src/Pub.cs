/*
 * Shared folder patterns and process-wide flags, plus the parsed form of one line from the
 * server's file list. The static flags on Pub are read by Program.Main after the install loop.
 * They keep their values for the life of the process, which is why the tests clear them before
 * each run. UpdateFileInfo takes its fields by position from a record split on a string separator.
 */
namespace Pub
{
    using System;

    /// <summary>
    /// 升级过程共用的目录与标志
    /// </summary>
    public class Pub
    {
        /// <summary>
        /// 临时文件存储目录，相对于程序目录，{0}为时间戳
        /// </summary>
        public const string TempSavePath = @"UpdateTemp\{0}";

        /// <summary>
        /// 备份文件存储目录，相对于程序目录，{0}为时间戳
        /// </summary>
        public const string TempBackUpPath = @"UpdateBackUp\{0}";

        /// <summary>
        /// 是否有文件等待重启
        /// </summary>
        public static bool NeedReStart;

        /// <summary>
        /// 是否有文件等待注册
        /// </summary>
        public static bool NeedRegFile;

        /// <summary>
        /// 是否有文件等待解压缩
        /// </summary>
        public static bool NeedUnZipFile;
    }

    /// <summary>
    /// 升级文件的状态
    /// </summary>
    public enum emUpdateState
    {
        /// <summary>
        /// Program.Main installs a file only if it is still in this state after DownLoadFile
        /// returns true.
        /// </summary>
        Downed,
        WaitUnZip,
        WaitReg,
        /// <summary>
        /// StepTests expects a file that needs a restart to sit here after UpDateFile and to move
        /// to Success after BeginRestart.
        /// </summary>
        WaitReStart,
        Success,
        Failed,
        RollBack
    }

    /// <summary>
    /// 升级服务器列出的一个升级文件
    /// </summary>
    public class UpdateFileInfo
    {
        public string FileName;
        public string FileVar;
        public long FileSize;
        public bool NeedReg;
        public bool NeedReStart;
        public int CopyType;
        public string GUID;
        public string SavePath;
        public bool IsZipFile;
        public bool IfUpdateMainVer;
        public int NewMainVer;
        public int NewChildVer;
        public string ZipFileName;
        public bool IfRollBack;
        public string StopServices;
        public string StartServices;
        public emUpdateState UpdateState;
        public string Memo;

        /// <summary>
        /// 拆分服务器文件列表中的一条记录
        /// </summary>
        /// <param name="record">一条记录</param>
        /// <param name="separator">字段分隔符</param>
        public UpdateFileInfo(string record, string separator)
        {
            // StringSplitOptions.None keeps empty fields, so an empty save path or service list
            // does not shift the later positions. A record with fewer than 17 fields throws
            // IndexOutOfRangeException.
            string[] f = record.Split(new string[] { separator }, StringSplitOptions.None);
            FileName = f[0];
            FileVar = f[1];
            FileSize = long.Parse(f[2]);
            // bool.Parse accepts "True" and "False" in any case, which matches the output of
            // bool.ToString used by the test records.
            NeedReg = bool.Parse(f[4]);
            NeedReStart = bool.Parse(f[5]);
            CopyType = int.Parse(f[6]);
            GUID = f[7];
            SavePath = f[8];
            IsZipFile = bool.Parse(f[9]);
            IfUpdateMainVer = bool.Parse(f[10]);
            // The version is carried in two fields, 11 and 12; Client.Record turns "2.5" into
            // "2|@5", so NewMainVer is 2 and NewChildVer is 5.
            NewMainVer = int.Parse(f[11]);
            NewChildVer = int.Parse(f[12]);
            ZipFileName = f[13];
            IfRollBack = bool.Parse(f[14]);
            StopServices = f[15];
            StartServices = f[16];
        }
    }
}
