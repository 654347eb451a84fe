/*
 * Each test runs the client end to end against the request-logging server and checks the resulting
 * files, settings and requests. The rules covered are copy types, pruning of old backups, the
 * version sent in list queries, rollback after a critical failure, and routing through a proxy.
 */
namespace NetTrans.Tests
{
    using System.IO;
    using Xunit;

    /// <summary>
    /// 覆盖规则、备份清理、版本号升级、回滚与代理
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void CopyTypeSkipsTheDownloadButRecordsTheVersion()
        {
            // The expectation is that copy type 1 installs only when the target is absent and copy
            // type 2 only when it exists. Skipped files are never requested, yet every version is
            // still recorded.
            using (Client c = new Client(new[] { Client.Record("g1", "exists1.txt", "2", copyType: 1), Client.Record("g2", "missing2.txt", "2", copyType: 2),
                Client.Record("g3", "missing1.txt", "2", copyType: 1), Client.Record("g4", "exists2.txt", "2", copyType: 2) }))
            {
                c.Serve("g1", "new");
                c.Serve("g2", "new");
                c.Serve("g3", "new");
                c.Serve("g4", "new");
                File.WriteAllText(Path.Combine(c.App, "exists1.txt"), "old");
                File.WriteAllText(Path.Combine(c.App, "exists2.txt"), "old");

                Assert.Equal(0, c.Run());

                Assert.Equal("old", c.Read("exists1.txt"));
                Assert.Null(c.Read("missing2.txt"));
                Assert.Equal("new", c.Read("missing1.txt"));
                Assert.Equal("new", c.Read("exists2.txt"));
                // g4 is the last file requested, so waiting for it covers the whole run. The
                // trailing space stops "f=g1" from also matching a longer GUID.
                string requests = c.Requests("f=g4 ");
                Assert.DoesNotContain("f=g1 ", requests);
                Assert.DoesNotContain("f=g2 ", requests);
                foreach (string name in new[] { "exists1", "missing2", "missing1", "exists2" })
                {
                    Assert.Contains(name + ".txt=2", c.Read("UpdateSetting.info"));
                }
            }
        }

        [Fact]
        public void PastTenBackupsTheTwoOldestAreDeleted()
        {
            using (Client c = new Client(new[] { Client.Record("g1", "a.txt", "2") }))
            {
                c.Serve("g1", "new");
                // This creates folders named 20000101000000 through 20000101000010, eleven
                // timestamps that sort in time order. With the run's own backup there are twelve,
                // and ten are expected to remain.
                for (int i = 0; i < 11; i++)
                {
                    Directory.CreateDirectory(Path.Combine(c.App, "UpdateBackUp", "200001010000" + i.ToString("D2")));
                }

                Assert.Equal(0, c.Run());

                string[] left = Directory.GetDirectories(Path.Combine(c.App, "UpdateBackUp"));
                Assert.Equal(10, left.Length);
                Assert.DoesNotContain(Path.Combine(c.App, "UpdateBackUp", "20000101000000"), left);
                Assert.DoesNotContain(Path.Combine(c.App, "UpdateBackUp", "20000101000001"), left);
                Assert.Equal("new", c.Read("a.txt"));
            }
        }

        [Fact]
        public void IfUpdateMainVerRaisesTheVersionThatTheNextStartSends()
        {
            // Starting at version 1.3, the record's "2.5" is expected to be saved as MainVer=2 and
            // ChildVer=5 and then sent by the second run.
            using (Client c = new Client(new[] { Client.Record("g1", "a.txt", "2", newVer: "2.5") }, "MainVer=1", "ChildVer=3"))
            {
                c.Serve("g1", "new");

                Assert.Equal(0, c.Run());
                Assert.Contains("MainVer=2", c.Read("UpdateSetting.info"));
                Assert.Contains("ChildVer=5", c.Read("UpdateSetting.info"));
                Assert.Equal(0, c.Run());

                // Waits for the second run's query before checking that both versions were sent.
                string requests = c.Requests("querytype=list&ver=2.5 ");
                Assert.Contains("querytype=list&ver=1.3 ", requests);
                Assert.Contains("querytype=list&ver=2.5 ", requests);
            }
        }

        [Fact]
        public void FailedCriticalFileRollsBackFilesAndSettings()
        {
            // crit.dll is marked for rollback but is never served, so its download fails. The
            // expectation is that everything is rolled back, including both a.txt files in
            // different save paths and the settings file.
            using (Client c = new Client(new[] { Client.Record("g0", "added.txt", "2"), Client.Record("g1", "a.txt", "2"), Client.Record("g3", "a.txt", "2", "sub"),
                Client.Record("g2", "crit.dll", "2", rollBack: true) }, "a.txt=1"))
            {
                c.Serve("g0", "new");
                c.Serve("g1", "new");
                c.Serve("g3", "new");
                File.WriteAllText(Path.Combine(c.App, "a.txt"), "old");
                Directory.CreateDirectory(Path.Combine(c.App, "sub"));
                File.WriteAllText(Path.Combine(c.App, "sub", "a.txt"), "old sub");
                // This snapshot is taken after the fixture has written the settings, so it
                // includes ServerUrl.
                string before = c.Read("UpdateSetting.info");

                Assert.Equal(0, c.Run());

                Assert.Equal("old", c.Read("a.txt"));
                Assert.Equal("old sub", c.Read("sub/a.txt"));
                Assert.Equal(before, c.Read("UpdateSetting.info"));
                Assert.Contains("回滚文件a.txt成功", c.Output);
            }
        }

        [Fact]
        public void WithAProxyEveryRequestGoesThroughIt()
        {
            using (Client c = new Client(new[] { Client.Record("g1", "a.txt", "2") }))
            {
                c.Serve("g1", "new");
                // ServerUrl points at a port where nothing listens and ProxyUrl points at the
                // server stub, so the run can only succeed through the proxy.
                File.WriteAllText(Path.Combine(c.App, "UpdateSetting.info"),
                    "ServerUrl=http://127.0.0.1:" + Client.FreePort() + "\nProxyUrl=http://127.0.0.1:" + c.Port + "\n");

                Assert.Equal(0, c.Run());

                Assert.Equal("new", c.Read("a.txt"));
                // The proxy requests are expected to carry NeedProxy=1 ahead of the usual query.
                string requests = c.Requests("NeedProxy=1&querytype=d&f=g1");
                Assert.Contains("NeedProxy=1&querytype=list", requests);
                Assert.Contains("NeedProxy=1&querytype=d&f=g1", requests);
            }
        }
    }
}
