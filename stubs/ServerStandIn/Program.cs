// Stand-in for the maker's config centre and alert service, one HTTP server on a loopback port:
//   GET /?_action=getconfigs&key=a&key=b  answers the values of a and b from a key=value file,
//                                         read at every request, joined by "*|*".
//   POST /warn/syskey/post                records the system key and the text of Warn's JSON,
//                                         on standard output and in a file.
// Usage: ServerStandIn.exe PORT CONFIG_FILE WARN_FILE. It also answers requests sent to it as a
// proxy (an absolute URL on the request line).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

namespace ServerStandIn
{
    public class Program
    {
        private static string _configFile;
        private static string _warnFile;
        private static readonly object _locker = new object();

        public static void Main(string[] args)
        {
            _configFile = args[1];
            _warnFile = args[2];
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    string[] requestLine = readLine(stream).Split(' ');
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    string line;
                    while ((line = readLine(stream)).Length > 0)
                    {
                        int colon = line.IndexOf(':');
                        headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                    string value;
                    if (headers.TryGetValue("Expect", out value) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                        write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                    byte[] body = new byte[headers.TryGetValue("Content-Length", out value) ? int.Parse(value) : 0];
                    for (int read = 0, n; read < body.Length; read += n)
                        if ((n = stream.Read(body, read, body.Length - read)) <= 0)
                            throw new IOException("request body cut short");
                    // A request sent through a proxy names the whole URL.
                    Uri url = new Uri(new Uri("http://127.0.0.1/"), requestLine[1]);
                    var query = HttpUtility.ParseQueryString(url.Query, Encoding.UTF8);
                    if (requestLine[0] == "GET" && url.AbsolutePath == "/" && query["_action"] == "getconfigs")
                        respond(stream, 200, getConfigs(query.GetValues("key") ?? new string[0]));
                    else if (requestLine[0] == "POST" && url.AbsolutePath == "/warn/syskey/post")
                        respond(stream, 200, recordWarn(Encoding.UTF8.GetString(body)));
                    else
                        respond(stream, 404, "not found");
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
            }
        }

        private static string getConfigs(string[] keys)
        {
            var values = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(_configFile))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                    values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return string.Join("*|*", keys.Select(k => values.ContainsKey(k) ? values[k] : ""));
        }

        private static string recordWarn(string json)
        {
            JToken item = JObject.Parse(json)["Item"];
            string record = string.Format("{0}\n{1}\n", item["Key"], item["Value"]);
            lock (_locker)
            {
                Console.Write(record);
                File.AppendAllText(_warnFile, record);
            }
            return "OK";
        }

        private static void respond(NetworkStream stream, int status, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            write(stream, string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n", status, status == 200 ? "OK" : "Not Found", body.Length));
            stream.Write(body, 0, body.Length);
        }

        private static void write(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string readLine(NetworkStream stream)
        {
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != '\n')
            {
                if (b < 0)
                    throw new IOException("connection closed");
                if (b != '\r')
                    line.Append((char)b);
            }
            return line.ToString();
        }
    }
}
