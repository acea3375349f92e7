using System;
using System.ComponentModel;
using System.IO;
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
        /// 像程序一样打开下载窗口，等待后台下载结束
        /// </summary>
        private static void RunDownload(TestServer server, string sLocalFiles, string sSvrFiles)
        {
            TestServer.WriteList(StartupFolder.Combine("UpdateList.xml"), server.Url, sLocalFiles);
            TestServer.WriteList(Path.Combine(server.Root, "UpdateList.xml"), server.Url, sSvrFiles);
            using (DownFileForm form = new DownFileForm())
            {
                form.Show();
                FieldInfo fiWorker = typeof(DownFileForm).GetField("requestGetWorker", BindingFlags.NonPublic | BindingFlags.Instance);
                DateTime dtEnd = DateTime.Now.AddSeconds(30);
                while (!(fiWorker.GetValue(form) is BackgroundWorker worker && !worker.IsBusy) && DateTime.Now < dtEnd)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                Application.DoEvents();
                form.Close();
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
        public void RefusesLocationOutsideUpdateFolder()
        {
            string sOutside = Path.Combine(Directory.GetParent(StartupFolder.Combine()).FullName, "climb.txt");
            using (TestServer server = new TestServer())
            {
                try
                {
                    File.WriteAllText(Path.Combine(server.Root, "climb.txt"), "climb bytes");

                    RunDownload(server, "", "<File Name=\"climb.txt\" Ver=\"1.0\" Location=\"..\\..\" />");

                    Assert.False(File.Exists(sOutside));
                    Assert.False(File.Exists(StartupFolder.Combine("EvUpdate.do")));
                }
                finally
                {
                    File.Delete(sOutside);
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
                AppUpdater appUpdater = new AppUpdater() { UpdaterUrl = "http://127.0.0.1:" + TestServer.FreePort() + "/UpdateList.xml" };
                Assert.False(appUpdater.DownAutoUpdateFile(sDir));
            }
            finally
            {
                Directory.Delete(sDir, true);
            }
        }
    }
}
