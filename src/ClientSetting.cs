/*
 * Holds the client's update settings and stores them as "name=value" lines in UpdateSetting.info,
 * encoded as UTF-8. ReadCSetting fills the five named fields from their lines, and every other
 * line that holds an '=' becomes an entry in fileVers. WriteCSetting writes the five fields first,
 * then the file versions, and replaces the whole file. A read followed by a write keeps every
 * setting and file version but drops lines without '='.
 */
namespace ClientSettingOperator
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// 客户端设置信息
    /// </summary>
    public class ClientSetting
    {
        /// <summary>
        /// 升级服务器地址
        /// </summary>
        public string ServerUrl = string.Empty;

        /// <summary>
        /// 代理地址，为空时直接访问升级服务器
        /// </summary>
        public string ProxyUrl = string.Empty;

        /// <summary>
        /// 程序主版本号
        /// </summary>
        public int MainVer;

        /// <summary>
        /// 程序子版本号
        /// </summary>
        public int ChildVer;

        /// <summary>
        /// 访问服务器的超时（秒）
        /// </summary>
        public int TimeOut = 30;

        /// <summary>
        /// 各文件的版本，键为相对于程序目录的路径
        /// </summary>
        public Dictionary<string, string> fileVers = new Dictionary<string, string>();
    }

    /// <summary>
    /// 读写程序目录中的设置文件UpdateSetting.info，每行一个“名称=值”
    /// </summary>
    public static class CSettingOper
    {
        /// <summary>
        /// The path is relative, so it resolves against the process's current directory, which must
        /// be the program folder when either method is called.
        /// </summary>
        private const string SettingFile = "UpdateSetting.info";

        /// <summary>
        /// 读取客户端设置，设置名以外的行为文件版本
        /// </summary>
        public static ClientSetting ReadCSetting()
        {
            ClientSetting cs = new ClientSetting();
            // There is no fallback, so a missing settings file makes ReadAllLines throw and no
            // settings are returned.
            foreach (string line in File.ReadAllLines(SettingFile, Encoding.UTF8))
            {
                int i = line.IndexOf('=');
                if (i < 0)
                {
                    // Blank lines and other lines without '=' are skipped, and the next write does
                    // not keep them.
                    continue;
                }
                string name = line.Substring(0, i).Trim();
                string value = line.Substring(i + 1).Trim();
                switch (name)
                {
                    case "ServerUrl": cs.ServerUrl = value; break;
                    case "ProxyUrl": cs.ProxyUrl = value; break;
                    // A non-numeric value makes int.Parse throw, which fails the whole read.
                    case "MainVer": cs.MainVer = int.Parse(value); break;
                    case "ChildVer": cs.ChildVer = int.Parse(value); break;
                    case "TimeOut": cs.TimeOut = int.Parse(value); break;
                    // Matching is case-sensitive, so "mainver=2" is stored as a file version. When
                    // a name appears twice, the later line overwrites the earlier one.
                    default: cs.fileVers[name] = value; break;
                }
            }
            return cs;
        }

        /// <summary>
        /// 保存客户端设置
        /// </summary>
        public static void WriteCSetting(ClientSetting cs)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("ServerUrl=" + cs.ServerUrl);
            sb.AppendLine("ProxyUrl=" + cs.ProxyUrl);
            sb.AppendLine("MainVer=" + cs.MainVer);
            sb.AppendLine("ChildVer=" + cs.ChildVer);
            sb.AppendLine("TimeOut=" + cs.TimeOut);
            foreach (KeyValuePair<string, string> p in cs.fileVers)
            {
                sb.AppendLine(p.Key + "=" + p.Value);
            }
            File.WriteAllText(SettingFile, sb.ToString(), Encoding.UTF8);
        }
    }
}
