/*
 * The three view states; measurement starts only on a change from Idle to Measuring.
 */
namespace NORRIRA.Equipment.SocialNetwork.App.Common
{
    public enum StatusType
    {
        Idle,
        Editing,
        Measuring,
    }
}
