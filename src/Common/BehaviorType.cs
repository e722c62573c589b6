/*
 * The two roles a user takes; MeasurementView sends each role's progress to its own property.
 */
namespace NORRIRA.Equipment.SocialNetwork.App.Common
{
    public enum BehaviorType
    {
        Master,
        Slave,
    }
}
