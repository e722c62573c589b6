// Stand-in for the maker's client library of the social network's web API (see README.md).
namespace NORRIRA.Equipment.SocialNetwork.Weibo.Entity
{
    /// <summary>
    /// The author of a status or comment.
    /// </summary>
    public class UserEntity
    {
        public string DisplayName { get; set; }
    }
}
