// Stand-in for the backend servers that can't be had here: the photographer sign-in and album
// server, the partner sign-in (and watermark) server, the version server, the download server and
// the photo upload server. One HttpListener on http://localhost:8000/ answers for all of them from
// data.json beside it; SMS codes are printed on the console instead of being sent.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ServerStub
{
    public static class StubServer
    {
        public const string Prefix = "http://localhost:8000/";
        private static HttpListener listener;
        private static string folder;
        private static JObject data;
        private static readonly Dictionary<string, string> smsCodes = new Dictionary<string, string>();
        private static readonly Random random = new Random();

        public static void Main()
        {
            Start(AppDomain.CurrentDomain.BaseDirectory);
            Console.WriteLine("Stand-in server listening on " + Prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts listening; data.json is read from the folder, downloads/ and uploads/ live in it.</summary>
        public static void Start(string dataFolder)
        {
            folder = dataFolder;
            data = JObject.Parse(File.ReadAllText(Path.Combine(folder, "data.json")));
            Directory.CreateDirectory(Path.Combine(folder, "downloads"));
            Directory.CreateDirectory(Path.Combine(folder, "uploads"));
            listener = new HttpListener();
            listener.Prefixes.Add(Prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Stop()
        {
            listener.Close();
        }

        private static void Serve()
        {
            while (true)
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
                    Handle(context);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private static Dictionary<string, string> ParseQuery(string rawUrl)
        {
            var query = new Dictionary<string, string>();
            int mark = rawUrl.IndexOf('?');
            if (mark < 0) return query;
            foreach (string pair in rawUrl.Substring(mark + 1).Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0) query[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            return query;
        }

        private static void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            var q = ParseQuery(context.Request.RawUrl);
            switch (path)
            {
                case "/cameraUser/sendSmsCode": SendJson(context, SendSmsCode(q["callPhone"])); return;
                case "/cameraUser/uploadLogin": SendJson(context, PhotographerLogin(q["callPhone"], q["code"])); return;
                case "/registerInfo/uploadImageLogin": SendJson(context, PartnerLogin(q["callPhone"], q["password"], q["type"])); return;
                case "/album/queryAlbumByCameraUserId":
                    SendJson(context, Albums(a => (string)a["cameraUserId"] == q["cameraUserId"], q));
                    return;
                case "/album/queryLeafAlbumByThirdUserId":
                    SendJson(context, Albums(a => (string)a["thirdUserId"] == q["thirdUserId"] && (string)a["thirdUserType"] == q["thirdUserType"], q));
                    return;
                case "/photoWatermark/queryWatermarkByAlbumId": SendJson(context, Watermarks(q["albumId"])); return;
                case "/uploadImgVersion/checkVersion": SendJson(context, CheckVersion(q["version"])); return;
                case "/GetUplaodStatus": SendXml(context, HeldBytes(q["md5String"]).ToString()); return;
                case "/UploadImg": SendXml(context, Upload(context.Request, q) ? "OK" : "Failed"); return;
            }
            if (path.StartsWith("/download/"))
            {
                string file = Path.Combine(folder, "downloads", Path.GetFileName(path.Substring("/download/".Length)));
                if (File.Exists(file)) SendBytes(context, File.ReadAllBytes(file), "application/octet-stream");
                else context.Response.StatusCode = 404;
            }
            else if (path.StartsWith("/watermark/"))
            {
                SendBytes(context, BlankPng(), "image/png");
            }
            else
            {
                context.Response.StatusCode = 404;
            }
        }

        private static JObject SendSmsCode(string phone)
        {
            if (!data["photographers"].Any(p => (string)p["callPhone"] == phone))
                return new JObject { ["status"] = 1, ["message"] = "该手机号未注册摄影师账号" };
            string code = random.Next(100000, 1000000).ToString();
            lock (smsCodes) smsCodes[phone] = code;
            Console.WriteLine("SMS to " + phone + ": " + code);
            return new JObject { ["status"] = 0, ["message"] = "验证码已发送，请查收短信" };
        }

        private static JObject PhotographerLogin(string phone, string code)
        {
            string sent;
            lock (smsCodes) smsCodes.TryGetValue(phone, out sent);
            JToken user = data["photographers"].FirstOrDefault(p => (string)p["callPhone"] == phone);
            if (user == null || sent == null || sent != code)
                return new JObject { ["status"] = 1, ["result"] = new JObject(), ["message"] = "验证码错误" };
            return new JObject
            {
                ["status"] = 0,
                ["result"] = new JObject { ["cameraUserId"] = user["cameraUserId"], ["userName"] = user["userName"] }
            };
        }

        private static JObject PartnerLogin(string userName, string password, string type)
        {
            JToken user = data["partners"].FirstOrDefault(p => (string)p["userName"] == userName
                && (string)p["password"] == password && (string)p["type"] == type);
            if (user == null)
                return new JObject { ["status"] = 1, ["result"] = null, ["msg"] = "用户名、密码或用户类型错误" };
            return new JObject
            {
                ["status"] = 0,
                ["result"] = new JObject { ["TargetUserId"] = user["TargetUserId"], ["TargetUserType"] = user["TargetUserType"], ["name"] = user["name"] }
            };
        }

        private static JObject Albums(Func<JToken, bool> owned, Dictionary<string, string> q)
        {
            int page = int.Parse(q["page"]), size = int.Parse(q["size"]);
            var content = data["albums"].Where(owned)
                .Skip((int)Math.Min((long)page * size, int.MaxValue)).Take(size)
                .Select(a => new JObject { ["album_id"] = a["album_id"], ["album_name"] = a["album_name"], ["task_end_time"] = a["task_end_time"] });
            return new JObject { ["status"] = 0, ["result"] = new JObject { ["content"] = new JArray(content) } };
        }

        private static JObject Watermarks(string albumId)
        {
            var list = data["watermarks"].Where(w => (string)w["albumId"] == albumId).Select(w =>
            {
                var item = (JObject)w.DeepClone();
                item["watermarkImgUrl"] = Prefix + "watermark/" + (string)w["photoWatermarkId"] + ".png";
                return item;
            });
            return new JObject { ["status"] = 0, ["result"] = new JArray(list) };
        }

        private static JObject CheckVersion(string version)
        {
            JToken latest = data["latestVersion"];
            Version running;
            bool newer = !Version.TryParse(version, out running) || new Version((string)latest["version"]) > running;
            if (!newer) return new JObject { ["status"] = 0, ["hasNew"] = 0 };
            return new JObject { ["status"] = 0, ["hasNew"] = 1, ["content"] = new JObject { ["version"] = latest["version"], ["url"] = latest["url"] } };
        }

        private static string PartPath(string id)
        {
            return Path.Combine(folder, "uploads", Path.GetFileName(id) + ".part");
        }

        private static long HeldBytes(string id)
        {
            var part = new FileInfo(PartPath(id));
            return part.Exists ? part.Length : 0;
        }

        /// <summary>Appends the chunk when it starts where the held bytes end; keeps the whole file under its name once complete.</summary>
        private static bool Upload(HttpListenerRequest request, Dictionary<string, string> q)
        {
            long start = long.Parse(q["start"]), end = long.Parse(q["end"]), length = long.Parse(q["length"]);
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            if (start != HeldBytes(q["id"]) || body.Length != end - start) return false;
            using (var part = new FileStream(PartPath(q["id"]), FileMode.Append))
                body.WriteTo(part);
            if (end == length)
            {
                string name = q["name"].Split('/', '\\').Last();
                File.Copy(PartPath(q["id"]), Path.Combine(folder, "uploads", name), true);
            }
            return true;
        }

        /// <summary>A small blank PNG, the placeholder for every watermark image.</summary>
        private static byte[] BlankPng()
        {
            using (var bitmap = new Bitmap(60, 20))
            using (var stream = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(Color.White);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        private static void SendJson(HttpListenerContext context, JObject reply)
        {
            SendBytes(context, Encoding.UTF8.GetBytes(reply.ToString()), "application/json; charset=utf-8");
        }

        private static void SendXml(HttpListenerContext context, string text)
        {
            SendBytes(context, Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><result>" + text + "</result>"), "text/xml; charset=utf-8");
        }

        private static void SendBytes(HttpListenerContext context, byte[] body, string contentType)
        {
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
