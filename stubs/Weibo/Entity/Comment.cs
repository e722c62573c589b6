// Stand-in for the maker's client library of the social network's web API (see README.md):
// comments, and the requests that read and write them.
using System.Collections.Generic;
using NORRIRA.Equipment.SocialNetwork.Weibo.Entity.Status;

namespace NORRIRA.Equipment.SocialNetwork.Weibo.Entity.Comment
{
    public class CommentEntity
    {
        public long Id { get; set; }

        public string Text { get; set; }

        public UserEntity Author { get; set; }

        /// <summary>
        /// The status commented on.
        /// </summary>
        public StatusEntity Status { get; set; }
    }

    public class CommentCollection
    {
        public List<CommentEntity> CommentList { get; set; }
    }

    public class CommentRequest
    {
        /// <summary>
        /// The status whose comments are read.
        /// </summary>
        public long Id { get; set; }

        public int RecordPerPage { get; set; }
    }

    public class NewCommentRequest
    {
        /// <summary>
        /// The status commented on.
        /// </summary>
        public long Id { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// When the status is a repost, the comment goes on the original post too.
        /// </summary>
        public bool CommentToOriginalPost { get; set; }
    }
}
