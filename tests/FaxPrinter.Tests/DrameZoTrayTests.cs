/*
 * Each test runs DaldeTo.exe through TrayDriver.exe in a fresh Folder, so HOME and with it the
 * registry start empty. The driver's output is split on "step: ", so steps[0] is what printed
 * before the first step and steps[n] is the n-th step's own lines followed by the menu, tooltip
 * and registry. Menu indexes follow the tray's item order: 0 Fax to Web Client, 1 Fax to Outlook,
 * 3 Hold, 6 About, 8 Exit. A job= step runs FenriLor.exe, whose output lands in that step's slice.
 */
using System;
using System.IO;
using Xunit;

namespace FaxPrinter.Tests
{
    /// <summary>DaldeTo.exe, the DrameZo tray, with FenriLor.exe jobs printed while it runs.</summary>
    public class DrameZoTrayTests
    {
        /// <summary>
        /// The driver ends each printed line with Console.WriteLine, so joining expected lines with
        /// this checks both their order and that nothing comes between them.
        /// </summary>
        static readonly string NL = Environment.NewLine;

        [Fact]
        public void StartsWithOutlookCheckedAndPrintDispStarted_AboutShowsTheBox_ExitEnds()
        {
            using (Folder folder = new Folder())
            {
                // show only prints, 6 clicks About and 8 clicks Exit, so steps[1] to steps[3] hold
                // those three results in that order.
                string[] steps = Child.Tray(folder, "DaldeTo.exe", "show 6 8");
                // PrintDisp.exe runs beside the tray, so its line may come at any point.
                Assert.Contains("PrintDisp.exe started", string.Concat(steps));
                // The whole menu must appear in exactly this order, with the tooltip line right
                // after Exit.
                Assert.Contains(string.Join(NL, "item: Fax to Web Client", "item: Fax to Outlook [checked]", "item: -", "item: Hold", "item: -",
                    "item: DrameZo Settings... [disabled]", "item: About...", "item: -", "item: Exit", "tooltip: Fax to Outlook Selected"), steps[1]);
                // The folder is checked with forward slashes under HOME, while the registry value
                // below holds the same path joined with backslashes.
                Assert.True(Directory.Exists(folder.File(".config/Welsarix/Temp")));
                Assert.Contains("WelsaRix IP Printer\\OutputFolder=" + folder.File(".config") + "\\Welsarix\\Temp", steps[1]);
                Assert.Contains("message: About DrameZo Client Print Monitor: DrameZo Print Monitor", steps[2]);
                // Exit hides the icon; the driver's ended line and final view also fall into this
                // last slice.
                Assert.Contains("[hidden]", steps[3]);
            }
        }

        [Fact]
        public void WithoutPrintDisp_ItShowsTheMessageAndRunsOn()
        {
            // Without MONO_IOMAP, "\PrintDisp.exe" is a file of the working folder, and there is none.
            using (Folder folder = new Folder())
            {
                // false leaves MONO_IOMAP unset for the driver, which runs the tray in its own
                // process.
                string[] steps = Child.Tray(folder, "DaldeTo.exe", "show 8", false);
                // The message box shows at start, before any step, so it is in steps[0]; its title
                // is empty, which leaves nothing before the second colon.
                Assert.Contains("message: : File does not exist: PrintDisp.exe", steps[0]);
                Assert.Contains("item: Fax to Outlook [checked]", steps[1]);
            }
        }

        [Fact]
        public void FaxToWebClientSendsTheNextJobToWebPrint_FaxToOutlookTurnsItBack()
        {
            using (Folder folder = new Folder())
            using (Child server = Child.FaxServer(folder))
            {
                string web = folder.Job("web", 1), outlook = folder.Job("outlook", 1);
                // Mail and the page bytes are taken before the run because delivered jobs lose
                // their files.
                string mail = folder.Mail("outlook0.tif");
                byte[] page = File.ReadAllBytes(folder.File("web0.tif"));
                // Steps: 1 selects Web Client, 2 the web job, 3 selects Outlook, 4 the outlook
                // job, 5 exits.
                string[] steps = Child.Tray(folder, "DaldeTo.exe", "0 \"job=" + web + "\" 1 \"job=" + outlook + "\" 8");
                Assert.Contains("item: Fax to Web Client [checked]" + NL + "item: Fax to Outlook" + NL, steps[1]);
                Assert.Contains("tooltip: Fax to Web Client Selected", steps[1]);
                Assert.Contains("FenriLorTempValues\\IswebClient=True", steps[1]);
                // The server works apart from this process, so the test polls its output, up to
                // 300 tries 200 ms apart, rather than checking once.
                server.WaitFor(() => server.Output.Contains("Stored web0.tif"));
                // The upload must equal the TIFF byte for byte.
                Assert.Equal(page, File.ReadAllBytes(folder.File("inbox/web0.tif")));
                Assert.Contains("item: Fax to Web Client" + NL + "item: Fax to Outlook [checked]", steps[3]);
                Assert.Contains("tooltip: Fax to Outlook Selected", steps[3]);
                Assert.Contains("FenriLorTempValues\\IswebClient=False", steps[3]);
                Assert.Contains(mail, steps[4]);
                // Both the web path and the Outlook path delete each job's ini and TIFF once
                // delivered.
                foreach (string name in new[] { "web0.tif", "web.ini", "outlook0.tif", "outlook.ini" })
                    Assert.False(File.Exists(folder.File(name)), name);
            }
        }

