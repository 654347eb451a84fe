/*
 * Tests for the steps after installation: unzipping, registration and restart. The first two run
 * through Program.Main and check the files, the settings and the output. The restart test calls
 * the handler's methods one by one, so the intermediate state can be seen before BeginRestart.
 */
namespace NetTrans.Tests
{
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using ClientSettingOperator;
    using Pub;
    using Xunit;

    /// <summary>
    /// 升级之后的解压缩、注册与重启；关键文件停在中间状态时会回滚，版本就不会保存
    /// </summary>
    public class StepTests
    {
        [Fact]
        public void ZippedFileIsUnzippedIntoSavePath()
        {
            // The file is expected to end up under its save path, with the settings key joining
            // the folder and name by a backslash.
            using (Client c = new Client(new[] { Client.Record("gz", "z.txt", "2", "zsub", zip: true, rollBack: true) }))
            {
                c.Serve("gz", "unzipped");

                Assert.Equal(0, c.Run());

                Assert.Equal("unzipped", c.Read("zsub/z.txt"));
                Assert.Contains("zsub\\z.txt=2", c.Read("UpdateSetting.info"));
                Assert.Contains("解压缩文件z.txt", c.Output);
            }
        }

        [Fact]
        public void ZippedFileThatNeedsRegistrationIsRegisteredAndSucceeds()
        {
            using (Client c = new Client(new[] { Client.Record("gr", "r.dll", "2", "lib", reg: true, zip: true, rollBack: true) }))
            {
                c.Serve("gr", "dll");

                Assert.Equal(0, c.Run());

                // Polls for up to about 10 seconds, because the registration log can appear after
                // Main has returned.
                for (int i = 0; i < 100 && c.Read("regsvr32.log") == null; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal(".\\lib\\r.dll\n", c.Read("regsvr32.log"));
                Assert.Contains("lib\\r.dll=2", c.Read("UpdateSetting.info"));
                Assert.Contains("注册文件lib\\r.dll", c.Output);
            }
        }

        [Fact]
        public void RestartClosesTheWaitingFileAsSuccess()
        {
            // This test calls the steps directly instead of Run, so it must set the current
            // directory and clear the flag itself.
            using (Client c = new Client(new[] { Client.Record("gs", "s.dll", "2", restart: true) }))
            {
                c.Serve("gs", "dll");
                Directory.SetCurrentDirectory(c.App);
                Pub.NeedReStart = false;
                // ReadCSetting reads the settings from the current directory, which the line above
                // set to App.
                NetTransHandler handler = new NetTransHandler(CSettingOper.ReadCSetting(), ".");
                Dictionary<string, UpdateFileInfo> files = handler.GetNeedUpdate();
                handler.DownLoadFile(files["s.dll"]);
                handler.UpDateFile(files["s.dll"]);
                Assert.Equal(emUpdateState.WaitReStart, files["s.dll"].UpdateState);
                Assert.True(Pub.NeedReStart);

                handler.BeginRestart(files);

                Assert.Equal(emUpdateState.Success, files["s.dll"].UpdateState);
            }
        }
    }
}
