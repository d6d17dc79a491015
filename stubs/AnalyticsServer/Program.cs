// Stand-in for the game's analytics server (the replacement): listens on 127.0.0.1:PORT; POST /eventv5
// with the form field "datas" (a JSON array of events) appends each event as one line to FILE.
// Usage: dotnet run --project stubs/AnalyticsServer -- PORT FILE
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 2 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("usage: AnalyticsServer PORT FILE");
            return 2;
        }
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("Analytics server on http://127.0.0.1:" + port + "/eventv5, events to " + Path.GetFullPath(args[1]));
        while (true)
        {
            var context = listener.GetContext();
            int status = Handle(context.Request, args[1]);
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " -> " + status);
            context.Response.StatusCode = status;
            context.Response.Close();
        }
    }

    private static int Handle(HttpListenerRequest request, string file)
    {
        if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/eventv5")
        {
            return 404;
        }
        string body;
        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
        {
            body = reader.ReadToEnd();
        }
        string datas = ReadField(body, request.ContentType ?? "", "datas");
        JsonArray events;
        try
        {
            events = datas == null ? null : JsonNode.Parse(datas) as JsonArray;
        }
        catch (System.Text.Json.JsonException)
        {
            events = null;
        }
        if (events == null)
        {
            return 400;
        }
        var lines = new StringBuilder();
        foreach (var item in events)
        {
            lines.Append(item == null ? "null" : item.ToJsonString()).Append('\n');
        }
        File.AppendAllText(file, lines.ToString());
        return 200;
    }

    // The field's value from a urlencoded or a multipart/form-data body; null when absent.
    private static string ReadField(string body, string contentType, string name)
    {
        int b = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
        if (b < 0)
        {
            return HttpUtility.ParseQueryString(body)[name];
        }
        string boundary = "--" + contentType.Substring(b + 9).Trim('"');
        foreach (string part in body.Split(boundary))
        {
            int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (split >= 0 && part.Substring(0, split).Contains("name=\"" + name + "\""))
            {
                string value = part.Substring(split + 4);
                return value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
            }
        }
        return null;
    }
}
