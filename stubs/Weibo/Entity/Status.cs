// Stand-in for the maker's client library of the social network's web API (see README.md):
// statuses, and the requests that read and write them.
using System.Collections.Generic;
using NORRIRA.Equipment.SocialNetwork.Weibo.Enums;

namespace NORRIRA.Equipment.SocialNetwork.Weibo.Entity.Status
{
    public class StatusEntity
    {
        public long Id { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// In the service's form, read by ConvertStringToDateTime.
        /// </summary>
        public string CreatedDate { get; set; }

        public UserEntity Author { get; set; }
    }

    public class StatusCollection
    {
        public List<StatusEntity> StatusList { get; set; }
    }

    public class StatusRequest
    {
        public int RecordPerPage { get; set; }
    }

    public class NewStatusWithImageRequest
    {
        public string Text { get; set; }

        public byte[] ImageBuffer { get; set; }

        public StatusVisibleType VisibleType { get; set; }
    }

    public class RepostRequest
    {
        /// <summary>
        /// The status reposted.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// The text of the repost.
        /// </summary>
        public string Status { get; set; }

        public CommentType CommentType { get; set; }
    }
}
