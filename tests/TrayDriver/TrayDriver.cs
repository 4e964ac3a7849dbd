// Test helper: starts a tray program (DaldeTo.exe or the StartupForm example) through its own Main,
// then runs the steps named on its command line from the program's message loop, closes each
// message box that shows, and prints the menu, the tooltip and the registry after every step.
// Usage: TrayDriver.exe JOB.INI|"" PROGRAM.exe STEP... (StartupForm takes JOB.INI from this command line)
// A step is a menu item's index (clicked), "icon" (the tray icon clicked), "job=INI" (FenriLor.exe
// run with INI and waited for), "copydata=INI" (a WM_COPYDATA message carrying INI, laid out as
// Windows lays it out) or "clipboard=INI" (INI in the clipboard, then the message that names it); any
// other step only prints.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

static class TrayDriver
{
    const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
    static Form tray;
    static Queue<string> steps;

    [StructLayout(LayoutKind.Sequential)]
    struct CopyData
    {
        public IntPtr dwData;
        public uint cbData;
        public IntPtr lpData;
    }

    [STAThread]
    static void Main(string[] args)
    {
        steps = new Queue<string>(args);
        steps.Dequeue();
        Assembly program = Assembly.LoadFrom(steps.Dequeue());
        // Two timers: Mono fires no timer again while its own Tick runs, and a step's Tick waits
        // for its message box.
        Start(AnswerMessageBox);
        Start(RunStep);
        program.EntryPoint.Invoke(null, null);
        Console.WriteLine("ended");
        Show();
    }

    static void Start(EventHandler tick)
    {
        Timer timer = new Timer();
        timer.Interval = 200;
        timer.Tick += tick;
        timer.Start();
    }

    static void AnswerMessageBox(object sender, EventArgs e)
    {
        foreach (Form form in Application.OpenForms)
        {
            FieldInfo text = form.GetType().GetField("msgbox_text", Hidden);
            if (text != null)
            {
                Console.WriteLine("message: " + form.Text + ": " + text.GetValue(form));
                form.Close();
                return;
            }
            if (form.GetType().GetField("cntxMenu") != null)
                tray = form;
        }
    }

    static void RunStep(object sender, EventArgs e)
    {
        if (tray == null || steps.Count == 0)
            return;
        string step = steps.Dequeue();
        Console.WriteLine("step: " + step);
        Run(step);
        Show();
    }

    static void Run(string step)
    {
        int index;
        if (int.TryParse(step, out index))
            Menu().MenuItems[index].PerformClick();
        else if (step == "icon")
            typeof(NotifyIcon).GetMethod("OnClick", Hidden).Invoke(Icon(), new object[] { EventArgs.Empty });
        else if (step.StartsWith("job="))
        {
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "FenriLor.exe"), "\"" + step.Substring(4) + "\"");
            start.UseShellExecute = false;
            Process.Start(start).WaitForExit();
        }
        else if (step.StartsWith("copydata="))
        {
            CopyData data = new CopyData();
            data.dwData = (IntPtr)0x8000;
            data.lpData = Marshal.StringToHGlobalAnsi(step.Substring(9));
            data.cbData = (uint)step.Length - 8;
            IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, pointer, false);
            Send(0x4A, pointer);
        }
        else if (step.StartsWith("clipboard="))
        {
            Clipboard.SetData("Your Virtual Printer Example Clipboard Format", step.Substring(10));
            Send(0x8000, IntPtr.Zero);
        }
    }

    static void Send(int message, IntPtr lParam)
    {
        object[] arguments = { Message.Create(tray.Handle, message, IntPtr.Zero, lParam) };
        typeof(Control).GetMethod("WndProc", Hidden).Invoke(tray, arguments);
    }

    static ContextMenu Menu()
    {
        return (ContextMenu)tray.GetType().GetField("cntxMenu").GetValue(tray);
    }

    static NotifyIcon Icon()
    {
        return (NotifyIcon)tray.GetType().GetField("notifyicon").GetValue(tray);
    }

    static void Show()
    {
        if (tray != null)
        {
            foreach (MenuItem item in Menu().MenuItems)
                Console.WriteLine("item: " + item.Text + (item.Checked ? " [checked]" : "") + (item.Enabled ? "" : " [disabled]"));
            Console.WriteLine("tooltip: " + Icon().Text + (Icon().Visible ? "" : " [hidden]"));
        }
        foreach (string name in new[] { "FenriLorTempValues", "WelsaRix IP Printer" })
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\" + name);
            if (key == null)
                continue;
            foreach (string value in key.GetValueNames())
                Console.WriteLine("registry: " + name + "\\" + value + "=" + key.GetValue(value));
            // Closed, so that Mono reads the key anew the next time, as the tray does.
            key.Close();
        }
    }
}
