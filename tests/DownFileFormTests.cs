/*
 * Drives DownFileForm end to end against a local TestServer. Each test writes a local list into
 * the program folder and a server list into the server root, opens the form and waits for its
 * background download. It then checks what landed in the Update folder and whether the EvUpdate.do
 * marker was written. The marker must exist after a finished run and be absent after any stopped
 * one, which is how these tests tell the two apart. The last test calls
 * AppUpdater.DownAutoUpdateFile directly with a port nothing listens on.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TelsaLin.Forms;
using TelsaLin.Utils;
using Xunit;

namespace TelsaLin.Tests
{
    public class DownFileFormTests
    {
        /// <summary>
        /// 像程序一样打开下载窗口，等待后台下载结束，返回状态栏的文字
        /// </summary>
        private static string RunDownload(TestServer server, string sLocalFiles, string sSvrFiles)
        {
            // Both lists carry server.Url, so the form can reach the server copy of UpdateList.xml
            // and the listed files on the test server.
            TestServer.WriteList(StartupFolder.Combine("UpdateList.xml"), server.Url, sLocalFiles);
            TestServer.WriteList(Path.Combine(server.Root, "UpdateList.xml"), server.Url, sSvrFiles);
            using (DownFileForm form = new DownFileForm())
            {
                form.Show();
                // requestGetWorker is private, so it is read by reflection. The loop keeps pumping
                // window messages until the field holds a BackgroundWorker that is no longer busy,
                // and it gives up after 30 seconds. A field that is still null counts as not
                // finished.
                FieldInfo fiWorker = typeof(DownFileForm).GetField("requestGetWorker", BindingFlags.NonPublic | BindingFlags.Instance);
                DateTime dtEnd = DateTime.Now.AddSeconds(30);
                while (!(fiWorker.GetValue(form) is BackgroundWorker worker && !worker.IsBusy) && DateTime.Now < dtEnd)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                // One more pump lets anything still queued for the window be handled before
                // lblState is read.
                Application.DoEvents();
                string sState = form.Controls.Find("lblState", true)[0].Text;
                form.Close();
                return sState;
            }
        }

        [Fact]
        public void DownloadsNewAndNewerFilesIntoUpdateFolder()
        {
            using (TestServer server = new TestServer())
            {
                try
                {
                    File.WriteAllText(Path.Combine(server.Root, "newer.txt"), "newer bytes");
                    File.WriteAllText(Path.Combine(server.Root, "same.txt"), "same bytes");
                    File.WriteAllText(Path.Combine(server.Root, "new.txt"), "new bytes");

                    // same.txt has an equal version, so only newer.txt and new.txt should be
                    // fetched. new.txt goes into Update\sub because of its Location.
                    RunDownload(server,
                        "<File Name=\"newer.txt\" Ver=\"1.0\" /><File Name=\"same.txt\" Ver=\"1.0\" />",
                        "<File Name=\"newer.txt\" Ver=\"1.1\" Location=\"\" />" +
                        "<File Name=\"same.txt\" Ver=\"1.0\" Location=\"\" />" +
                        "<File Name=\"new.txt\" Ver=\"1.0\" Location=\"sub\" />");

                    Assert.Equal("newer bytes", File.ReadAllText(StartupFolder.Combine("Update", "newer.txt")));
                    Assert.Equal("new bytes", File.ReadAllText(StartupFolder.Combine("Update", "sub", "new.txt")));
                    Assert.False(File.Exists(StartupFolder.Combine("Update", "same.txt")));
                    Assert.True(File.Exists(StartupFolder.Combine("EvUpdate.do")));
                }
                finally
                {
                    StartupFolder.Clean();
                }
            }
        }

        [Fact]
        public void StopsWhenAFileCannotBeSavedInUpdateFolder()
        {
            string sOutside = Path.Combine(Directory.GetParent(StartupFolder.Combine()).FullName, "climb.txt");
            using (TestServer server = new TestServer())
            {
                try
                {
                    File.WriteAllText(Path.Combine(server.Root, "climb.txt"), "climb bytes");

                    // A Location of ..\.. climbs out of Update and out of the program folder,
                    // which would put climb.txt beside the program folder at sOutside. It must not
                    // be written there, and no marker may appear.
                    RunDownload(server, "", "<File Name=\"climb.txt\" Ver=\"1.0\" Location=\"..\\..\" />");

                    Assert.False(File.Exists(sOutside));
                    Assert.False(File.Exists(StartupFolder.Combine("EvUpdate.do")));

                    // 目录名已被一个文件占用
                    Assert.Contains("更新中止", RunDownload(server, "",
                        "<File Name=\"climb.txt\" Ver=\"1.0\" Location=\"\" /><File Name=\"climb.txt\" Ver=\"1.0\" Location=\"climb.txt\" />"));

                    // In the second run the first entry saves Update\climb.txt as a file, so the
                    // second entry cannot create a folder of that name. The status text must
                    // report the abort, and no marker may be left.
                    Assert.False(File.Exists(StartupFolder.Combine("EvUpdate.do")));
                }
                finally
                {
                    File.Delete(sOutside);
                    StartupFolder.Clean();
                }
            }
        }

        [Theory]
        [InlineData(true, 1, true)]
        [InlineData(false, 1, false)]
        [InlineData(true, 2, false)]
        public void ResumesBrokenDownloadOnlyWhenResumeCompletes(bool bRanges, int iBreaks, bool bDone)
        {
            using (TestServer server = new TestServer() { Ranges = bRanges })
            {
                try
                {
                    // The file holds 100000 bytes in a repeating 0 to 255 pattern, so a resume
                    // that skips or repeats bytes changes the content compared at the end.
                    byte[] btFile = Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray();
                    File.WriteAllBytes(Path.Combine(server.Root, "big.bin"), btFile);
                    // Each entry makes one request for big.bin stop after half of its body. The
                    // first request delivers 50000 of 100000 bytes; a second break cuts the
                    // resumed request after half of what it asks for.
                    server.Breaks.AddRange(Enumerable.Repeat("big.bin", iBreaks));

                    RunDownload(server, "", "<File Name=\"big.bin\" Ver=\"1.0\" Location=\"\" />");

                    // With Range support, one break is recovered. Without it, the retry gets the
                    // whole file with status 200 and the run does not finish. A second break
                    // during the resume also leaves it unfinished.
                    Assert.Equal(bDone, File.Exists(StartupFolder.Combine("EvUpdate.do")));
                    if (bDone)
                    {
                        Assert.Equal(btFile, File.ReadAllBytes(StartupFolder.Combine("Update", "big.bin")));
                    }
                }
                finally
                {
                    StartupFolder.Clean();
                }
            }
        }

        [Fact]
        public void DownAutoUpdateFileFailsWhenNothingAnswers()
        {
            string sDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                // FreePort returns a port whose listener is already stopped, so nothing answers at
                // this address.
                AppUpdater appUpdater = new AppUpdater() { UpdaterUrl = "http://127.0.0.1:" + TestServer.FreePort() + "/UpdateList.xml" };
                Assert.False(appUpdater.DownAutoUpdateFile(sDir));
            }
            finally
            {
                // Directory.Delete throws when the folder is absent, and the test never creates
                // sDir, so it also relies on DownAutoUpdateFile having created it.
                Directory.Delete(sDir, true);
            }
        }
    }
}
