using System;
using System.Windows.Forms;
using System.IO;
using TelsaLin.Forms;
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
            if (File.Exists(Application.StartupPath + "\\EvUpdate.do"))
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
