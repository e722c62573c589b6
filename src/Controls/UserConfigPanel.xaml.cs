namespace NORRIRA.Equipment.SocialNetwork.App.Controls
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Windows;
    using System.Windows.Controls;
    using ViewModels;

    /// <summary>
    /// Edits its DataContext UserViewModel; Save and Cancel are left to the view that shows it.
    /// </summary>
    public partial class UserConfigPanel : UserControl
    {
        /// <summary>
        /// The interfaces a user can send from: Auto, then each interface of the machine, listed
        /// once so that a saved choice is the same entry when the panel opens again.
        /// </summary>
        public static readonly List<NetworkInfo> NetworkInterfaces =
            new[] { NetworkInfo.Auto }
            .Concat(NetworkInterface.GetAllNetworkInterfaces().Select(data => new NetworkInfo(data)))
            .ToList();

        public static readonly RoutedEvent SaveClickedEvent =
            EventManager.RegisterRoutedEvent(
                "SaveClicked",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(UserConfigPanel));

        public static readonly RoutedEvent CancelClickedEvent =
            EventManager.RegisterRoutedEvent(
                "CancelClicked",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(UserConfigPanel));

        public UserConfigPanel()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler SaveClicked
        {
            add { AddHandler(SaveClickedEvent, value); }
            remove { RemoveHandler(SaveClickedEvent, value); }
        }

        public event RoutedEventHandler CancelClicked
        {
            add { AddHandler(CancelClickedEvent, value); }
            remove { RemoveHandler(CancelClickedEvent, value); }
        }

        private void OnSaveButtonClicked(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(SaveClickedEvent, this));
        }

        private void OnCancelButtonClicked(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CancelClickedEvent, this));
        }
    }
}
