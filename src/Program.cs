/*
 * Chooses the startup form by checking whether the update flag file exists in the startup
 * directory. If it exists, a staged update is waiting and UpdateFileForm runs; otherwise
 * DownFileForm runs.
 */
using System;
using System.Windows.Forms;
using System.IO;
using TelsaLin.Forms;
using TelsaLin.Utils;
namespace TelsaLin
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (File.Exists(ConfigHelper.GetUpdateDoPath()))
            {
                Application.Run(new UpdateFileForm());
            }
            else
            {
                Application.Run(new DownFileForm());
            }
        }
    }
}
