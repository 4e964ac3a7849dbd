// Stand-in for PrintDisp.exe, the printer driver's dispatcher that the DrameZo tray starts from the
// system folder: it says that it was started and exits at once.
static class PrintDisp
{
    static void Main()
    {
        System.Console.WriteLine("PrintDisp.exe started");
    }
}
