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
        string datas = HttpUtility.ParseQueryString(body)["datas"];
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
}
