// Stand-in for the patch server: a plain HTTP file server on 127.0.0.1 that serves one folder
// under /patch/ and builds manifest.json from that folder's files on each request, unless the folder
// holds a manifest.json of its own.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace SelreZo.Stubs
{
    public class PatchServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _root;

        public PatchServer(int port, string root)
        {
            _root = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar);
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/patch/");
            _listener.Start();
            Task.Run(ListenAsync);
        }

        private async Task ListenAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await _listener.GetContextAsync();
                }
                catch
                {
                    return;
                }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            using (var resp = ctx.Response)
            {
                var rel = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath.Substring("/patch/".Length));
                var path = Path.Combine(_root, rel.Replace('/', Path.DirectorySeparatorChar));
                byte[] body;
                if (rel == "manifest.json" && !File.Exists(path))
                    body = Encoding.UTF8.GetBytes(Manifest());
                else if (File.Exists(path))
                    body = File.ReadAllBytes(path);
                else
                {
                    resp.StatusCode = 404;
                    return;
                }
                resp.ContentLength64 = body.Length;
                resp.OutputStream.Write(body, 0, body.Length);
            }
        }

        private string Manifest()
        {
            var files = Directory.GetFiles(_root, "*", SearchOption.AllDirectories)
                .Select(f => new { full = f, path = f.Substring(_root.Length + 1).Replace(Path.DirectorySeparatorChar, '/') })
                .Where(f => f.path != "manifest.json" && !f.path.StartsWith("launcher/"))
                .Select(f => new { f.path, size = new FileInfo(f.full).Length, sha256 = Sha256(f.full) })
                .ToList();
            return JsonSerializer.Serialize(new { files });
        }

        private static string Sha256(string path)
        {
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(path))).Replace("-", "");
        }

        public void Dispose()
        {
            _listener.Close();
        }

        // PatchServer <port> <folder>: serves until it is stopped.
        public static void Main(string[] args)
        {
            using (new PatchServer(int.Parse(args[0]), args[1]))
            {
                Console.WriteLine("Patch server: http://127.0.0.1:" + args[0] + "/patch/ <- " + args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
