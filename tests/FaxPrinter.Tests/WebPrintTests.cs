using System.IO;
using Xunit;

namespace FaxPrinter.Tests
{
    public class WebPrintTests
    {
        [Fact]
        public void PostsTheFileToTheFirstSavedServer()
        {
            using (Folder folder = new Folder())
            using (Child server = Child.FaxServer(folder))
            {
                folder.Job("page", 1);
                using (Child webPrint = new Child(folder.Path, "WebPrint.exe", "\"" + folder.File("page0.tif") + "\""))
                {
                    webPrint.WaitForExit();
                    Assert.Equal(0, webPrint.ExitCode);
                }
                server.WaitFor(() => server.Output.Contains("Stored page0.tif"));
                // The TIFF is still there after the run, and the stored copy must match it byte
                // for byte.
                Assert.Equal(File.ReadAllBytes(folder.File("page0.tif")), File.ReadAllBytes(folder.File("inbox/page0.tif")));
            }
        }

        [Fact]
        public void WithTheServerStopped_ItReportsErrFilePost()
        {
            using (Folder folder = new Folder())
            {
                folder.Job("page", 1);
                using (Child webPrint = new Child(folder.Path, "WebPrint.exe", "\"" + folder.File("page0.tif") + "\""))
                {
                    Assert.Contains("The file could not be sent to the fax server.", webPrint.WaitForExit());
                    Assert.Equal(1, webPrint.ExitCode);
                }
            }
        }

        [Fact]
        public void WithoutItsSettings_ItReportsErrConfigLoad()
        {
            using (Folder folder = new Folder())
            {
                // Copied alone into the test folder, WebPrint.exe has none of the other files of
                // bin beside it.
                File.Copy(Path.Combine(Child.Bin, "WebPrint.exe"), folder.File("WebPrint.exe"));
                // Path.Combine returns the second path when it is rooted, so Child runs this copy,
                // not the one in bin.
                using (Child webPrint = new Child(folder.Path, folder.File("WebPrint.exe"), "file.tif"))
                    Assert.Contains("The fax server settings could not be loaded.", webPrint.WaitForExit());
            }
        }
    }
}
