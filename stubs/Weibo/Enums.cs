// Stand-in for the maker's client library of the social network's web API (see README.md).
namespace NORRIRA.Equipment.SocialNetwork.Weibo.Enums
{
    /// <summary>
    /// Who sees a new status: All shows it on every friend's timeline.
    /// </summary>
    public enum StatusVisibleType
    {
        All,
    }

    /// <summary>
    /// Whether a repost also comments on the status reposted (Current) with the repost's text.
    /// </summary>
    public enum CommentType
    {
        None,
        Current,
    }
}
