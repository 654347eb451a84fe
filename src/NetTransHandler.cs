namespace NetTrans
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Net;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Policy;
    using System.ServiceProcess;
    using System.Text;
    using ICSharpCode.SharpZipLib.Zip;
    using ClientSettingOperator;
    using Pub;
    
    
    /// <summary>
    /// 提供客户端传输的基本功能，如更新管理
    /// </summary>
    public class NetTransHandler
    {
        
        /// <summary>
        /// 客户端设置信息
        /// </summary>
        private ClientSetting cs;

        /// <summary>
        /// 客户端的操作日志信息
        /// </summary>
        private List<string> logs;
        
        /// <summary>
        /// 获取日志信息
        /// </summary>
        public List<string> GetLogInfo()
        {
            return logs;
        }

        /// <summary>
        /// 临时文件存储目录
        /// </summary>
        private string TempSavePath;
        
        /// <summary>
        /// 备份文件存储目录
        /// </summary>
        private string TempBackUpPath;
        
        /// <summary>
        /// 程序运行部署的目录
        /// </summary>
        private string appPath;

        private bool BuildFolder;

        /// <summary>
        /// 是否已经回滚
        /// </summary>
        private bool RollBacked;
        
        /// <summary>
        /// 创建传输引擎
        /// </summary>
        /// <param name="cs">传入的客户端设置信息</param>
        /// <param name="appPath">程序运行部署的目录</param>
        public NetTransHandler(ClientSetting cs,string appPath)
        {
            this.cs = cs;
            logs = new List<string>();
            log(DateTime.Now+"\t"+"启动传输引擎"+"\t"+"成功！");
            TempSavePath=string.Format(Pub.TempSavePath,DateTime.Now.ToString("yyyyMMddhhmmss"));
            TempBackUpPath = string.Format(Pub.TempBackUpPath,DateTime.Now.ToString("yyyyMMddHHmmss"));
            this.appPath = appPath;
            if(Directory.Exists( appPath+"\\_updatesystemtempfiles"))
            {
                Directory.Delete(appPath+"\\_updatesystemtempfiles",true);
            }
        }
        
        /// <summary>
        /// 创建临时目录
        /// </summary>
        private void BuildTempDir()
        {
            if (!Directory.Exists(TempSavePath))
            {
                Directory.CreateDirectory(TempSavePath);
                log(DateTime.Now + "\t" + "创建临时保存目录" + TempSavePath+ "\t" + "成功！");
            }
            if (!Directory.Exists(TempBackUpPath))
            {
                Directory.CreateDirectory(TempBackUpPath);
                log(DateTime.Now + "\t" + "创建备份目录" + TempBackUpPath + "\t" + "成功！");
            }
        }
        
        /// <summary>
        /// 获取升级文件列表
        /// </summary>
        public Dictionary<string,UpdateFileInfo> GetNeedUpdate()
        {

            HttpWebRequest request;
            WebResponse response;
            Stream receivedata;
            string strfilelist;
            StreamReader sr;

            try
            {
                WebRequest.DefaultWebProxy = null;
                request = (HttpWebRequest)System.Net.WebRequest.Create(BuildUri("querytype=list&ver=" + cs.MainVer + "." + cs.ChildVer));
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidResult);
                request.UserAgent = @"Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.0; Trident/4.0; SLCC1; .NET CLR 2.0.50727; .NET CLR 3.0.30729; .NET CLR 3.5.30729; InfoPath.2)";
                request.Method = "GET";
                request.ContentType = "text/html";
                request.Timeout = cs.TimeOut*1000;
                response = request.GetResponse();
                receivedata = response.GetResponseStream();
                using (sr = new StreamReader(receivedata))
                {
                    strfilelist = sr.ReadToEnd();
                }
                if (strfilelist.Length == 0)
                {
                    return new Dictionary<string, UpdateFileInfo>();
                }
                string[] allfile = strfilelist.Split(new string[] { "|!" }, StringSplitOptions.None);
                Dictionary<string,UpdateFileInfo> files = new Dictionary<string, UpdateFileInfo>();
                foreach (string s in allfile)
                {
                
                    UpdateFileInfo uf = new UpdateFileInfo(s, "|@");
                    files.Add(((uf.SavePath + (string.IsNullOrEmpty(uf.SavePath) ? "" : "\\") + uf.FileName).Replace(@"\\", @"\")), uf);
                }
                Dictionary<string, UpdateFileInfo> needupfiles = new Dictionary<string, UpdateFileInfo>();
                foreach (KeyValuePair<string,UpdateFileInfo> p in files)
                {
                    if(!cs.fileVers.ContainsKey(p.Key))
                    {
                        needupfiles.Add(p.Key,p.Value);
                    }
                    else
                    {
                        if (cs.fileVers[p.Key] != p.Value.FileVar)
                        {
                            needupfiles.Add(p.Key, p.Value);
                        }
                    }
                }
                request.Timeout = 500000;
                if (needupfiles.Count > 0)
                {
                    BuildTempDir();
                }
                log(DateTime.Now + "\t" + "获取升级文件列表" + "\t" + "成功！");
                return needupfiles;
            }
            catch (Exception ex)
            {
                Dictionary<string, UpdateFileInfo> myerrors = new Dictionary<string, UpdateFileInfo>(1);
                myerrors.Add(ex.Message, null);
                return myerrors;
            }           
        }
        
        /// <summary>
        /// 证书验证回调函数
        /// </summary>
        public bool CheckValidResult(object sender, X509Certificate f, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        
        /// <summary>
        /// 记录操作日志
        /// </summary>
        private void log(string p)
        {
            logs.Add(p);
            
        }
        
        /// <summary>
        /// 构造访问的Uri
        /// </summary>
        private string BuildUri(string args)
        {
            System.Text.StringBuilder uri = new System.Text.StringBuilder();
            string strNeed;
            if (cs.ProxyUrl.Length == 0)
            {
                uri.Append(cs.ServerUrl);
                strNeed = string.Empty;
            }
            else
            {
                string[] t = cs.ServerUrl.Split('/');
                string thisargs = String.Empty;
                if (t.Length > 3)
                {
                    for (int i = 3; i < t.Length; i++)
                    {
                        thisargs = thisargs + @"/" + t[i];
                    }
                }
                uri.Append(cs.ProxyUrl);
                strNeed = "NeedProxy=1&";
            }
            uri.Append("/update.axd?");
            uri.Append(strNeed);
            uri.Append(args);
            return uri.ToString();
        }
        
        /// <summary>
        /// 下载升级文件
        /// </summary>
        public bool DownLoadFile(UpdateFileInfo updateFileInfo)
        {
            DateTime d1 = DateTime.Now;

            WebClient myWebClient = new WebClient();
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidResult);
            myWebClient.Headers.Add("User-Agent:Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.0; Trident/4.0; SLCC1; .NET CLR 2.0.50727; .NET CLR 3.0.30729; .NET CLR 3.5.30729; InfoPath.2)");
            try
            {
                //如果不用备份的，是已经存在的文件，类型为1，直接跳过下载
                bool exsits = File.Exists(appPath + "\\" + updateFileInfo.SavePath + "\\" + updateFileInfo.FileName);
                if (updateFileInfo.CopyType == 1 && exsits)
                {
                    if (updateFileInfo.IfRollBack)
                    {
                        updateFileInfo.UpdateState = emUpdateState.RollBack;
                    }
                    else
                    {
                        updateFileInfo.UpdateState = emUpdateState.Success;
                    }
                    log(DateTime.Now + "\t" + updateFileInfo.FileName + "已经存在，按照覆盖规则不升级该文件，因此跳过下载！\t" + "成功！");
                    UpdateLocationFileVer(updateFileInfo);
                    SaveUpdateFileState(updateFileInfo);
                    return true;
                }
                if (updateFileInfo.CopyType == 2)
                {
                    if (!exsits)
                    {
                        if (updateFileInfo.IfRollBack)
                        {
                            updateFileInfo.UpdateState = emUpdateState.RollBack;
                        }
                        else
                        {
                            updateFileInfo.UpdateState = emUpdateState.Success;
                        }
                        log(DateTime.Now + "\t" + updateFileInfo.FileName + "在客户端不存在，按照覆盖规则不升级该文件，因此跳过下载！\t" + "成功！");
                        UpdateLocationFileVer(updateFileInfo);
                        SaveUpdateFileState(updateFileInfo);
                        return true;
                    }
                }
                if (updateFileInfo.IsZipFile)
                    myWebClient.DownloadFile(BuildUri("querytype=d&f=" + updateFileInfo.GUID), CheckInside(TempSavePath, TempSavePath + "/" + updateFileInfo.ZipFileName));
                else
                    myWebClient.DownloadFile(BuildUri("querytype=d&f=" + updateFileInfo.GUID), CheckInside(TempSavePath, TempSavePath + "/" + updateFileInfo.FileName));

                log(DateTime.Now + "\t" + "下载升级文件" + (updateFileInfo.FileName) + @",耗时：" + (DateTime.Now - d1).TotalSeconds + "秒！\t" + "成功！");
                updateFileInfo.UpdateState = emUpdateState.Downed;
                return true;
            }
            catch (Exception ex)
            {
                updateFileInfo.UpdateState = emUpdateState.Failed;
                updateFileInfo.Memo = ex.Message;
                log(DateTime.Now + "\t" + "下载升级文件" + (updateFileInfo.FileName) + @",耗时：" + (DateTime.Now - d1).TotalSeconds + "秒！\t" + "失败！原因：" +  ex.Message);
                return false;
            }
           

        }
        
        /// <summary>
        /// 更新文件
        /// </summary>
        public bool UpDateFile(UpdateFileInfo updateFileInfo)
        {
            if (updateFileInfo.UpdateState == emUpdateState.Failed)
            {
                return false;
            }
            try
            {
                string[] adirs = Directory.GetDirectories(Pub.TempBackUpPath.Replace(@"\{0}", ""));
                Array.Sort(adirs);
                if (adirs.Length > 10)
                {
                    Directory.Delete(appPath + @"\" + adirs[0], true);
                    Directory.Delete(appPath + @"\" + adirs[1], true);
                    log(DateTime.Now + "\t" + "备份数过多，删除旧的备份\t" + "成功！");


                }
                File.Copy(appPath + "\\"+"UpdateSetting.info", appPath + @"\" + TempBackUpPath + @"\" + "UpdateSetting.info", true);
                CheckInside(appPath, appPath + @"\" + updateFileInfo.SavePath + @"\" + updateFileInfo.FileName);
                CheckInside(appPath + @"\" + TempBackUpPath, appPath + @"\" + TempBackUpPath + @"\" + updateFileInfo.SavePath + @"\" + updateFileInfo.FileName);
                StopServices(updateFileInfo.StopServices);
                if (!Directory.Exists(appPath + @"\" + updateFileInfo.SavePath))
                {
                    Directory.CreateDirectory(appPath + @"\" + updateFileInfo.SavePath);
                }
                //如果已经存在，先备份
                if (File.Exists(appPath + @"\" + updateFileInfo.SavePath + @"\" + updateFileInfo.FileName))
                {
                    Directory.CreateDirectory(appPath + @"\" + TempBackUpPath + @"\" + updateFileInfo.SavePath);
                    File.Copy(appPath + @"\" + updateFileInfo.SavePath + @"\" + updateFileInfo.FileName, appPath + @"\" + TempBackUpPath + @"\" + updateFileInfo.SavePath + @"\" + updateFileInfo.FileName, true);
                }
                if (!updateFileInfo.IsZipFile)
                    File.Copy(appPath + @"\" + TempSavePath + @"\" + updateFileInfo.FileName
                    , appPath + @"\" + updateFileInfo.SavePath + @"\" + updateFileInfo.FileName, true);

                log(DateTime.Now + "\t" + "实施升级文件" + (updateFileInfo.FileName) + @"旧文件备份在" + updateFileInfo.SavePath + @"\" + updateFileInfo.FileName + "\t" + "成功！");
                if (updateFileInfo.NeedReStart)
                {
                    Pub.NeedReStart = true;
                    updateFileInfo.UpdateState = emUpdateState.WaitReStart;
                }
                if (updateFileInfo.NeedReg)
                {
                    Pub.NeedRegFile = true;
                    updateFileInfo.UpdateState = emUpdateState.WaitReg;
                }
                if (updateFileInfo.IsZipFile)
                {
                    Pub.NeedUnZipFile = true;
                    updateFileInfo.UpdateState = emUpdateState.WaitUnZip;
                }
                if ((!updateFileInfo.NeedReg) && (!updateFileInfo.NeedReStart) && !updateFileInfo.IsZipFile)
                {

                    updateFileInfo.UpdateState = emUpdateState.Success;
                }
                UpdateLocationFileVer(updateFileInfo);
                SaveUpdateFileState(updateFileInfo);
                StartServices(updateFileInfo.StartServices);
                if (updateFileInfo.IfUpdateMainVer)
                {
                    cs.MainVer = updateFileInfo.NewMainVer;
                    cs.ChildVer = updateFileInfo.NewChildVer;
                    log(DateTime.Now + "\t" + "实施升级文件" + (updateFileInfo.FileName) + @"的时候，按照服务器的设置将程序版本号升级为" + cs.MainVer + "." + cs.ChildVer+ "\t" + "成功！");
                }
                return true;
            }
            catch (Exception ex)
            {
                log(DateTime.Now + "\t" + "实施升级文件过程中发生错误！错误原因为" + ex.Message + "\t" + "失败！");
                StartServices(updateFileInfo.StartServices);
                return false;
            }
        }

        
        /// <summary>
        /// 确认路径位于指定目录之内
        /// </summary>
        private static string CheckInside(string baseDir, string path)
        {
            string root = Path.GetFullPath((baseDir + "\\").Replace('\\', '/'));
            string full = Path.GetFullPath(path.Replace('\\', '/'));
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("路径超出目录范围：" + path);
            }
            return path;
        }

        /// <summary>
        /// 停止windows服务
        /// </summary>
        private void StopServices(string p)
        {
            try
            {
                if (string.IsNullOrEmpty(p))
                    return;
                string[] services_need_stop = p.Split(';');

                ServiceController[] allservices = ServiceController.GetServices();
                foreach (ServiceController crs in allservices)
                {
                    foreach (string s in services_need_stop)
                    {
                        if (crs.ServiceName.Equals(s,StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                crs.Stop();
                                crs.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(cs.TimeOut));
                                break;
                            }
                            catch(Exception ex)
                            {
                                log(DateTime.Now + "\t" + "停止服务" + crs.ServiceName + "时失败！失败原因为" + ex.Message + "\t" + "失败！");
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                log(DateTime.Now + "\t" + "停止服务时失败！失败原因为" + ex.Message + "\t" + "失败！");
            }
        }
        
        /// <summary>
        /// 启动windows服务
        /// </summary>
        private void StartServices(string p)
        {
            if (string.IsNullOrEmpty(p))
                return;
            string[] services_need_start = p.Split(';');

            ServiceController[] allservices = ServiceController.GetServices();
            foreach (ServiceController crs in allservices)
            {
                foreach (string s in services_need_start)
                {
                    if (crs.ServiceName.Equals(s,StringComparison.OrdinalIgnoreCase))
                        try
                        {
                            crs.Start();
                            break;
                        }
                        catch(Exception ex)
                        {
                            log(DateTime.Now + "\t" + "启动服务" + crs.ServiceName + "时失败！失败原因为" + ex.Message + "\t" + "失败！");
                        }
                }
            }
        }
        
        /// <summary>
        /// 因为文件太多，将文件操作结果使用文本保存
        /// </summary>
        public void SaveUpdateFileState(UpdateFileInfo file)
        {
            string s = GetUpdateFileString(file);
           
            using (StreamWriter sw = new StreamWriter(appPath + @"\" + TempSavePath + @"\" + "UpdateSetting.info", true, Encoding.UTF8))
            {
                sw.Write(s);
            }
            
        }

        private string GetUpdateFileString(UpdateFileInfo file)
        {
            System.Text.StringBuilder sb = new StringBuilder();
            sb.Append(file.FileName);
            sb.Append("|@");
            sb.Append(file.FileVar);
            sb.Append("|@");
            sb.Append(file.FileSize);
            sb.Append("|@");
            sb.Append(file.FileName);
            sb.Append("|@");
            sb.Append(file.NeedReg);
            sb.Append("|@");
            sb.Append(file.NeedReStart);
            sb.Append("|@");
            sb.Append(file.CopyType);
            sb.Append("|@");
            sb.Append(file.GUID);
            sb.Append("|@");
            sb.Append(file.SavePath);
            sb.Append("|@");
            sb.Append(file.IsZipFile);
            sb.Append("|@");
            sb.Append(file.IfUpdateMainVer);
            sb.Append("|@");
            sb.Append(file.NewMainVer);
            sb.Append("|@");
            sb.Append(file.NewChildVer);
            sb.Append("|@");
            sb.Append(file.ZipFileName);
            sb.Append("|!");
            return sb.ToString();
        }
        
        /// <summary>
        /// 设置新的版本号
        /// </summary>
        private void UpdateLocationFileVer(UpdateFileInfo updateFileInfo)
        {
            string key = (updateFileInfo.SavePath + (string.IsNullOrEmpty(updateFileInfo.SavePath) ? "" : "\\") + updateFileInfo.FileName).Replace(@"\\", @"\");
            if (cs.fileVers.ContainsKey(key))
            {
                cs.fileVers[key] = updateFileInfo.FileVar;
            }
            else
            {
                cs.fileVers.Add(key, updateFileInfo.FileVar);
            }
        }

        //当传输引擎被关闭的时候会这样做
        /// <summary>
        /// 保存操作日志文件并关闭
        /// </summary>
        public void SaveAndClosed()
        {
            if (Directory.Exists(appPath + "\\" + TempSavePath))
            {
                Directory.Delete(appPath + "\\" + TempSavePath, true);
            }
            if (!RollBacked)
            {
                CSettingOper.WriteCSetting(cs);
            }
            if (File.Exists("Log.log"))
            {
                FileInfo fi = new FileInfo("Log.log");
                if (fi.Length > (1024 * 64))
                {
                    fi.Delete();
                }
            }
            using (StreamWriter sw = new StreamWriter("Log.log", true, Encoding.UTF8))
            {
                foreach (string s in logs)
                {
                    sw.WriteLine(s);
                }
            }
        }
        

        /// <summary>
        /// 判定是否需要更新自己
        /// </summary>
        public void CheckIfUpdateSelf()
        {
            if (Directory.Exists(appPath + "\\_updatesystemtempfiles"))
            {
                if (File.Exists(appPath + "\\update.exe"))
                {
                    Process process = new Process();
                    process.StartInfo.FileName = appPath + "\\update.exe";
                    process.Start();
                }
            }
        }
        
        /// <summary>
        /// 注册文件
        /// </summary>
        public bool RegFiles(Dictionary<string, UpdateFileInfo> files)
        {
            Process process;
            try
            {
                process = new Process();
                process.StartInfo.FileName = "regsvr32";
                process.StartInfo.CreateNoWindow = true;
                foreach (KeyValuePair<string, UpdateFileInfo> u in files)
                {
                    if (u.Value.NeedReg)
                    {
                        //执行可执行文件
                        if (u.Value.UpdateState == emUpdateState.WaitReg)
                        {
                            process.StartInfo.Arguments=" \""+ (appPath+@"\" + u.Value.SavePath + @"\" + u.Value.FileName).Replace("//", "\\").Replace("/", "\\").Replace("\"", "") + "\"";
                            process.Start();
                            process.WaitForExit();
                            if (process.ExitCode != 0)
                            {
                                u.Value.UpdateState = emUpdateState.Failed;
                                log(DateTime.Now + "\t" + "注册文件" + u.Value.SavePath + "\\" + u.Value.FileName + "\t" + "失败！退出码为" + process.ExitCode);
                                continue;
                            }
                            log(DateTime.Now + "\t" + "注册文件" + u.Value.SavePath + "\\" + u.Value.FileName + "\t" + "成功！");
                            if (u.Value.NeedReStart)
                            {
                                u.Value.UpdateState = emUpdateState.WaitReStart;
                            }
                            else
                            {
                                u.Value.UpdateState = emUpdateState.Success;
                            }
                        }
                    }
                }
                process.Close();
                return true;
            }
            catch (Exception ex)
            {
                log(DateTime.Now + "\t" + "注册文件时发生错误！" + ex.Message + "\t" + "失败！");
                return false;
            }
            
        }
        
        /// <summary>
        /// 解压缩文件
        /// </summary>
        public bool UnZipFiles(Dictionary<string,UpdateFileInfo> files,out string Message)
        {
            Message = string.Empty;
            try
            {
                foreach (KeyValuePair<string, UpdateFileInfo> u in files)
                {
                    if (u.Value.IsZipFile)
                    {
                        if (u.Value.UpdateState == emUpdateState.WaitUnZip)
                        {
                            byte[] buffer = new byte[4096];
                            using (FileStream fs = File.OpenRead(appPath + @"\" + TempSavePath + @"\" + u.Value.ZipFileName))
                            {
                                int n = 0;
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    while ((n = fs.Read(buffer, 0, 4096)) != 0)
                                    {
                                        ms.Write(buffer, 0, n);
                                    }
                                    ms.Flush();
                                    ms.Position = 0;
                                    
                                    using (MemoryStream baout = new MemoryStream())
                                    {

                                        using (ZipInputStream zip_in_s = new ZipInputStream(ms))
                                        {
                                            zip_in_s.GetNextEntry();
                                            n = 0;
                                            while ((n = zip_in_s.Read(buffer, 0, 4096)) != 0)
                                            {
                                                baout.Write(buffer, 0, n);
                                            }
                                            zip_in_s.Flush();
                                        }
                                        baout.Flush();
                                        buffer = baout.ToArray();                                 
                                    }  
                                }
                                using (FileStream fs_out = File.Open(CheckInside(appPath, (appPath + "\\" + u.Value.SavePath + "\\" + u.Value.FileName).Replace("/", "\\")),
                                     FileMode.Create))
                                {
                                    fs_out.Write(buffer, 0, buffer.Length);                                 
                                }
                            }
                            log(DateTime.Now + "\t" + "解压缩文件" + u.Value.FileName + "成功！" + "\t" + "成功！");
                            if (u.Value.NeedReg)
                            {
                                u.Value.UpdateState = emUpdateState.WaitReg;
                            }
                            else if (u.Value.NeedReStart)
                            {
                                u.Value.UpdateState = emUpdateState.WaitReStart;
                            }
                            else
                            {
                                u.Value.UpdateState = emUpdateState.Success;
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                log(DateTime.Now + "\t" + "解压缩文件时发生错误！" + ex.Message + "\t" + "失败！");
                Message = ex.Message;
                return false;
            }

        }


        /// <summary>
        /// 启动新的服务
        /// </summary>
        public void BeginRestart(Dictionary<string,UpdateFileInfo> files)
        {
            foreach (KeyValuePair<string, UpdateFileInfo> u in files)
            {
                SaveUpdateFileState(u.Value);
                if (u.Value.UpdateState == emUpdateState.WaitReStart)
                {
                    u.Value.UpdateState = emUpdateState.Success;
                }
            }
        }
        
        /// <summary>
        /// 监测是否需要回滚
        /// </summary>
        public void CheckIfRollBack(Dictionary<string,UpdateFileInfo> files)
        {
            foreach (KeyValuePair<string, UpdateFileInfo> u in files)
            {
                if ((u.Value.IfRollBack) && (u.Value.UpdateState != emUpdateState.Success) && (u.Value.UpdateState != emUpdateState.WaitReStart))
                {
                    log(DateTime.Now + "\t" + "检测到文件" + u.Key + "升级失败，该文件为关键文件，因此需要回滚升级过程！" + "\t" + "成功！");
                    RollBacked = true;
                    RollBackFiles(files);
                }
            }
        }

        /// <summary>
        /// 回滚文件
        /// </summary>
        private bool RollBackFiles(Dictionary<string, UpdateFileInfo> files)
        {
            try
            {
                File.Copy(appPath + @"\" + TempBackUpPath + @"\" + "UpdateSetting.info", appPath + @"\" + "UpdateSetting.info", true);
                log(DateTime.Now + "\t" + "回滚文件UpdateSetting.info成功！" + "\t" + "成功！");
            }
            catch (Exception er)
            {
                log(DateTime.Now + "\t" + "回滚文件UpdateSetting.info失败！原因是" + er.Message + "\t" + "失败！");
                return false;
            }
            foreach (KeyValuePair<string, UpdateFileInfo> u in files)
            {
                if (u.Value.CopyType != 1 && File.Exists(appPath + @"\" + TempBackUpPath + @"\" + u.Value.SavePath + @"\" + u.Value.FileName))
                {
                    try
                    {
                        File.Copy(CheckInside(appPath + @"\" + TempBackUpPath, appPath + @"\" + TempBackUpPath + @"\" + u.Value.SavePath + @"\" + u.Value.FileName)
                              , CheckInside(appPath, appPath + @"\" + u.Value.SavePath + @"\" + u.Value.FileName), true);
                        log(DateTime.Now + "\t" + "回滚文件" + u.Key + "成功！" + "\t" + "成功！");
                    }
                    catch(Exception ex)
                    {
                        log(DateTime.Now + "\t" + "回滚文件" + u.Key + "失败！原因是" + ex.Message + "\t" + "失败！");
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