        [Fact]
        public void HoldQueuesFenriLorJobsInTheRegistry_AndTheIconCountsThem()
        {
            using (Folder folder = new Folder())
            {
                string first = folder.Job("first", 1), second = folder.Job("second", 1);
                // Steps: 1 Hold on, 2 and 3 the two jobs while held, 4 the icon click, 5 Exit.
                string[] steps = Child.Tray(folder, "DaldeTo.exe", "3 \"job=" + first + "\" \"job=" + second + "\" icon 8");
                Assert.Contains("item: Hold [checked]", steps[1]);
                Assert.Contains("FenriLorTempValues\\isOnHold=True", steps[1]);
                // NL after each value makes the match end there, so Count=2 cannot be the start of
                // a longer number and each path matches whole; 0 and 1 hold the TIFFs and i0 and
                // i1 the ini files, in arrival order.
                foreach (string value in new[] { "0=" + folder.File("first0.tif"), "1=" + folder.File("second0.tif"), "i0=" + first, "i1=" + second, "Count=2" })
                    Assert.Contains("FenriLorTempValues\\" + value + NL, steps[3]);
                // After the icon click the Hold item reads Release 2 Document(s), checked, and the
                // tooltip adds the count.
                Assert.Contains("item: Release 2 Document(s) [checked]", steps[4]);
                Assert.Contains("tooltip: Fax to Outlook Selected, (2 documents ready)", steps[4]);
                // Held jobs keep their files until released.
                Assert.True(File.Exists(folder.File("first0.tif")) && File.Exists(second));
            }
        }

        [Fact]
        public void ReleasingOneHeldJobDeliversIt_AndTheNextReleaseOnlyTheNewJob()
        {
            using (Folder folder = new Folder())
            {
                string first = folder.Job("first", 1), second = folder.Job("second", 1);
                string firstMail = folder.Mail("first0.tif"), secondMail = folder.Mail("second0.tif");
                // Steps: 1 Hold, 2 first job, 3 icon, 4 release, 5 Hold, 6 second job, 7 icon, 8
                // release, 9 Exit.
                string[] steps = Child.Tray(folder, "DaldeTo.exe", "3 \"job=" + first + "\" icon 3 3 \"job=" + second + "\" icon 3 8");
                Assert.Contains("item: Release 1 Document(s) [checked]", steps[3]);
                Assert.Contains(firstMail, steps[4]);
                // The item keeps its Release text after the release but is unchecked, which the NL
                // right after the text proves.
                Assert.Contains("item: Release 1 Document(s)" + NL, steps[4]);
                Assert.Contains("FenriLorTempValues\\Count=0", steps[4]);
                Assert.Contains("FenriLorTempValues\\isOnHold=False", steps[4]);
                // The release removes the queued values, so the later release in steps[8] cannot
                // send the first job again.
                Assert.DoesNotContain("FenriLorTempValues\\0=", steps[4]);
                Assert.DoesNotContain("FenriLorTempValues\\i0=", steps[4]);
                Assert.Contains(secondMail, steps[8]);
                Assert.DoesNotContain("first0.tif", steps[8]);
                foreach (string name in new[] { "first0.tif", "first.ini", "second0.tif", "second.ini" })
                    Assert.False(File.Exists(folder.File(name)), name);
            }
        }

        [Fact]
        public void AHeldJobOutlookCannotTake_AndAJobTheFaxServerDoesNotGet_KeepTheirFiles()
        {
            // No fax server runs, and the held job's TIFF is gone.
            using (Folder folder = new Folder())
            {
                string gone = folder.Job("gone", 1), web = folder.Job("web", 1);
                File.Delete(folder.File("gone0.tif"));
                // Steps: 1 Hold, 2 the job whose TIFF is gone, 3 icon, 4 release, 5 Web Client, 6
                // the web job, 7 Exit.
                string[] steps = Child.Tray(folder, "DaldeTo.exe", "3 \"job=" + gone + "\" icon 3 0 \"job=" + web + "\" 8");
                Assert.Contains("message: : Microsoft Outlook is not installed.", steps[4]);
                Assert.True(File.Exists(gone));
                // With no server listening, the web job is reported as not sent and its files
                // stay.
                Assert.Contains("could not be sent", steps[6]);
                Assert.True(File.Exists(web) && File.Exists(folder.File("web0.tif")));
            }
        }

        [Fact]
        public void AJobHeldBeforeARestart_IsReleasedOnce()
        {
            using (Folder folder = new Folder())
            {
                string ini = folder.Job("held", 1);
                string mail = folder.Mail("held0.tif");
                // The first run holds the job and exits, leaving it in the registry under the same
                // HOME.
                Child.Tray(folder, "DaldeTo.exe", "3 \"job=" + ini + "\" 8");
                string[] steps = Child.Tray(folder, "DaldeTo.exe", "show 3 8");
                // The second run starts with the item already reading Release 1 Document(s),
                // checked, from that registry; step 3 then releases it.
                Assert.Contains("item: Release 1 Document(s) [checked]", steps[1]);
                Assert.Contains(mail, steps[2]);
                Assert.Contains("FenriLorTempValues\\Count=0", steps[2]);
                Assert.Contains("FenriLorTempValues\\isOnHold=False", steps[2]);
                Assert.False(File.Exists(ini) || File.Exists(folder.File("held0.tif")));
            }
        }
    }
}
