namespace NORRIRA.Equipment.SocialNetwork.App.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Shows one user, its DataContext UserViewModel, with a button that asks to configure it.
    /// </summary>
    public partial class UserPanel : UserControl
    {
        /// <summary>
        /// Raised from the panel itself, so a handler gets the panel as sender.
        /// </summary>
        public static readonly RoutedEvent ConfigClickedEvent =
            EventManager.RegisterRoutedEvent(
                "ConfigClicked",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(UserPanel));

        public UserPanel()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler ConfigClicked
        {
            add { AddHandler(ConfigClickedEvent, value); }
            remove { RemoveHandler(ConfigClickedEvent, value); }
        }

        private void OnConfigButtonClicked(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ConfigClickedEvent, this));
        }
    }
}
