/*
 * Checks AppUpdater.CheckForUpdate against two update lists written into a fresh temp folder, one
 * local and one server list. Only entries missing locally or carrying a higher server version
 * should come back, in server-list order. A missing list on either side should give null.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelsaLin.Utils;
using Xunit;

namespace TelsaLin.Tests
{
    public class AppUpdaterTests
    {
        [Fact]
        public void CheckForUpdateListsNewAndNewerFilesOnly()
        {
            string sDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            try
            {
                string sLocal = Path.Combine(sDir, "local.xml");
                string sSvr = Path.Combine(sDir, "svr.xml");
                TestServer.WriteList(sLocal, "", "<File Name=\"same.txt\" Ver=\"1.0\" /><File Name=\"old.txt\" Ver=\"1.0\" />" +
                    "<File Name=\"nine.txt\" Ver=\"1.9\" /><File Name=\"ten.txt\" Ver=\"1.10\" />");
                TestServer.WriteList(sSvr, "", "<File Name=\"same.txt\" Ver=\"1.0\" Location=\"\" />" +
                    "<File Name=\"old.txt\" Ver=\"1.1\" Location=\"\" />" +
                    "<File Name=\"new.txt\" Ver=\"0.1\" Location=\"sub\" />" +
                    "<File Name=\"nine.txt\" Ver=\"1.10\" Location=\"\" /><File Name=\"ten.txt\" Ver=\"1.9\" Location=\"\" />");

                // The server list is the first argument and the local list is the second. new.txt
                // exists only on the server, so it is listed with its server version and its
                // Location.
                List<UpdateFileItem> items = new AppUpdater().CheckForUpdate(sSvr, sLocal);

                // Versions compare as numbers, not as text. nine.txt goes from 1.9 to 1.10 and is
                // listed because 10 > 9, while ten.txt goes from 1.10 to 1.9 and is not. same.txt
                // has equal versions and is left out.
                Assert.Equal(new[] { "old.txt|1.1|", "new.txt|0.1|sub", "nine.txt|1.10|" },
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
