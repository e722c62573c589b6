/*
 * Holds one status value that starts at Idle and passes "Status" to OnPropertyChanged only when a
 * different value is assigned.
 */
using NORRIRA.Equipment.SocialNetwork.App.Common;

namespace NORRIRA.Equipment.SocialNetwork.App.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        private StatusType statusType;

        public MainViewModel()
        {
            this.statusType = StatusType.Idle;
        }

        public StatusType Status
        {
            get
            {
                return this.statusType;
            }

            set
            {
                // Assigning the status it already holds does nothing, so repeated sets raise no
                // extra notification.
                if (this.statusType != value)
                {
                    this.statusType = value;
                    this.OnPropertyChanged("Status");
                }
            }
        }
    }
}
