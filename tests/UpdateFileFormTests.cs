using System.Diagnostics;
using System.IO;
using TelsaLin.Forms;
using TelsaLin.Utils;
using Xunit;

namespace TelsaLin.Tests
{
    public class UpdateFileFormTests
    {
        [Fact]
        public void InstallsUpdateFolderOverProgramFolder()
        {
            try
            {
                Directory.CreateDirectory(StartupFolder.Combine("Update", "sub"));
                File.WriteAllText(StartupFolder.Combine("Update", "UpdateList.xml"),
                    "<AutoUpdater><Description>notes</Description><Application><Version>2.0</Version>" +
                    "<EntryPoint>notrunning.exe</EntryPoint></Application><Files /></AutoUpdater>");
                File.WriteAllText(StartupFolder.Combine("Update", "top.txt"), "top bytes");
                File.WriteAllText(StartupFolder.Combine("Update", "sub", "deep.txt"), "deep bytes");
                File.WriteAllText(StartupFolder.Combine("EvUpdate.do"), "");

                using (UpdateFileForm form = new UpdateFileForm())
                {
                    form.Show();
                    form.Close();
                }

                Assert.Equal("notrunning.exe", ConfigHelper.MainAppName);
                Assert.Equal("top bytes", File.ReadAllText(StartupFolder.Combine("top.txt")));
                Assert.Equal("deep bytes", File.ReadAllText(StartupFolder.Combine("sub", "deep.txt")));
                Assert.False(Directory.Exists(StartupFolder.Combine("Update")));
                Assert.False(File.Exists(StartupFolder.Combine("EvUpdate.do")));
            }
            finally
            {
                StartupFolder.Clean("top.txt", "sub");
            }
        }

        [Fact]
        public void IsMainAppRunFindsProcessNamedMainAppName()
        {
            string sDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string sName = "main" + Path.GetRandomFileName().Substring(0, 8);
            string sPath = Path.Combine(sDir, sName);
            File.Copy("/bin/sleep", sPath);
            ConfigHelper.MainAppName = sName + ".exe";
            try
            {
                Assert.Null(ConfigHelper.IsMainAppRun());
                using (Process process = Process.Start(new ProcessStartInfo(sPath, "60") { UseShellExecute = false }))
                {
                    try
                    {
                        Assert.Equal(process.Id, ConfigHelper.IsMainAppRun().Id);
                    }
                    finally
                    {
                        process.Kill();
                        process.WaitForExit();
                    }
                }
            }
            finally
            {
                Directory.Delete(sDir, true);
            }
        }
    }
}
