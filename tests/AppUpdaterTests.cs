using System.IO;
using System.Linq;
using TelsaLin.Utils;
using Xunit;

namespace TelsaLin.Tests
{
    public class AppUpdaterTests
    {
        private static string WriteXml(string sDir, string sName, string sFiles)
        {
            string sPath = Path.Combine(sDir, sName);
            File.WriteAllText(sPath, "<AutoUpdater><Url>http://127.0.0.1:1/</Url><Files>" + sFiles + "</Files></AutoUpdater>");
            return sPath;
        }

        [Fact]
        public void CheckForUpdateListsNewAndNewerFilesOnly()
        {
            string sDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            try
            {
                string sLocal = WriteXml(sDir, "local.xml",
                    "<File Name=\"same.txt\" Ver=\"1.0\" /><File Name=\"old.txt\" Ver=\"1.0\" />");
                string sSvr = WriteXml(sDir, "svr.xml",
                    "<File Name=\"same.txt\" Ver=\"1.0\" Location=\"\" />" +
                    "<File Name=\"old.txt\" Ver=\"1.1\" Location=\"\" />" +
                    "<File Name=\"new.txt\" Ver=\"0.1\" Location=\"sub\" />");

                var items = new AppUpdater().CheckForUpdate(sSvr, sLocal);

                Assert.Equal(new[] { "old.txt|1.1|", "new.txt|0.1|sub" },
                    items.Select(i => i.Name + "|" + i.Version + "|" + i.LocationName));
                Assert.Null(new AppUpdater().CheckForUpdate(Path.Combine(sDir, "none.xml"), sLocal));
                Assert.Null(new AppUpdater().CheckForUpdate(sSvr, Path.Combine(sDir, "none.xml")));
            }
            finally
            {
                Directory.Delete(sDir, true);
            }
        }
    }
}
