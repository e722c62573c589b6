// Stand-in for the maker's client library of the social network's web API (see README.md): the
// calls that MeasurementActivity makes, each one request to the stand-in server.
using NORRIRA.Equipment.SocialNetwork.Weibo.Entity.Comment;
using NORRIRA.Equipment.SocialNetwork.Weibo.Entity.Status;

namespace NORRIRA.Equipment.SocialNetwork.Weibo
{
    public class WeiboClient
    {
        public WeiboClient(OAuth oAuth)
        {
            this.Api = new WeiboApi(oAuth);
        }

        public WeiboApi Api { get; private set; }
    }

    public class WeiboApi
    {
        internal WeiboApi(OAuth oAuth)
        {
            this.Status = new StatusApi(oAuth);
            this.Comment = new CommentApi(oAuth);
        }

        public StatusApi Status { get; private set; }

        public CommentApi Comment { get; private set; }
    }

    public class StatusApi
    {
        private readonly OAuth oAuth;

        internal StatusApi(OAuth oAuth)
        {
            this.oAuth = oAuth;
        }

        /// <summary>
        /// The newest statuses of the account and its friends, newest first.
        /// </summary>
        public StatusCollection FriendsTimeline(StatusRequest request)
        {
            return this.oAuth.Send("statuses/friends_timeline", request).ToObject<StatusCollection>();
        }

        public StatusEntity NewStatusWithImage(NewStatusWithImageRequest request)
        {
            return this.oAuth.Send("statuses/upload", request).ToObject<StatusEntity>();
        }

        public StatusEntity Repost(RepostRequest request)
        {
            return this.oAuth.Send("statuses/repost", request).ToObject<StatusEntity>();
        }
    }

    public class CommentApi
    {
        private readonly OAuth oAuth;

        internal CommentApi(OAuth oAuth)
        {
            this.oAuth = oAuth;
        }

        /// <summary>
        /// The comments of one status, newest first.
        /// </summary>
        public CommentCollection Show(CommentRequest request)
        {
            return this.oAuth.Send("comments/show", request).ToObject<CommentCollection>();
        }

        public CommentEntity NewComment(NewCommentRequest request)
        {
            return this.oAuth.Send("comments/create", request).ToObject<CommentEntity>();
        }
    }
}
