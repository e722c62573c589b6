// Stand-in for the maker's client library of the social network's web API (see README.md): the
// sign-in, and the one place where every call becomes an HTTP request to the stand-in server.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NORRIRA.Equipment.SocialNetwork.Weibo.Entity.OAuth;

namespace NORRIRA.Equipment.SocialNetwork.Weibo
{
    /// <summary>
    /// One account's session with the service, whose base URL is read from the environment
    /// variable WEIBO_SERVER_URL (this machine's loopback by default).
    /// </summary>
    public class OAuth
    {
        /// <summary>
        /// The setting that points the library at the service.
        /// </summary>
        public const string ServerUrlVariable = "WEIBO_SERVER_URL";

        /// <summary>
        /// Where the library looks, and the stand-in server listens, when nothing else is set.
        /// </summary>
        public const string DefaultServerUrl = "http://127.0.0.1:8780/";

        private readonly Uri serverUrl;
        private readonly BindIPEndPoint bindIPEndPoint;
        private string accessToken;

        /// <summary>
        /// The stand-in service registers no applications, so the app key, secret and callback
        /// URL are not sent.
        /// </summary>
        public OAuth(string appKey, string appSecret, string accessToken, string callbackUrl, BindIPEndPoint bindIPEndPoint)
        {
            this.serverUrl = new Uri(Environment.GetEnvironmentVariable(ServerUrlVariable) ?? DefaultServerUrl);
            this.accessToken = accessToken;
            this.bindIPEndPoint = bindIPEndPoint;
        }

        /// <summary>
        /// The proxy of every request; null connects directly.
        /// </summary>
        public WebProxy Proxy { get; set; }

        /// <summary>
        /// False when the service refuses the user name and password or cannot be reached. The
        /// verification code is for a service that asks for one; the stand-in never does.
        /// </summary>
        public bool UserLogOn(string userName, string password, string verificationCode)
        {
            try
            {
                this.accessToken = (string)this.Send("oauth2/logon", new { UserName = userName, Password = password })["AccessToken"];
                return true;
            }
            catch (WebException)
            {
                this.accessToken = null;
                return false;
            }
        }

        public TokenResult VerifyAccessToken()
        {
            try
            {
                this.Send("oauth2/verify", null);
                return TokenResult.Available;
            }
            catch (WebException)
            {
                return TokenResult.Unavailable;
            }
        }

        /// <summary>
        /// False, rather than an exception, when there is no token or the service does not answer.
        /// </summary>
        public bool UserLogOff()
        {
            if (this.accessToken == null)
            {
                return false;
            }
            try
            {
                this.Send("oauth2/logoff", null);
                this.accessToken = null;
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// Posts the body as JSON with the access token, through the proxy and from the local end
        /// point that the delegate picks; an HTTP error comes back as a WebException.
        /// </summary>
        internal JToken Send(string path, object body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(this.serverUrl, path));
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Proxy = this.Proxy == null ? null : new ThroughProxy(this.Proxy);
            request.ServicePoint.BindIPEndPointDelegate = this.bindIPEndPoint;
            if (this.accessToken != null)
            {
                request.Headers[HttpRequestHeader.Authorization] = "OAuth2 " + this.accessToken;
            }
            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body ?? new object()));
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return JToken.Parse(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// Sends even to a server on this machine through the proxy, which WebProxy itself would
        /// bypass, so that the stand-in server is reached as a remote service would be.
        /// </summary>
        private sealed class ThroughProxy : IWebProxy
        {
            private readonly WebProxy proxy;

            public ThroughProxy(WebProxy proxy)
            {
                this.proxy = proxy;
            }

            public ICredentials Credentials
            {
                get { return this.proxy.Credentials; }
                set { this.proxy.Credentials = value; }
            }

            public Uri GetProxy(Uri destination)
            {
                return this.proxy.Address;
            }

            public bool IsBypassed(Uri host)
            {
                return false;
            }
        }
    }
}
