// Stand-in for the social network's web service (see README.md): what each call does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using NORRIRA.Equipment.SocialNetwork.Weibo.Enums;
using NORRIRA.Equipment.SocialNetwork.Weibo.Utility;

namespace NORRIRA.Equipment.SocialNetwork.Weibo.Server
{
    public class ServiceException : Exception
    {
        public ServiceException(int statusCode, string message)
            : base(message)
        {
            this.StatusCode = statusCode;
        }

        public int StatusCode { get; private set; }
    }

    /// <summary>
    /// Every account is a friend of every other: a friends timeline holds the statuses of all.
    /// </summary>
    public class Service
    {
        private readonly List<Account> accounts = new List<Account>();
        private readonly Dictionary<string, Account> sessions = new Dictionary<string, Account>();
        private readonly List<Post> statuses = new List<Post>();
        private readonly List<Post> comments = new List<Post>();
        private readonly object gate = new object();
        private long lastId;

        /// <summary>
        /// One account a line: login, password and display name, apart by white space.
        /// </summary>
        public Service(IEnumerable<string> accountLines)
        {
            foreach (string line in accountLines.Where(line => line.Trim().Length > 0))
            {
                string[] parts = line.Trim().Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                this.accounts.Add(new Account { Login = parts[0], Password = parts[1], DisplayName = parts[2].Trim() });
            }
        }

        public object Call(string path, string token, JObject body)
        {
            lock (this.gate)
            {
                if (path == "/oauth2/logon")
                {
                    Account account = this.accounts.FirstOrDefault(a => a.Login == (string)body["UserName"] && a.Password == (string)body["Password"]);
                    if (account == null)
                    {
                        throw new ServiceException(403, "wrong user name or password");
                    }
                    string newToken = Guid.NewGuid().ToString("N");
                    this.sessions[newToken] = account;
                    return new { AccessToken = newToken };
                }
                Account user;
                if (!this.sessions.TryGetValue(token, out user))
                {
                    throw new ServiceException(401, "no valid access token");
                }
                switch (path)
                {
                    case "/oauth2/verify":
                        return new { user.DisplayName };
                    case "/oauth2/logoff":
                        this.sessions.Remove(token);
                        return new { };
                    case "/statuses/friends_timeline":
                        return new
                        {
                            StatusList = this.statuses
                                .Where(s => s.Visible == (int)StatusVisibleType.All || s.Author == user)
                                .OrderByDescending(s => s.Id)
                                .Take((int)body["RecordPerPage"])
                                .Select(ToJson)
                        };
                    case "/statuses/upload":
                        return ToJson(this.Add(this.statuses, new Post
                        {
                            Author = user,
                            Text = (string)body["Text"],
                            Image = (byte[])body["ImageBuffer"],
                            Visible = (int)body["VisibleType"]
                        }));
                    case "/statuses/repost":
                        Post reposted = this.FindStatus(body);
                        Post repost = this.Add(this.statuses, new Post { Author = user, Text = (string)body["Status"], Target = reposted });
                        if ((int)body["CommentType"] == (int)CommentType.Current)
                        {
                            this.Add(this.comments, new Post { Author = user, Text = repost.Text, Target = reposted });
                        }
                        return ToJson(repost);
                    case "/comments/show":
                        Post status = this.FindStatus(body);
                        return new
                        {
                            CommentList = this.comments
                                .Where(c => c.Target == status)
                                .OrderByDescending(c => c.Id)
                                .Take((int)body["RecordPerPage"])
                                .Select(CommentToJson)
                        };
                    case "/comments/create":
                        Post commented = this.FindStatus(body);
                        Post comment = this.Add(this.comments, new Post { Author = user, Text = (string)body["Text"], Target = commented });
                        if ((bool)body["CommentToOriginalPost"] && commented.Target != null)
                        {
                            this.Add(this.comments, new Post { Author = user, Text = comment.Text, Target = commented.Target });
                        }
                        return CommentToJson(comment);
                    default:
                        throw new ServiceException(404, "no such call: " + path);
                }
            }
        }

        private static object ToJson(Post status)
        {
            return new
            {
                status.Id,
                status.Text,
                CreatedDate = status.Created.ToString(WeiboUtility.DateFormat, CultureInfo.InvariantCulture),
                Author = new { status.Author.DisplayName }
            };
        }

        private static object CommentToJson(Post comment)
        {
            return new { comment.Id, comment.Text, Author = new { comment.Author.DisplayName }, Status = ToJson(comment.Target) };
        }

        private Post FindStatus(JObject body)
        {
            Post status = this.statuses.FirstOrDefault(s => s.Id == (long)body["Id"]);
            if (status == null)
            {
                throw new ServiceException(404, "no such status");
            }
            return status;
        }

        private Post Add(List<Post> posts, Post post)
        {
            post.Id = ++this.lastId;
            post.Created = DateTimeOffset.Now;
            posts.Add(post);
            return post;
        }

        private class Account
        {
            public string Login { get; set; }

            public string Password { get; set; }

            public string DisplayName { get; set; }
        }

        /// <summary>
        /// A status, or a comment: Target is the status commented on, or the one a repost shares.
        /// </summary>
        private class Post
        {
            public long Id { get; set; }

            public Account Author { get; set; }

            public string Text { get; set; }

            public byte[] Image { get; set; }

            public int Visible { get; set; }

            public DateTimeOffset Created { get; set; }

            public Post Target { get; set; }
        }
    }
}
