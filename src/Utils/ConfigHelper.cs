/*
 * Keeps the updater's paths and names as static fields shared by the whole program. It builds the
 * flag file, update list and log paths from the startup directory, finds a running process for the
 * main program, and appends messages to a per-day log file. MainAppName is mutable; the install
 * form replaces it from the update list before IsMainAppRun is called.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace TelsaLin.Utils
{
    public class ConfigHelper
    {

        /// <summary>
        /// The staging folder under the startup directory; the install form copies it over the
        /// startup directory and then deletes it.
        /// </summary>
        public static string UpdatePath = Application.StartupPath + @"\Update";

        public static string MainAppName = "SDAddinExpand.exe";
        public static string UpdateFileName = "UpdateList.xml";
        public static string UpdateAppName = "速达扩展套件自动升级程序";
        public const string UpdateDoName = "EvUpdate.do";

        /// <summary>
        /// 更新标识文件完整路径
        /// </summary>
        /// <returns>完整路径及文件名</returns>
        public static string GetUpdateDoPath()
        {
            // The presence of this file, not its contents, decides which form starts.
            return string.Format(@"{0}\{1}", Application.StartupPath, UpdateDoName);
        }

        /// <summary>
        /// 服务器端的升级XML文件完整路径
        /// </summary>
        /// <returns>路径及文件名</returns>
        public static string GetSvrUpdateFile()
        {
            if (UpdatePath.EndsWith(@"\"))
            {
                return string.Format(@"{0}{1}", UpdatePath, UpdateFileName);
            }
            else
            {
                return string.Format(@"{0}\{1}", UpdatePath, UpdateFileName);
            }
        }

        public static Process IsMainAppRun()
        {
            Process[] processGroup = System.Diagnostics.Process.GetProcesses();
            foreach (Process myProcess in processGroup)
            {
                Console.WriteLine(myProcess.ProcessName);
                // ProcessName has no extension, so .exe is appended before a case-insensitive
                // match; the first matching process is returned, or null if none matches.
                if (MainAppName.ToLower().Equals(myProcess.ProcessName.ToLower() + ".exe"))
                {
                    return myProcess;
                }
            }
            return null;
        }

        public static string GetLogPath()
        {
            string logPath = Application.StartupPath;
            if (!Directory.Exists(logPath + @"\Logs"))
            {
                Directory.CreateDirectory(logPath + @"\Logs");
            }

            // Creates the Logs folder on demand and returns it with a trailing backslash.
            return logPath + @"\Logs\";
        }

        /// <summary>
        /// 记录错误到txt格式的文件
        /// </summary>
        /// <param name="sFileName">文件名</param>
        /// <param name="sErrInfo">错误信息</param>
        public static void WriteToLog(string sFileName, string sErrInfo)
        {
            StreamWriter fileWrite = null;
            try
            {
                // Any failure to create or write the file is swallowed, and the finally block
                // still closes the writer if it was opened.
                string sPath = GetLogPath() + @"\" + sFileName;
                if (!File.Exists(sPath))
                {
                    fileWrite = File.CreateText(sPath);
                }
                else
                {
                    fileWrite = File.AppendText(sPath);
                }
                fileWrite.Write(sErrInfo);
            }
            catch
            {
                return;
            }
            finally
            {
                if (fileWrite != null)
                {
                    fileWrite.Close();
                }
            }

        }

        /// <summary>
        /// 日志记录
        /// </summary>
        /// <param name="sErrInfo">错误详细信息</param>
        public static void WriteToLog(string sErrInfo)
        {
            // Writes one log file per calendar day, named Update plus the date in year-month-day
            // form.
            WriteToLog("Update" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", sErrInfo);
        }
    }
}
