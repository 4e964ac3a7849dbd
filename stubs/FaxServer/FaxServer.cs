// Stand-in for the fax server that WebPrint.exe posts to (the real one can't be had here).
// Usage: FaxServer.exe PORT FOLDER. It listens on 127.0.0.1:PORT, stores the file of each
// multipart/form-data POST in FOLDER and prints the stored file's name and size.
using System;
using System.IO;
using System.Net;
using System.Text;

static class FaxServer
{
    static void Main(string[] args)
    {
        string prefix = "http://127.0.0.1:" + args[0] + "/";
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Console.WriteLine("Listening on " + prefix);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            MemoryStream body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            string name = Store(body.ToArray(), context.Request.ContentType, args[1]);
            context.Response.StatusCode = name == null ? 400 : 200;
            context.Response.Close();
        }
    }

    // Writes the first part's content under the part's file name; null when there is no file part.
    static string Store(byte[] body, string contentType, string folder)
    {
        int at = contentType == null ? -1 : contentType.IndexOf("boundary=");
        if (at < 0)
            return null;
        // Latin-1 maps each byte to one char, so indexes in the text are indexes in the body.
        string text = Encoding.GetEncoding("ISO-8859-1").GetString(body);
        string boundary = "--" + contentType.Substring(at + 9).Trim('"');
        int nameStart = text.IndexOf("filename=\"");
        int headersEnd = text.IndexOf("\r\n\r\n");
        if (nameStart < 0 || headersEnd < 0)
            return null;
        nameStart += 10;
        string name = Path.GetFileName(text.Substring(nameStart, text.IndexOf('"', nameStart) - nameStart));
        int start = headersEnd + 4;
        int end = text.IndexOf("\r\n" + boundary, start);
        Directory.CreateDirectory(folder);
        using (FileStream file = File.Create(Path.Combine(folder, name)))
            file.Write(body, start, end - start);
        Console.WriteLine("Stored " + name + " (" + (end - start) + " bytes)");
        return name;
    }
}
