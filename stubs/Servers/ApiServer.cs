// Stand-in for the company's API server (the fyConURL setting): photo upload, push recording,
// push users from pushusers.json, and the car logo and upload files.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace Servers;

public class ApiServer(string dataDir)
{
    public void Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }) { IsBackground = true }.Start();
    }

    void Serve(HttpListenerContext context)
    {
        using HttpListenerResponse response = context.Response;
        // One request a connection: Mono's client sometimes sends on a kept-alive connection that
        // the listener has already dropped.
        response.KeepAlive = false;
        string path = Uri.UnescapeDataString(context.Request.Url!.AbsolutePath).TrimStart('/');
        string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
        string? reply = null;
        switch (path)
        {
            case "api/Upfile":
                JsonNode upload = JsonNode.Parse(body)!;
                string name = upload["name"] + "." + upload["type"];
                Directory.CreateDirectory(Path.Combine(dataDir, "upload"));
                File.WriteAllBytes(Path.Combine(dataDir, "upload", name), Convert.FromBase64String((string)upload["data"]!));
                reply = $"\"http://{context.Request.Url.Authority}/upload/{name}\"";
                break;
            case "api/BossPush":
                lock (this)
                {
                    File.AppendAllText(Path.Combine(dataDir, "push.log"), body.ReplaceLineEndings(" ") + "\n");
                }
                reply = JsonNode.Parse((string)JsonNode.Parse(body)!["ValuesTag"]!)!.AsArray().Count.ToString();
                break;
            case "api/PushUser":
                string company = (string)JsonNode.Parse(body)!["company"]!;
                var users = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "pushusers.json")))!.AsArray();
                reply = new JsonArray(users.Where(u => (string)u!["Company"]! == company).Select(u => u!.DeepClone()).ToArray()).ToJsonString();
                break;
        }
        string file = path.StartsWith("carLogo/") ? Path.Combine(AppContext.BaseDirectory, path)
            : path.StartsWith("upload/") ? Path.Combine(dataDir, path) : "";
        byte[] data = reply != null ? Encoding.UTF8.GetBytes(reply)
            : !path.Contains("..") && File.Exists(file) ? File.ReadAllBytes(file) : [];
        response.StatusCode = reply != null || data.Length > 0 ? 200 : 404;
        response.ContentType = reply != null ? "application/json; charset=utf-8" : "image/jpeg";
        response.OutputStream.Write(data);
    }
}
