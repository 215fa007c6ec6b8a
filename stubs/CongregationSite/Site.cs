// Replacement for the congregation's web site, which can't be reached here: the partners/welcome calls that
// EvroDex makes, on 127.0.0.1. The families (id, passcode, email) come from a data file; there is no mail
// server, so a mail and each check-in are written to the site's output. Every answer is a JSON object of strings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace CongregationSite
{
    public class Site
    {
        readonly HttpListener listener = new HttpListener();
        readonly List<string[]> families;
        readonly TextWriter output;

        public Site(string familiesFile, int port, TextWriter output)
        {
            families = File.ReadLines(familiesFile).Skip(1).Select(line => line.Split(',')).ToList();
            this.output = output;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/partners/welcome/");
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    Answer(await listener.GetContextAsync());
                }
            });
        }

        // Takes the site off the network (as when it is down) until it is started again.
        public void Stop()
        {
            listener.Stop();
        }

        void Answer(HttpListenerContext context)
        {
            var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
            var answer = new Dictionary<string, string>();

            switch (context.Request.Url.Segments.Last())
            {
                case "mobileLogin":
                    string[] family = families.Find(f => f[1] == form["password"]);
                    if (family != null)
                    {
                        answer["id"] = family[0];
                    }
                    break;
                case "sendPasscode":
                    family = families.Find(f => string.Equals(f[2], form["email"], StringComparison.OrdinalIgnoreCase));
                    if (family != null)
                    {
                        output.WriteLine("mail to " + family[2] + ": Your family passcode is " + family[1]);
                        answer["success"] = "true";
                    }
                    break;
                case "checkin":
                    family = families.Find(f => f[0] == form["id"]);
                    if (family != null)
                    {
                        string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        output.WriteLine("check-in of family " + family[0] + " at " + time);
                        answer["added"] = time;
                    }
                    break;
                default:
                    context.Response.StatusCode = 404;
                    break;
            }

            using (var writer = new StreamWriter(context.Response.OutputStream))
            {
                writer.Write(JsonSerializer.Serialize(answer));
            }
        }
    }
}
