// Stand-in for the outside web servers the programs fetch from (the events list, the file server
// and its download endpoint, the LAN server): it serves one folder on 127.0.0.1 by path, and
// answers a POST with form field fname with the file of that name from the folder that holds the
// endpoint's path.
//   dotnet run --project stubs/WebServer -- FOLDER [PORT]
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public static class WebServer
{
    public static int Main(string[] args)
    {
        Serve(args.Length > 0 ? args[0] : ".", args.Length > 1 ? int.Parse(args[1]) : 8080);
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    /// <summary>Serves the folder on 127.0.0.1 at the port from a background thread.</summary>
    public static HttpListener Serve(string folder, int port)
    {
        string root = Path.GetFullPath(folder);
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("serving " + root + " on http://127.0.0.1:" + port + "/");
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(root, context);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    private static void Answer(string root, HttpListenerContext context)
    {
        string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
        if (context.Request.HttpMethod == "POST")
        {
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string fname = null;
            foreach (string pair in body.Split('&'))
            {
                string[] kv = pair.Split(new[] { '=' }, 2);
                if (kv.Length == 2 && WebUtility.UrlDecode(kv[0]) == "fname") fname = WebUtility.UrlDecode(kv[1]);
            }
            path = Path.Combine(Path.GetDirectoryName(path) ?? "", fname ?? "");
        }
        string file = Path.GetFullPath(Path.Combine(root, path));
        bool inside = file.StartsWith(root + Path.DirectorySeparatorChar);
        Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " -> " + (inside && File.Exists(file) ? path : "404"));
        if (!inside || !File.Exists(file))
        {
            context.Response.StatusCode = 404;
            return;
        }
        byte[] bytes = File.ReadAllBytes(file);
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
    }
}
