/*
 * Runs FenriLor's StartupForm through its example host, either alone or under TrayDriver.exe, each
 * time in a Folder of its own. Under the driver the job argument is an empty string, so jobs come
 * only from steps: copydata, clipboard or the host's own command line. This menu has no
 * separators: 0 Fax to Web Client, 1 Fax to Outlook, 2 Hold, 4 About, 5 Exit. Its Outlook lines
 * come from the tray's own process, not from a FenriLor.exe run.
 */
using System;
using System.IO;
using Xunit;

namespace FaxPrinter.Tests
{
    /// <summary>FenriLor's StartupForm tray, run by its example host.</summary>
    public class StartupFormTests
    {
        static readonly string NL = Environment.NewLine;

        [Fact]
        public void TheExampleDeliversTheJobOnItsCommandLineToOutlook_AndRunsOn()
        {
            using (Folder folder = new Folder())
            {
                string ini = folder.Job("job", 1);
                string mail = folder.Mail("job0.tif");
                // The ini path is the host's only argument, which StartupForm reads from the
                // command line at start.
                using (Child example = new Child(folder.Path, "StartupFormHost.exe", "\"" + ini + "\""))
                {
                    // Polling until the mail line shows and both files are gone makes sure the job
                    // is done before the still-running check.
                    example.WaitFor(() => example.Output.Contains(mail) && !File.Exists(ini) && !File.Exists(folder.File("job0.tif")));
                    // Still running: the tray stays up after the job.
                    Assert.Throws<InvalidOperationException>(() => example.ExitCode);
                }
            }
        }

        [Fact]
        public void FaxToWebClientAndFaxToOutlookSwitchWhereTheNextJobGoes_AboutShowsTheBox()
        {
            using (Folder folder = new Folder())
            using (Child server = Child.FaxServer(folder))
            {
                string web = folder.Job("web", 1), outlook = folder.Job("outlook", 1);
                string mail = folder.Mail("outlook0.tif");
                // Steps: 1 show, 2 Web Client, 3 web job, 4 Outlook, 5 outlook job, 6 About, 7
                // Exit.
                string[] steps = Child.Tray(folder, "StartupFormHost.exe", "show 0 \"copydata=" + web + "\" 1 \"copydata=" + outlook + "\" 4 5");
                // The whole menu in order, with only the Settings item disabled.
                Assert.Contains(string.Join(NL, "item: Fax to Web Client", "item: Fax to Outlook [checked]", "item: Hold",
                    "item: WelsaRix Settings... [disabled]", "item: About...", "item: Exit"), steps[1]);
                Assert.Contains("item: Fax to Web Client [checked]" + NL + "item: Fax to Outlook" + NL, steps[2]);
                // The server works apart from the tray, so its output is polled.
                server.WaitFor(() => server.Output.Contains("Stored web0.tif"));
                Assert.Contains("item: Fax to Web Client" + NL + "item: Fax to Outlook [checked]", steps[4]);
                Assert.Contains(mail, steps[5]);
                // This About box carries the WelsaRix names, not the DrameZo ones.
                Assert.Contains("message: About WelsaRix Print Monitor: Welsarix Print Monitor", steps[6]);
                // Both delivered jobs have their ini files deleted.
                Assert.False(File.Exists(web) || File.Exists(outlook));
            }
        }

