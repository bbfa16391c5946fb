// Stand-ins for the servers that the product talks to and that can't be had here, all on one 127.0.0.1 port:
//   licence server      POST /api/license/login | /api/license/validate -> always refuses (HTTP 403 with a message)
//   update server       GET  /<file>                                     -> files of <data>/update (version.json, update.zip)
//   Revit Server REST   GET  /RevitServerAdminRESTService<ver>/AdminRESTService.svc/<a|b|c>/contents
//                                                                        -> folders and .rvt models under <data>/revitserver/a/b/c
//   Telegram Bot API    POST /bot<token>/<method>                        -> records each call as a JSON line in <data>/telegram/calls.jsonl
// Usage: mono StubServers.exe PORT DATA_DIR   (runs until killed)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace StubServers
{
    internal static class Program
    {
        private static string _data;

        private static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            _data = Path.GetFullPath(args[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"stand-in servers on http://127.0.0.1:{port}/, data in {_data}");
            while (true)
            {
                var context = listener.GetContext();
                try { Handle(context); }
                catch (Exception ex) { Reply(context.Response, 500, "text/plain", ex.Message); }
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath);

            if (path.StartsWith("/api/license/"))
            {
                Reply(context.Response, 403, "application/json", JsonConvert.SerializeObject(new
                {
                    success = false, valid = false, message = "Лицензия не найдена или отозвана"
                }));
            }
            else if (path.StartsWith("/bot"))
            {
                Telegram(context, path);
            }
            else if (path.StartsWith("/RevitServerAdminRESTService"))
            {
                RevitServer(context, path);
            }
            else
            {
                string file = Path.Combine(_data, "update", path.TrimStart('/'));
                if (File.Exists(file)) Reply(context.Response, 200, "application/octet-stream", File.ReadAllBytes(file));
                else Reply(context.Response, 404, "text/plain", "not found");
            }
        }

        private static void RevitServer(HttpListenerContext context, string path)
        {
            // .../AdminRESTService.svc/<folder path with '|'>/contents
            var parts = path.Split('/');
            int svc = Array.FindIndex(parts, p => p == "AdminRESTService.svc");
            if (svc < 0 || parts.Last() != "contents" || string.IsNullOrEmpty(context.Request.Headers["User-Name"]))
            {
                Reply(context.Response, 400, "text/plain", "bad request");
                return;
            }
            string folderPath = string.Join("/", parts.Skip(svc + 1).Take(parts.Length - svc - 2)).Replace('|', '/').Trim('/');
            string dir = Path.Combine(_data, "revitserver", folderPath);
            if (!Directory.Exists(dir))
            {
                Reply(context.Response, 404, "text/plain", "no such folder");
                return;
            }
            // The reply has only Path, folder names, and model names and sizes. Revit Server's
            // contents reply also carries fields such as lock state and drive space, which are
            // absent here.
            var answer = new
            {
                Path = folderPath.Replace('/', '\\'),
                Folders = Directory.GetDirectories(dir).Select(d => new { Name = Path.GetFileName(d) }).ToList(),
                Models = Directory.GetFiles(dir, "*.rvt").Select(f => new { Name = Path.GetFileName(f), Size = new FileInfo(f).Length }).ToList()
            };
            Reply(context.Response, 200, "application/json", JsonConvert.SerializeObject(answer));
        }

        private static void Telegram(HttpListenerContext context, string path)
        {
            // /bot<token>/<method>
            var parts = path.Split('/');
            var call = new Dictionary<string, object>
            {
                ["token"] = parts[1].Substring(3),
                ["method"] = parts.Length > 2 ? parts[2] : ""
            };
            byte[] body;
            using (var ms = new MemoryStream()) { context.Request.InputStream.CopyTo(ms); body = ms.ToArray(); }
            string type = context.Request.ContentType ?? "";
            if (type.StartsWith("multipart/form-data"))
            {
                foreach (var field in Multipart(body, type.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"')))
                    call[field.Key] = field.Value;
            }
            else if (type.StartsWith("application/json"))
            {
                foreach (var field in JsonConvert.DeserializeObject<Dictionary<string, object>>(Encoding.UTF8.GetString(body)))
                    call[field.Key] = field.Value;
            }
            string dir = Path.Combine(_data, "telegram");
            Directory.CreateDirectory(dir);
            File.AppendAllText(Path.Combine(dir, "calls.jsonl"), JsonConvert.SerializeObject(call) + "\n");
            // Any token and any method are accepted, and every call gets this same reply with
            // message_id 1 and no other message fields. The Bot API refuses a token it does not
            // know and returns the whole sent message.
            Reply(context.Response, 200, "application/json", "{\"ok\":true,\"result\":{\"message_id\":1}}");
        }

        /// <summary>Fields of a multipart body; a file part gives "name: file <filename> (<n> bytes)".</summary>
        private static Dictionary<string, string> Multipart(byte[] body, string boundary)
        {
            var fields = new Dictionary<string, string>();
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(body);
            foreach (string part in text.Split(new[] { "--" + boundary }, StringSplitOptions.None))
            {
                int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (split < 0) continue;
                string head = Encoding.UTF8.GetString(Encoding.GetEncoding("ISO-8859-1").GetBytes(part.Substring(0, split)));
                string value = part.Substring(split + 4);
                if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
                string name = Attribute(head, "name");
                if (name == null) continue;
                string fileName = Attribute(head, "filename");
                fields[name] = fileName != null
                    ? $"file {fileName} ({value.Length} bytes)"
                    : Encoding.UTF8.GetString(Encoding.GetEncoding("ISO-8859-1").GetBytes(value));
            }
            return fields;
        }

        private static string Attribute(string head, string attribute)
        {
            // name="value" or name=value (up to ';' or the end of the line)
            var match = System.Text.RegularExpressions.Regex.Match(head, $@"[;\s]{attribute}=(""(?<v>[^""]*)""|(?<v>[^;\r\n]*))");
            return match.Success ? match.Groups["v"].Value.Trim() : null;
        }

        private static void Reply(HttpListenerResponse response, int status, string type, string text) =>
            Reply(response, status, type + "; charset=utf-8", Encoding.UTF8.GetBytes(text));

        private static void Reply(HttpListenerResponse response, int status, string type, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = type;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.OutputStream.Close();
        }
    }
}
