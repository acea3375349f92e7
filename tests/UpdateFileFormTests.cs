/*
 * Tests the install step: UpdateFileForm copying a prepared Update folder over the program folder,
 * and ConfigHelper finding the main program by process name. PrepareUpdate lays out the Update
 * folder with its own list and a file in a subfolder, plus the EvUpdate.do marker. This is the
 * layout the download tests expect after a finished run. Showing the form is enough to run the
 * install, so each test just shows and closes it and then checks the program folder.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TelsaLin.Forms;
using TelsaLin.Utils;
using Xunit;

namespace TelsaLin.Tests
{
    public class UpdateFileFormTests
    {
        /// <summary>
        /// 准备Update\（含UpdateList.xml和一个子目录中的文件）和EvUpdate.do
        /// </summary>
        private static void PrepareUpdate()
        {
            Directory.CreateDirectory(StartupFolder.Combine("Update", "sub"));
            // The list's EntryPoint is what the install copies into ConfigHelper.MainAppName, as
            // the first test checks.
            File.WriteAllText(StartupFolder.Combine("Update", "UpdateList.xml"),
                "<AutoUpdater><Description>notes</Description><Application><Version>2.0</Version>" +
                "<EntryPoint>notrunning.exe</EntryPoint></Application><Files /></AutoUpdater>");
            File.WriteAllText(StartupFolder.Combine("Update", "sub", "deep.txt"), "deep bytes");
            File.WriteAllText(StartupFolder.Combine("EvUpdate.do"), "");
        }

        [Fact]
        public void InstallsUpdateFolderOverProgramFolder()
        {
            try
            {
                PrepareUpdate();
                File.WriteAllText(StartupFolder.Combine("Update", "top.txt"), "top bytes");

                using (UpdateFileForm form = new UpdateFileForm())
                {
                    form.Show();
                    form.Close();
                }

                // After the install, the EntryPoint from Update\UpdateList.xml has become
                // MainAppName and the files sit in the program folder with their subfolders. Both
                // the Update folder and the marker are gone.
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
        public void KeepsUpdateForNextStartWhenInstallFails()
        {
            try
            {
                PrepareUpdate();
                File.WriteAllText(StartupFolder.Combine("sub"), "a file where the update has a folder");

                using (UpdateFileForm form = new UpdateFileForm())
                using (Timer timer = new Timer() { Interval = 100 })
                {
                    // 像用户一样点掉弹出的消息框
                    timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f != form).ToList().ForEach(f => f.Close());
                    // This Windows Forms timer ticks every 100 ms on the window thread and closes
                    // every open window except the form under test.
                    timer.Start();
                    form.Show();
                    form.Close();
                }

                // A failed install leaves the marker and the Update folder in place for the next
                // start, and writes exactly one log file under Logs.
                Assert.True(File.Exists(StartupFolder.Combine("EvUpdate.do")));
                Assert.True(File.Exists(StartupFolder.Combine("Update", "sub", "deep.txt")));
                Assert.Single(Directory.GetFiles(StartupFolder.Combine("Logs")));
            }
            finally
            {
                StartupFolder.Clean("sub");
            }
        }

        [Fact]
        public void IsMainAppRunFindsProcessNamedMainAppName()
        {
            string sDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // A random name keeps any other running process from matching.
            string sName = "main" + Path.GetRandomFileName().Substring(0, 8);
            string sPath = Path.Combine(sDir, sName);
            // /bin/sleep is copied under that name so that a real process carries it. MainAppName
            // gets a .exe suffix, so IsMainAppRun must match the process name without the suffix.
            File.Copy("/bin/sleep", sPath);
            ConfigHelper.MainAppName = sName + ".exe";
            try
            {
                // No process has that name yet, so null is expected.
                Assert.Null(ConfigHelper.IsMainAppRun());
                using (Process process = Process.Start(new ProcessStartInfo(sPath, "60") { UseShellExecute = false }))
                {
                    try
                    {
                        Assert.Equal(process.Id, ConfigHelper.IsMainAppRun().Id);
                    }
                    finally
                    {
                        // The process is killed and awaited before the folder holding its copied
                        // program is deleted.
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
