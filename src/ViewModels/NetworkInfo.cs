/*
 * Wraps a System.Net NetworkInterface with a display name for selection lists. It also offers a
 * shared Auto entry that has no interface behind it. Name and Data can be changed later through
 * notifying setters.
 */
using System.Net.NetworkInformation;

namespace NORRIRA.Equipment.SocialNetwork.App.ViewModels
{
    public class NetworkInfo : BaseViewModel
    {
        /// <summary>
        /// This is a single shared sentinel with the name "- Auto -" and a null Data. Code can test
        /// for it by reference, as the UserViewModel default does.
        /// </summary>
        public static readonly NetworkInfo Auto = new NetworkInfo("- Auto -");

        private string name;
        private NetworkInterface networkData;

        /// <summary>
        /// When data is null, both Name and Data stay null rather than getting a placeholder.
        /// </summary>
        public NetworkInfo(NetworkInterface data)
        {
            if (data != null)
            {
                this.name = data.Name;
                this.networkData = data;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        public NetworkInterface Data
        {
            get
            {
                return this.networkData;
            }

            set
            {
                if (this.networkData != value)
                {
                    this.networkData = value;
                    this.OnPropertyChanged("Data");
                }
            }
        }

        /// <summary>
        /// Only this class can call this constructor, and it is used to build the Auto sentinel
        /// without a real interface.
        /// </summary>
        private NetworkInfo(string name)
        {
            this.name = name;
            this.networkData = null;
        }
    }
}
