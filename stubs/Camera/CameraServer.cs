// Stand-in for an IP camera: an HTTP server on 127.0.0.1 that asks for a Basic login, answers its alarm input
// at <any path>/alarm ("1" or "0"), serves a blank JPEG at <any path>.jpg and a plain page elsewhere.
// Usage: dotnet run --project stubs/Camera -- PORT LOGIN PASSWORD, then type 1 or 0 to set the alarm input.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Camera
{
    public class CameraServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string authorization;
        public string Alarm = "0";

        public CameraServer(int port, string login, string password)
        {
            authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password));
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Serve();
        }

        public static void Main(string[] args)
        {
            var camera = new CameraServer(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine($"Camera on http://127.0.0.1:{args[0]}/: type 1 or 0 to set the alarm input, an empty line to stop");
            for (string line; !string.IsNullOrEmpty(line = Console.ReadLine()?.Trim());)
                if (line == "1" || line == "0")
                    camera.Alarm = line;
            camera.Dispose();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var path = context.Request.Url.AbsolutePath;
                var response = context.Response;
                byte[] body;
                if (context.Request.Headers["Authorization"] != authorization)
                {
                    response.StatusCode = 401;
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"AlarmPTZ camera\"");
                    body = Encoding.UTF8.GetBytes("Unauthorized");
                }
                else if (path.EndsWith("/alarm"))
                    body = Encoding.UTF8.GetBytes(Alarm);
                else if (path.EndsWith(".jpg"))
                {
                    response.ContentType = "image/jpeg";
                    body = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "snapshot.jpg"));
                }
                else
                {
                    response.ContentType = "text/html";
                    body = Encoding.UTF8.GetBytes("<html><body><img src=\"snapshot.jpg\"></body></html>");
                }
                Console.WriteLine($"{context.Request.HttpMethod} {path} {response.StatusCode}");
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body);
                response.Close();
            }
        }
    }
}
