// Replacement for the app's two web services, on 127.0.0.1 only:
// - the spreadsheet web app: GET /macros/s/<script>/exec?sheetID=<id>&sheetName=<tab> answers
//   {"rows":[{"<column>":"<value>",...},...]} from <data>/sheets/<id>/<tab>.tsv (first line: the
//   column names), each cell a JSON string; an unknown sheet or tab answers 404;
// - the news website and the images the sheets name: every other path is a file under <data>/site/
//   ("/" and "/x/" serve index.html).
// Usage: SheetServer [port] [data folder]   (defaults: 5080 and stubs/data)
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace SheetServer
{
    public class SheetServer : IDisposable
    {
        public const int DefaultPort = 5080;
        readonly HttpListener listener = new HttpListener();
        readonly string dataDir;

        public SheetServer(int port, string dataDir)
        {
            // Made absolute once, so the files served do not depend on the current directory
            // changing later.
            this.dataDir = Path.GetFullPath(dataDir);
            Port = port;
            // Start throws HttpListenerException when the port is taken; AppTest catches exactly
            // that to fall back to a free port.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // The constructor returns at once while Serve runs on the thread pool, handling one
            // request at a time because Answer is synchronous.
            Task.Run(Serve);
        }

        public int Port { get; }
        public string Url => "http://127.0.0.1:" + Port;

        public static void Main(string[] args)
        {
            using var server = new SheetServer(args.Length > 0 ? int.Parse(args[0]) : DefaultPort, args.Length > 1 ? args[1] : "stubs/data");
            Console.WriteLine("Serving " + server.dataDir + " on " + server.Url + " (Ctrl+C to stop)");
            // The listener runs on a background task, so Main only has to keep the process alive.
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // After Dispose closes the listener, the pending GetContextAsync throws and the
                // loop ends here.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                // Any exception from Answer, such as an empty sheet file, becomes a 500 whose body
                // is the exception message.
                try { Answer(context.Request, context.Response); }
                catch (Exception e) { Send(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); }
            }
        }

        void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            if (path.StartsWith("/macros/s/") && path.EndsWith("/exec"))
            {
                // A missing parameter becomes "", so sheetID=abc&sheetName=Servants reads
                // <data>/sheets/abc/Servants.tsv, while a missing name looks for abc/.tsv.
                string file = Path.Combine(dataDir, "sheets", request.QueryString["sheetID"] ?? "", (request.QueryString["sheetName"] ?? "") + ".tsv");
                if (!File.Exists(file)) { Send(response, 404, "text/plain", Encoding.UTF8.GetBytes("no such sheet")); return; }
                Send(response, 200, "application/json", Encoding.UTF8.GetBytes(SheetJson(File.ReadAllLines(file))));
                return;
            }
            // The leading slash is trimmed because Path.Combine would otherwise drop dataDir and
            // site for a rooted second part.
            string local = Path.Combine(dataDir, "site", Uri.UnescapeDataString(path).TrimStart('/'));
            // For example, "/news/" serves site/news/index.html.
            if (path.EndsWith("/")) local = Path.Combine(local, "index.html");
            if (!File.Exists(local)) { Send(response, 404, "text/plain", Encoding.UTF8.GetBytes("not found")); return; }
            // The match is case-sensitive, so ".PNG" is sent as application/octet-stream.
            string type = Path.GetExtension(local) switch { ".html" => "text/html; charset=utf-8", ".png" => "image/png", _ => "application/octet-stream" };
            Send(response, 200, type, File.ReadAllBytes(local));
        }

        /// <summary>First line: column names; each further line a row of tab-separated cells.</summary>
        public static string SheetJson(string[] lines)
        {
            // An empty file has no lines[0] and throws, which Serve turns into a 500.
            string[] columns = lines[0].Split('\t');
            var rows = new JArray(lines.Skip(1).Where(l => l != "").Select(line =>
            {
                string[] cells = line.Split('\t');
                // Short rows are padded and extra cells dropped: with columns a,b,c, "1\t2" gives
                // {"a":"1","b":"2","c":""}.
                return new JObject(columns.Select((c, i) => new JProperty(c, i < cells.Length ? cells[i] : "")));
            }));
            return new JObject(new JProperty("rows", rows)).ToString(Newtonsoft.Json.Formatting.None);
        }

        static void Send(HttpListenerResponse response, int status, string type, byte[] body)
        {
            // Status and type are set before writing, since the headers go out with the first
            // bytes of the body.
            response.StatusCode = status;
            response.ContentType = type;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        public void Dispose() => listener.Close();
    }
}