        [Fact]
        public void AJobNamedInTheClipboardGoesToOutlook_AndAJobThatIsNotSentKeepsItsFiles()
        {
            // No fax server runs, and one job's TIFF is gone, so Outlook cannot take it.
            using (Folder folder = new Folder())
            {
                string clip = folder.Job("clip", 1), gone = folder.Job("gone", 1), web = folder.Job("web", 1);
                string mail = folder.Mail("clip0.tif");
                File.Delete(folder.File("gone0.tif"));
                // Steps: 1 clipboard job, 2 copydata job with the missing TIFF, 3 Web Client, 4
                // web job with no server, 5 Exit.
                string[] steps = Child.Tray(folder, "StartupFormHost.exe", "\"clipboard=" + clip + "\" \"copydata=" + gone + "\" 0 \"copydata=" + web + "\" 5");
                // With no target chosen, the clipboard job goes to Outlook and its files are
                // deleted.
                Assert.Contains(mail, steps[1]);
                Assert.False(File.Exists(clip) || File.Exists(folder.File("clip0.tif")));
                Assert.Contains("message: : Microsoft Outlook is not installed.", steps[2]);
                Assert.True(File.Exists(gone));
                Assert.Contains("could not be sent", steps[4]);
                Assert.True(File.Exists(web) && File.Exists(folder.File("web0.tif")));
            }
        }

        [Fact]
        public void ExitWhileOnHold_KeepsTheHeldJobForTheNextStart_AndFenriLorReadsTheKeyAfterwards()
        {
            using (Folder folder = new Folder())
            {
                string ini = folder.Job("held", 1);
                string mail = folder.Mail("held0.tif");
                // Steps: 1 Hold on, 2 the job arrives and is held, 3 Exit, after which the
                // registry is printed.
                string[] steps = Child.Tray(folder, "StartupFormHost.exe", "2 \"copydata=" + ini + "\" 5");
                Assert.Contains("item: Hold [checked]", steps[1]);
                // Each value ends with NL so it matches whole; here OutputFolder is the .config
                // folder itself.
                foreach (string value in new[] { "OutputFolder=" + folder.File(".config"), "0=" + folder.File("held0.tif"), "i0=" + ini,
                    "IswebClient=False", "isOnHold=True", "Count=1" })
                    Assert.Contains("FenriLorTempValues\\" + value + NL, steps[3]);
                Assert.Contains("[hidden]", steps[3]);
                // Exiting while held leaves the job's files in place.
                Assert.True(File.Exists(ini) && File.Exists(folder.File("held0.tif")));

                // A second start under the same HOME: Hold starts checked from the registry, and
                // clicking it (2) releases the held job.
                steps = Child.Tray(folder, "StartupFormHost.exe", "show 2 5");
                Assert.Contains("item: Hold [checked]", steps[1]);
                Assert.Contains(mail, steps[2]);
                Assert.False(File.Exists(ini) || File.Exists(folder.File("held0.tif")));

                string next = folder.Job("next", 1);
                string nextMail = folder.Mail("next0.tif");
                // FenriLor.exe run alone after the tray reads the key the tray left and still
                // delivers to Outlook.
                using (Child fenriLor = new Child(folder.Path, "FenriLor.exe", "\"" + next + "\""))
                    Assert.Contains(nextMail, fenriLor.WaitForExit());
                Assert.False(File.Exists(next) || File.Exists(folder.File("next0.tif")));
            }
        }

        [Fact]
        public void ReleasingOneHeldJobDeliversIt_AndTheNextReleaseOnlyTheNewJob()
        {
            using (Folder folder = new Folder())
            {
                string first = folder.Job("first", 1), second = folder.Job("second", 1);
                string firstMail = folder.Mail("first0.tif"), secondMail = folder.Mail("second0.tif");
                // Steps: 1 Hold on, 2 first job, 3 Hold off releases it, 4 Hold on, 5 second job,
                // 6 release, 7 Exit.
                string[] steps = Child.Tray(folder, "StartupFormHost.exe", "2 \"copydata=" + first + "\" 2 2 \"copydata=" + second + "\" 2 5");
                Assert.Contains(firstMail, steps[3]);
                // Once released, the item is plain Hold again, unchecked.
                Assert.Contains("item: Hold" + NL, steps[3]);
                Assert.Contains(secondMail, steps[6]);
                // The second release sends only the job held since the first.
                Assert.DoesNotContain("first0.tif", steps[6]);
                Assert.False(File.Exists(first) || File.Exists(second));
            }
        }
    }
}
