using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FaxPrinter.Tests
{
    /// <summary>
    /// A program of bin/ run under mono as a child process, with a HOME of the test's own (a fresh
    /// registry) and, as the README starts it, MONO_IOMAP=all.
    /// </summary>
    sealed class Child : IDisposable
    {
        public static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin"));
        readonly Process process = new Process();
        readonly StringBuilder output = new StringBuilder();

        public Child(string home, string exe, string arguments, bool iomap = true)
        {
            process.StartInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, exe) + "\" " + arguments);
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.WorkingDirectory = home;
            process.StartInfo.EnvironmentVariables["HOME"] = home;
            if (iomap)
                process.StartInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            else
                process.StartInfo.EnvironmentVariables.Remove("MONO_IOMAP");
            process.OutputDataReceived += Collect;
            process.ErrorDataReceived += Collect;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>The fax server stand-in on the port that the shipped FServers.xml names.</summary>
        public static Child FaxServer(Folder folder)
        {
            Child server = new Child(folder.Path, "FaxServer.exe", "8765 \"" + folder.File("inbox") + "\"");
            server.WaitFor(() => server.Output.Contains("Listening"));
            return server;
        }

        /// <summary>
        /// Runs a tray program through TrayDriver.exe with the given steps; returns what it printed
        /// before the first step, then what each step printed.
        /// </summary>
        public static string[] Tray(Folder folder, string program, string steps, bool iomap = true)
        {
            using (Child driver = new Child(folder.Path, "TrayDriver.exe", "\"\" \"" + Path.Combine(Bin, program) + "\" " + steps, iomap))
            {
                string output = driver.WaitForExit();
                Assert.Contains("ended", output);
                return output.Split(new[] { "step: " }, StringSplitOptions.None);
            }
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public int ExitCode
        {
            get { return process.ExitCode; }
        }

        void Collect(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
                lock (output) output.AppendLine(e.Data);
        }

        public string WaitForExit()
        {
            Assert.True(process.WaitForExit(90000), "still running; printed:\n" + Output);
            process.WaitForExit();
            return Output;
        }

        public void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(200);
            Assert.True(condition(), "not seen; printed:\n" + Output);
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>A test's own folder: HOME, and the print jobs that the printer driver leaves.</summary>
    sealed class Folder : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "faxprinter-" + Guid.NewGuid().ToString("N"));

        public Folder()
        {
            Directory.CreateDirectory(Path);
        }

        /// <summary>A job's ini file whose [TIF] section names the given number of new TIFF files.</summary>
        public string Job(string name, int files)
        {
            StringBuilder ini = new StringBuilder("[TIF]\nFileCount=" + files + "\n");
            for (int i = 0; i < files; i++)
            {
                string tif = File(name + i + ".tif");
                using (Bitmap page = new Bitmap(20 + i, 30))
                    page.Save(tif, ImageFormat.Tiff);
                ini.Append("File" + i + "=" + tif + "\n");
            }
            System.IO.File.WriteAllText(File(name + ".ini"), ini.ToString());
            return File(name + ".ini");
        }

        public string File(string name)
        {
            return System.IO.Path.Combine(Path, name);
        }

        /// <summary>What the Outlook stand-in prints for a message with this file attached.</summary>
        public string Mail(string name)
        {
            return "Outlook: new message with " + File(name) + " (" + new FileInfo(File(name)).Length + " bytes)";
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
