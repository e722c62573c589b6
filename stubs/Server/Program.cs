// Stand-in for the social network's web service (see README.md): the accounts of a text file,
// and statuses, comments and sessions kept in memory, over HTTP with JSON.
// Usage: WeiboServer.exe ACCOUNTS_FILE [PREFIX], PREFIX by default http://127.0.0.1:8780/
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NORRIRA.Equipment.SocialNetwork.Weibo.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Service service = new Service(File.ReadAllLines(args[0]));
            string prefix = args.Length > 1 ? args[1] : OAuth.DefaultServerUrl;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening on " + prefix);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(state => Handle(service, context));
            }
        }

        /// <summary>
        /// Answers with the call's JSON, or with the status code of a ServiceException.
        /// </summary>
        private static void Handle(Service service, HttpListenerContext context)
        {
            object result;
            try
            {
                JObject body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = JObject.Parse(reader.ReadToEnd());
                }
                string authorization = context.Request.Headers["Authorization"] ?? string.Empty;
                result = service.Call(context.Request.Url.AbsolutePath, authorization.Replace("OAuth2 ", string.Empty), body);
            }
            catch (ServiceException exception)
            {
                context.Response.StatusCode = exception.StatusCode;
                result = new { Error = exception.Message };
            }
            catch (JsonException exception)
            {
                context.Response.StatusCode = 400;
                result = new { Error = exception.Message };
            }
            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }
}
