/*
 * Holds the two user configurations for a measurement run. Each one is a UserViewModel created up
 * front with a fixed panel label and role. User 1 starts as Master and User 2 starts as Slave.
 * Either user object can later be replaced through its property, which passes the property name to
 * OnPropertyChanged.
 */
using NORRIRA.Equipment.SocialNetwork.App.Common;

namespace NORRIRA.Equipment.SocialNetwork.App.ViewModels
{
    public class MeasurementViewModel : BaseViewModel
    {
        private UserViewModel user1;
        private UserViewModel user2;

        public MeasurementViewModel()
        {
            // Apart from PanelLabel and Behavior, the remaining settings keep the UserViewModel
            // constructor defaults.
            this.user1 = new UserViewModel
            {
                PanelLabel = "User 1",
                Behavior = BehaviorType.Master
            };

            // This sets the opposite role to User 1, so a fresh measurement has one Master and one
            // Slave.
            this.user2 = new UserViewModel
            {
                PanelLabel = "User 2",
                Behavior = BehaviorType.Slave
            };
        }

        public UserViewModel User1
        {
            get
            {
                return this.user1;
            }

            set
            {
                // This is a reference comparison. Editing fields of the existing user does not
                // raise "User1"; only assigning another instance does.
                if (this.user1 != value)
                {
                    this.user1 = value;
                    this.OnPropertyChanged("User1");
                }
            }
        }

        public UserViewModel User2
        {
            get
            {
                return this.user2;
            }

            set
            {
                if (this.user2 != value)
                {
                    this.user2 = value;
                    this.OnPropertyChanged("User2");
                }
            }
        }
    }
}
