// Stand-in for the maker's client library of the social network's web API (see README.md).
namespace NORRIRA.Equipment.SocialNetwork.Weibo.Entity.OAuth
{
    /// <summary>
    /// Whether the service still takes the access token.
    /// </summary>
    public enum TokenResult
    {
        Available,
        Unavailable,
    }
}
