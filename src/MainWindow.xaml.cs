/*
 * The main window's start, stop and close handlers act through the MainViewModel found in
 * DataContext. Start and stop only set its Status to Measuring or Idle. Close shuts the whole
 * application down unless a measurement is running, and in that case the click is ignored. With no
 * MainViewModel in DataContext, start and stop do nothing and close always shuts down.
 */
namespace NORRIRA.Equipment.SocialNetwork.App
{
    using Common;
    using ViewModels;
    using NORRIRA.Equipment.SocialNetwork.App.Properties;
    using System.Windows;

    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        public void OnStartButtonClicked(object sender, RoutedEventArgs e)
        {
            MainViewModel mainViewModel = this.DataContext as MainViewModel;
            if (mainViewModel != null)
            {
                mainViewModel.Status = StatusType.Measuring;
            }
        }

        public void OnStopButtonClicked(object sender, RoutedEventArgs e)
        {
            MainViewModel mainViewModel = this.DataContext as MainViewModel;
            if (mainViewModel != null)
            {
                mainViewModel.Status = StatusType.Idle;
            }
        }

        public void OnCloseButtonClicked(object sender, RoutedEventArgs e)
        {
            bool close = true;
            MainViewModel mainViewModel = this.DataContext as MainViewModel;
            // Only Measuring blocks closing; Idle and Editing both let the application shut down.
            if ((mainViewModel != null) && (mainViewModel.Status == StatusType.Measuring))
            {
                close = false;
            }
            else
            {
                close = true;
            }

            if (close)
            {
                // Shutdown ends the whole application, not only this window.
                Application.Current.Shutdown();
            }
        }
    }
}
