/*
 * Holds the update logic. It compares the server and local update lists to pick the files to
 * fetch, downloads the server list from a URL, and copies a staged folder tree over the
 * application directory. CheckForUpdate and DownAutoUpdateFile are instance methods, and the
 * download needs UpdaterUrl set first. CopyFile is static and is called by the install form.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Collections;
using System.Net;
namespace TelsaLin.Utils
{
    public class AppUpdater
    {
        /// <summary>
        /// Empty by default; DownAutoUpdateFile passes it straight to the request and the download,
        /// so it must be set before that call.
        /// </summary>
        private string sUpdateUrl = "";
        /// <summary>
        /// 升级程序的远程url。
        /// </summary>
        public string UpdaterUrl
        {
            get
            {
                return sUpdateUrl;
            }
            set
            {
                sUpdateUrl = value;
            }
        }
        /// <summary>
        /// 拷贝升级文件到应用程序的目录
        /// </summary>
        /// <param name="sSrcDirName">升级文件临时目录</param>
        /// <param name="sDestDirName">应用程序的根目录</param>
        public static void CopyFile(string sSrcDirName, string sDestDirName)
        {
            // Both paths get a trailing backslash so that file and subfolder names can be appended
            // directly; an empty path makes Substring throw.
            if (sSrcDirName.Substring(sSrcDirName.Length - 1) != @"\")
            {
                sSrcDirName = sSrcDirName + @"\";
            }
            if (sDestDirName.Substring(sDestDirName.Length - 1) != @"\")
            {
                sDestDirName = sDestDirName + @"\";
            }
            // A missing source folder copies nothing and raises no error.
            if (Directory.Exists(sSrcDirName) == true)
            {
                if (Directory.Exists(sDestDirName) == false)
                {
                    Directory.CreateDirectory(sDestDirName);
                }

                foreach (string sSrcPath in Directory.GetFiles(sSrcDirName))
                {
                    // Existing files are overwritten, which is how updated files replace the
                    // installed ones.
                    File.Copy(sSrcPath, sDestDirName + Path.GetFileName(sSrcPath), true);
                }

                foreach (string srcDirPath in Directory.GetDirectories(sSrcDirName))
                {
                    // Recurses with the last path segment appended to the destination; for
                    // example, source C:\App\Update\Plugins with destination C:\App\ continues
                    // into C:\App\Plugins.
                    CopyFile(srcDirPath, sDestDirName + srcDirPath.Substring(srcDirPath.LastIndexOf(@"\") + 1));
                }
            }
        }
        /// <summary>
        /// 升级xml文件检查。
        /// </summary>
        /// <param name="sSvrXmlFile">服务器documents文件</param>
        /// <param name="sLocalXmlFile">本地的documents文件</param>
        public List<UpdateFileItem> CheckForUpdate(string sSvrXmlFile, string sLocalXmlFile)
        {
            List<UpdateFileItem> updateItems = new List<UpdateFileItem>();

            // Returns null when either list file is missing, but an empty list when both exist and
            // nothing is newer, so callers must handle both.
            if ((File.Exists(sLocalXmlFile) == false) || (File.Exists(sSvrXmlFile) == false))
            {
                return null;
            }
            XmlFile svrXml = new XmlFile(sSvrXmlFile);
            XmlFile localXml = new XmlFile(sLocalXmlFile);
            XmlNodeList nodeList = svrXml.GetNodeList("AutoUpdater/Files");
            XmlNodeList localNodeList = localXml.GetNodeList("AutoUpdater/Files");
            // A flat list of alternating names and versions, so the version for a name found at
            // index j sits at j + 1.
            ArrayList arrayNameList = new ArrayList();

            int i = 0;
            while (i < localNodeList.Count)
            {
                // Every child of Files needs Name and Ver attributes, and server entries also need
                // Location; a missing one throws NullReferenceException.
                string sName = localNodeList.Item(i).Attributes["Name"].Value.Trim();
                string sVersion = localNodeList.Item(i).Attributes["Ver"].Value.Trim();
                arrayNameList.Add(sName);
                arrayNameList.Add(sVersion);
                i++;
            }
            UpdateFileItem updateItem;
            i = 0;
            while (i < nodeList.Count)
            {
                string sName = nodeList.Item(i).Attributes["Name"].Value.Trim();
                string sVersion = nodeList.Item(i).Attributes["Ver"].Value.Trim();
                string sLocation = nodeList.Item(i).Attributes["Location"].Value.Trim();
                int j = arrayNameList.IndexOf(sName);
                // A file absent from the local list is always queued.
                if (j == -1)
                {
                    updateItem = new UpdateFileItem() { Name = sName, Version = sVersion, LocationName = sLocation };
                    updateItems.Add(updateItem);
                }
                else
                {
                    // 版本号按数字逐段比较（1.10比1.9新），无法解析时按文本比较
                    Version svrVersion, localVersion;
                    bool bNewer = (Version.TryParse(sVersion, out svrVersion) && Version.TryParse(arrayNameList[j + 1].ToString(), out localVersion))
                        ? svrVersion > localVersion : sVersion.CompareTo(arrayNameList[j + 1].ToString()) > 0;
                    // Equal versions are not newer, so unchanged files are skipped.
                    if (bNewer)
                    {
                        updateItem = new UpdateFileItem() { Name = sName, Version = sVersion, LocationName = sLocation };
                        updateItems.Add(updateItem);
                    }
                }
                i++;
            }
            return updateItems;
        }


        /// <summary>
        /// 下载升级XML文件（用于自动升级）
        /// </summary>
        /// <param name="sDownPath">本地下载路径</param>
        /// <returns>true--成功 false--失败</returns>
        public bool DownAutoUpdateFile(string sDownPath)
        {

            if (!Directory.Exists(sDownPath))
            {
                Directory.CreateDirectory(sDownPath);
            }
            string sSavePath = "";
            if (sDownPath.EndsWith(@"\"))
            {
                sSavePath = sDownPath + ConfigHelper.UpdateFileName;
            }
            else
            {
                sSavePath = sDownPath + @"\" + ConfigHelper.UpdateFileName;
            }
            try
            {
                WebRequest weRequestFileSize = WebRequest.Create(UpdaterUrl);
                // The 30 second timeout applies only to this probe request, not to the download
                // that follows.
                weRequestFileSize.Timeout = 30000;
                WebResponse weResponse = weRequestFileSize.GetResponse();
                // A length of zero, or -1 when the server reports none, is treated as failure and
                // nothing is saved.
                if (weResponse.ContentLength > 0)
                {
                    weResponse.Close();
                    WebClient wcDownload = new WebClient();
                    wcDownload.DownloadFile(UpdaterUrl, sSavePath);
                    return true;
                }
                else
                {
                    weResponse.Close();
                    return false;
                }
            }
            catch
            {
            }
            // Any exception from the probe or the download ends here as false.
            return false;
        }

    }
}
