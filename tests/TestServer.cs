/*
 * Supplies the shared test fixtures. TestServer serves files from a temp Root over HTTP on a
 * loopback port chosen by FreePort, answering on a background thread until Dispose closes the
 * listener and deletes Root. Ranges and Breaks let a test make the server honour a resume offset
 * or cut a reply off halfway. WriteList writes the update-list XML that both sides read, and
 * StartupFolder builds and clears paths under Application.StartupPath, the folder the forms under
 * test use. Test parallelization is turned off because tests share those files and the static
 * ConfigHelper.MainAppName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelsaLin.Tests
{
    /// <summary>
    /// 测试用的静态HTTP服务器，在127.0.0.1上提供一个目录中的文件
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public string Root { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        /// <summary>
        /// The port is picked once per server. Url ends in a slash, as HttpListener prefixes
        /// require.
        /// </summary>
        public string Url { get; } = "http://127.0.0.1:" + FreePort() + "/";
        /// <summary>
        /// 是否支持断点续传（Range请求）
        /// </summary>
        public bool Ranges { get; set; }
        /// <summary>
        /// 每列出一次，该文件就有一次只发送一半就断开连接
        /// </summary>
        public List<string> Breaks { get; } = new List<string>();

        public TestServer()
        {
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            // Binding port 0 makes the system pick an unused port. The listener is stopped at once
            // so the caller can bind that port.
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int iPort = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            return iPort;
        }

        /// <summary>
        /// 写一个UpdateList.xml（Url和Files）
        /// </summary>
        public static void WriteList(string sPath, string sUrl, string sFiles)
        {
            File.WriteAllText(sPath, "<AutoUpdater><Url>" + sUrl + "</Url><Files>" + sFiles + "</Files></AutoUpdater>");
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener, and returning ends this
                // thread.
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                // The URL path, minus its leading slash, is unescaped and taken relative to Root,
                // so /sub/x.txt maps to Root\sub\x.txt.
                string sPath = Path.Combine(Root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/')));
                if (File.Exists(sPath))
                {
                    byte[] btFile = File.ReadAllBytes(sPath);
                    string sRange = context.Request.Headers["Range"];
                    // Only a header shaped like bytes=N- is read. Substring(6) drops "bytes=" and
                    // the trailing dash is trimmed, so bytes=50000- gives 50000. With Ranges off
                    // the header is ignored, and the whole file goes out with status 200.
                    int iStart = (Ranges && sRange != null) ? int.Parse(sRange.Substring(6).TrimEnd('-')) : 0;
                    context.Response.StatusCode = iStart > 0 ? 206 : 200;
                    context.Response.ContentLength64 = btFile.Length - iStart;
                    // Remove takes out one occurrence, so each listed copy of the name costs one
                    // broken reply. Half of the remaining bytes are written under the full
                    // Content-Length and the connection is aborted, which leaves the client short;
                    // continue skips Close.
                    if (Breaks.Remove(Path.GetFileName(sPath)))
                    {
                        context.Response.OutputStream.Write(btFile, iStart, (btFile.Length - iStart) / 2);
                        context.Response.Abort();
                        continue;
                    }
                    context.Response.OutputStream.Write(btFile, iStart, btFile.Length - iStart);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// 测试程序目录（Application.StartupPath）下的文件
    /// </summary>
    public static class StartupFolder
    {
        public static string Combine(params string[] sParts)
        {
            return Path.Combine(new[] { Application.StartupPath }.Concat(sParts).ToArray());
        }

        public static void Clean(params string[] sNames)
        {
            // Extra names come first, then the files and folders any test may leave behind.
            // Folders are deleted recursively, and anything else goes through File.Delete.
            foreach (string sName in sNames.Concat(new[] { "Update", "Logs", "EvUpdate.do", "UpdateList.xml" }))
            {
                if (Directory.Exists(Combine(sName)))
                {
                    Directory.Delete(Combine(sName), true);
                }
                else
                {
                    File.Delete(Combine(sName));
                }
            }
        }
    }
}
