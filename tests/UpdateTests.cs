/*
 * End-to-end tests for the check, download and install pass. They cover backups, recorded versions
 * and the log, an unreachable server, file names that climb out of the folder, stopping and
 * starting services, and files the client installs into its own folder. Each test works through a
 * Client fixture and inspects App afterwards.
 */
namespace NetTrans.Tests
{
    using System;
    using System.IO;
    using System.Threading;
    using Xunit;

    /// <summary>
    /// 检查、下载与实施升级
    /// </summary>
    public class UpdateTests
    {
        [Fact]
        public void NewerFilesAreInstalledBackedUpAndRecorded()
        {
            // Only a.txt has a recorded local version, and it is older than the server's. b.txt is
            // unknown locally and goes under sub.
            using (Client c = new Client(new[] { Client.Record("g1", "a.txt", "2"), Client.Record("g2", "b.txt", "3", "sub") }, "a.txt=1"))
            {
                c.Serve("g1", "new a");
                c.Serve("g2", "new b");
                File.WriteAllText(Path.Combine(c.App, "a.txt"), "old a");

                Assert.Equal(0, c.Run());

                Assert.Equal("new a", c.Read("a.txt"));
                Assert.Equal("new b", c.Read("sub/b.txt"));
                // Only one backup folder exists after a single run.
                string backup = Directory.GetDirectories(Path.Combine(c.App, "UpdateBackUp"))[0];
                Assert.Equal("old a", File.ReadAllText(Path.Combine(backup, "a.txt")));
                // The backup is expected to hold the settings as they were before the update.
                Assert.Contains("a.txt=1", File.ReadAllText(Path.Combine(backup, "UpdateSetting.info")));
                Assert.Contains("a.txt=2", c.Read("UpdateSetting.info"));
                Assert.Contains("sub\\b.txt=3", c.Read("UpdateSetting.info"));
                Assert.Contains("实施升级文件b.txt", c.Read("Log.log"));
                // Passes when the temp folder is missing or has no subfolders left.
                Assert.False(Directory.Exists(Path.Combine(c.App, "UpdateTemp")) && Directory.GetDirectories(Path.Combine(c.App, "UpdateTemp")).Length > 0);

                // The versions are now recorded, so a second run is expected to download nothing.
                Assert.Equal(0, c.Run());
                Assert.DoesNotContain("下载", c.Output);
            }
        }

        [Fact]
        public void UnreachableServerIsReportedAndChangesNothing()
        {
            using (Client c = new Client(new string[0]))
            {
                // Overwrites the fixture's settings so that ServerUrl points at a port with
                // nothing listening.
                File.WriteAllText(Path.Combine(c.App, "UpdateSetting.info"), "ServerUrl=http://127.0.0.1:" + Client.FreePort() + "\n");
                string before = c.Read("UpdateSetting.info");

                Assert.Equal(1, c.Run());

                Assert.Contains("ConnectFailure", c.Output);
                Assert.Equal(before, c.Read("UpdateSetting.info"));
                // The only entry left in App should be the settings file: no backup, temp or log
                // folder.
                Assert.Single(Directory.GetFileSystemEntries(c.App));
            }
        }

        [Fact]
        public void FileNameOutsideTheFolderIsRefused()
        {
            // The name climbs two levels from App. The test checks the whole GUID root for any
            // file named like "evil" and the settings for any trace of it.
            using (Client c = new Client(new[] { Client.Record("g1", @"..\..\evil.txt", "2") }))
            {
                c.Serve("g1", "evil");

                Assert.Equal(0, c.Run());

                Assert.Contains("路径超出目录范围", c.Output);
                Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(c.App), "*evil*", SearchOption.AllDirectories));
                Assert.DoesNotContain("evil", c.Read("UpdateSetting.info"));
            }
        }

        [Fact]
        public void ServicesAreStoppedBeforeAndStartedAfterTheInstall()
        {
            // The stop names differ in case from the service files AppSvc and Helper. The
            // expectation is that Helper stays stopped while AppSvc, listed to start, ends
            // Running.
            using (Client c = new Client(new[] { Client.Record("g1", "a.dll", "2", stop: "appsvc;HELPER", start: "AppSvc"),
                Client.Record("g2", "b.dll", "2", stop: "Other", start: "Other") }))
            {
                c.Serve("g1", "new");
                c.Serve("g2", "new");
                // A folder with the file's name blocks a normal install of b.dll.
                Directory.CreateDirectory(Path.Combine(c.App, "b.dll"));
                string services = Directory.CreateDirectory(Path.Combine(c.Srv, "services")).FullName;
                File.WriteAllText(Path.Combine(services, "AppSvc"), "Running");
                File.WriteAllText(Path.Combine(services, "Helper"), "Running");
                File.WriteAllText(Path.Combine(services, "Other"), "Running");
                // GetServices lists the files in the folder this variable names. The variable is
                // cleared in finally because it is process-wide.
                Environment.SetEnvironmentVariable("NETTRANS_SERVICES", services);
                try
                {
                    Assert.Equal(0, c.Run());
                }
                finally
                {
                    Environment.SetEnvironmentVariable("NETTRANS_SERVICES", null);
                }

                Assert.Equal("Stopped", File.ReadAllText(Path.Combine(services, "Helper")));
                Assert.Equal("Running", File.ReadAllText(Path.Combine(services, "AppSvc")));
                Assert.Equal("Running", File.ReadAllText(Path.Combine(services, "Other")));
                Assert.Equal("new", c.Read("a.dll"));
                Assert.Contains("a.dll=2", c.Read("UpdateSetting.info"));
            }
        }

        [Fact]
        public void OwnFilesAreCopiedInByUpdateExeAndTheirFolderRemovedNextStart()
        {
            // The save path is the folder that update.exe copies from, so the file is expected to
            // reach App only after update.exe runs.
            using (Client c = new Client(new[] { Client.Record("g1", "tool.txt", "2", "_updatesystemtempfiles") }))
            {
                c.Serve("g1", "new");
                File.WriteAllText(Path.Combine(c.App, "tool.txt"), "old");
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update.exe"), Path.Combine(c.App, "update.exe"));

                Assert.Equal(0, c.Run());

                // Polls for up to about 10 seconds, because the copy can finish after Run has
                // returned.
                for (int i = 0; i < 100 && c.Read("tool.txt") != "new"; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal("new", c.Read("tool.txt"));
                // The next run is expected to remove the staging folder.
                Assert.Equal(0, c.Run());
                Assert.False(Directory.Exists(Path.Combine(c.App, "_updatesystemtempfiles")));
            }
        }
    }
}
