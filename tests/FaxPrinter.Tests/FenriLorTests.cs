using System.IO;
using Xunit;

namespace FaxPrinter.Tests
{
    public class FenriLorTests
    {
        [Fact]
        public void AJobGoesToANewOutlookMessageWithItsLastFile_ThenTheFileAndTheJobAreDeleted()
        {
            using (Folder folder = new Folder())
            {
                // With two TIFFs the message gets job1.tif, the last one listed; Mail reads its
                // size first, since the file is then deleted.
                string ini = folder.Job("job", 2);
                string mail = folder.Mail("job1.tif");
                using (Child fenriLor = new Child(folder.Path, "FenriLor.exe", "\"" + ini + "\""))
                    Assert.Contains(mail, fenriLor.WaitForExit());
                Assert.False(File.Exists(folder.File("job1.tif")));
                Assert.False(File.Exists(ini));
            }
        }

        [Fact]
        public void WithoutAJobItDoesNothingAndExits()
        {
            using (Folder folder = new Folder())
            using (Child fenriLor = new Child(folder.Path, "FenriLor.exe", ""))
                Assert.DoesNotContain("Outlook", fenriLor.WaitForExit());
        }
    }
}
