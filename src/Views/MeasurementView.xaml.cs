/*
 * Runs two users' measurement activities, driven by the Status dependency property. A change from
 * Idle to Measuring builds one MeasurementActivity per user from the MeasurementViewModel in
 * DataContext, wires up its web content, finish and progress events, and starts both. A change
 * from Measuring back to Idle unhooks, stops and disposes both. Activity handlers post their work
 * to the UI thread through Dispatcher.BeginInvoke before they touch any dependency property. Each
 * user's Behavior decides whether progress goes to MasterProgress or SlaveProgress. The config
 * handlers copy a user into the edit panel, set Editing, and copy the values back on save.
 */
namespace NORRIRA.Equipment.SocialNetwork.App.Views
{
    using Controls;
    using Common;
    using ViewModels;
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for MeasurementView.xaml
    /// </summary>
    public partial class MeasurementView : UserControl, IDisposable
    {
        /// <summary>
        /// Status binds two-way by default, so changes made here, on finish or by the config
        /// handlers, flow back to a bound source. Its change callback is the only place activities
        /// are created.
        /// </summary>
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register(
                "Status",
                typeof(StatusType),
                typeof(MeasurementView),
                new FrameworkPropertyMetadata()
                {
                    PropertyChangedCallback = new PropertyChangedCallback(OnStatusChanged),
                    BindsTwoWayByDefault = true
                });
        /// <summary>
        /// It binds one-way by default and holds the latest content from user 1's activity. It is
        /// reset to "&lt;html /&gt;" when measuring ends through a finish.
        /// </summary>
        public static readonly DependencyProperty User1WebContentProperty =
            DependencyProperty.Register(
                "User1WebContent",
                typeof(string),
                typeof(MeasurementView),
                new FrameworkPropertyMetadata()
                {
                    DefaultValue = string.Empty,
                    BindsTwoWayByDefault = false
                });
        public static readonly DependencyProperty User2WebContentProperty =
            DependencyProperty.Register(
                "User2WebContent",
                typeof(string),
                typeof(MeasurementView),
                new FrameworkPropertyMetadata()
                {
                    DefaultValue = string.Empty,
                    BindsTwoWayByDefault = false
                });
        /// <summary>
        /// This is replaced with a new object on every progress event from any activity whose user
        /// is Master.
        /// </summary>
        public static readonly DependencyProperty MasterProgressProperty =
            DependencyProperty.Register(
                "MasterProgress",
                typeof(MeasurementProgressViewModel),
                typeof(MeasurementView),
                new FrameworkPropertyMetadata()
                {
                    BindsTwoWayByDefault = false,
                });
        public static readonly DependencyProperty SlaveProgressProperty =
            DependencyProperty.Register(
                "SlaveProgress",
                typeof(MeasurementProgressViewModel),
                typeof(MeasurementView),
                new FrameworkPropertyMetadata()
                {
                    BindsTwoWayByDefault = false,
                });
        /// <summary>
        /// These fields are non-null only between a start that found a view model and the matching
        /// stop or dispose.
        /// </summary>
        private MeasurementActivity user1Activity;
        private MeasurementActivity user2Activity;
        /// <summary>
        /// This is the user whose panel opened the editor; a save copies the edited values back
        /// into it.
        /// </summary>
        private UserViewModel configUser;

        public MeasurementView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This releases the activities now and suppresses the finalizer, whose Dispose(false) call
        /// would release nothing anyway.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public StatusType Status
        {
            get { return (StatusType)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        public string User1WebContent
        {
            get { return (string)GetValue(User1WebContentProperty); }
            set { SetValue(User1WebContentProperty, value); }
        }

        public string User2WebContent
        {
            get { return (string)GetValue(User2WebContentProperty); }
            set { SetValue(User2WebContentProperty, value); }
        }

        public MeasurementProgressViewModel MasterProgress
        {
            get { return (MeasurementProgressViewModel)GetValue(MasterProgressProperty); }
            set { SetValue(MasterProgressProperty, value); }
        }

        public MeasurementProgressViewModel SlaveProgress
        {
            get { return (MeasurementProgressViewModel)GetValue(SlaveProgressProperty); }
            set { SetValue(SlaveProgressProperty, value); }
        }

        /// <summary>
        /// Only two transitions act: Idle to Measuring and Measuring to Idle. Any change to or from
        /// Editing leaves the activities as they are, so going from Editing straight to Measuring
        /// starts nothing.
        /// </summary>
        private static void OnStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MeasurementView measurementView = d as MeasurementView;
            StatusType oldValue = (StatusType)e.OldValue;
            StatusType newValue = (StatusType)e.NewValue;
            if (measurementView != null)
            {
                if ((oldValue == StatusType.Idle) && (newValue == StatusType.Measuring))
                {
                    // Without a MeasurementViewModel in DataContext, Status still becomes
                    // Measuring but no activity is created.
                    MeasurementViewModel measurementViewModel = measurementView.DataContext as MeasurementViewModel;
                    if (measurementViewModel != null)
                    {
                        measurementView.user1Activity = new MeasurementActivity(measurementViewModel.User1);
                        measurementView.user1Activity.WebContentChanged += new EventHandler<MeasurementActivityWebContentChangedEventArgs>(measurementView.OnUser1ActivityWebContentChanged);
                        measurementView.user1Activity.FinishedMeasurement += new EventHandler<MeasurementActivityFinishedEventArgs>(measurementView.OnUserActivityFinished);

                        measurementView.user2Activity = new MeasurementActivity(measurementViewModel.User2);
                        measurementView.user2Activity.WebContentChanged += new EventHandler<MeasurementActivityWebContentChangedEventArgs>(measurementView.OnUser2ActivityWebContentChanged);
                        measurementView.user2Activity.FinishedMeasurement += new EventHandler<MeasurementActivityFinishedEventArgs>(measurementView.OnUserActivityFinished);

                        // Both users may share a Behavior. Then both feed the same progress
                        // property, the other property is never updated, and the later event wins.
                        switch (measurementViewModel.User1.Behavior)
                        {
                            case BehaviorType.Master:
                                measurementView.user1Activity.ProgressUpdated += new EventHandler<MeasurementActivityProgressEventArgs>(measurementView.OnMasterProgressUpdated);
                                break;
                            case BehaviorType.Slave:
                                measurementView.user1Activity.ProgressUpdated += new EventHandler<MeasurementActivityProgressEventArgs>(measurementView.OnSlaveProgressUpdated);
                                break;
                        }
                        switch (measurementViewModel.User2.Behavior)
                        {
                            case BehaviorType.Master:
                                measurementView.user2Activity.ProgressUpdated += new EventHandler<MeasurementActivityProgressEventArgs>(measurementView.OnMasterProgressUpdated);
                                break;
                            case BehaviorType.Slave:
                                measurementView.user2Activity.ProgressUpdated += new EventHandler<MeasurementActivityProgressEventArgs>(measurementView.OnSlaveProgressUpdated);
                                break;
                        }

                        // Every handler is attached before Start, so an event raised as soon as an
                        // activity starts already reaches this view.
                        measurementView.user1Activity.Start();
                        measurementView.user2Activity.Start();
                    }
                }
                else if ((oldValue == StatusType.Measuring) && (newValue == StatusType.Idle))
                {
                    // The null checks cover a start that found no view model, and a view already
                    // disposed.
                    if (measurementView.user1Activity != null)
                    {
                        // Removing a newly built delegate works because delegates for the same
                        // method and target compare equal. These handlers go before Stop, so
                        // content and finish events raised while stopping no longer reach this
                        // view. Progress handlers are removed only after Stop.
                        measurementView.user1Activity.WebContentChanged -= new EventHandler<MeasurementActivityWebContentChangedEventArgs>(measurementView.OnUser1ActivityWebContentChanged);
                        measurementView.user1Activity.FinishedMeasurement -= new EventHandler<MeasurementActivityFinishedEventArgs>(measurementView.OnUserActivityFinished);
                        measurementView.user1Activity.Stop();
                        // The same Behavior switch used at start picks which progress handler to
                        // remove.
                        switch (measurementView.user1Activity.User.Behavior)
                        {
                            case BehaviorType.Master:
                                measurementView.user1Activity.ProgressUpdated -= new EventHandler<MeasurementActivityProgressEventArgs>(measurementView.OnMasterProgressUpdated);
                                break;
                            case BehaviorType.Slave:
                                measurementView.user1Activity.ProgressUpdated -= new EventHandler<MeasurementActivityProgressEventArgs>(measurementView.OnSlaveProgressUpdated);
                                break;
                        }
                        // Clearing the field leaves nothing for Dispose or the finished handler to
                        // act on later.
                        measurementView.user1Activity.Dispose();
                        measurementView.user1Activity = null;
                    }
                    if (measurementView.user2Activity != null)
                    {
                        measurementView.user2Activity.WebContentChanged -= new EventHandler<MeasurementActivityWebContentChangedEventArgs>(measurementView.OnUser2ActivityWebContentChanged);
                        measurementView.user2Activity.FinishedMeasurement -= new EventHandler<MeasurementActivityFinishedEventArgs>(measurementView.OnUserActivityFinished);
                        measurementView.user2Activity.Stop();
                        switch (measurementView.user2Activity.User.Behavior)
                        {
                            case BehaviorType.Master:
                                measurementView.user2Activity.ProgressUpdated -= new EventHandler<MeasurementActivityProgressEventArgs>(measurementView.OnMasterProgressUpdated);
                                break;
                            case BehaviorType.Slave:
                                measurementView.user2Activity.ProgressUpdated -= new EventHandler<MeasurementActivityProgressEventArgs>(measurementView.OnSlaveProgressUpdated);
                                break;
                        }
                        measurementView.user2Activity.Dispose();
                        measurementView.user2Activity = null;
                    }
                }
            }
        }

        /// <summary>
        /// The finalizer path skips the activities and only sets the disposed flag.
        /// </summary>
        ~MeasurementView()
        {
            Dispose(false);
        }

        /// <summary>
        /// The update is queued on the UI thread, where dependency properties must be set. The
        /// Status check runs when the update does, so content queued just before a stop is dropped.
        /// </summary>
        private void OnUser1ActivityWebContentChanged(object sender, MeasurementActivityWebContentChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    if (Status == StatusType.Measuring)
                    {
                        User1WebContent = e.WebContent;
                    }
                }));
        }

        /// <summary>
        /// This works the same as the user 1 handler, for the second user's content.
        /// </summary>
        private void OnUser2ActivityWebContentChanged(object sender, MeasurementActivityWebContentChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    if (Status == StatusType.Measuring)
                    {
                        User2WebContent = e.WebContent;
                    }
                }));
        }

        /// <summary>
        /// The view resets when the finish is a cancel, or when both activities exist and neither
        /// still runs. For example, if user 1 finishes while user 2 runs, nothing happens; when
        /// user 2 then finishes, both report not running and the reset is queued.
        /// </summary>
        private void OnUserActivityFinished(object sender, MeasurementActivityFinishedEventArgs e)
        {
            // This runs off the UI thread, while stopping may already have cleared both fields,
            // so each is read once and checked for null.
            MeasurementActivity activity1 = user1Activity;
            MeasurementActivity activity2 = user2Activity;
            if (e.IsCancel || (activity1 != null && activity2 != null && !activity1.IsRunning && !activity2.IsRunning))
            {
                // If both finish events see both activities stopped, the reset is queued twice.
                // The second run changes nothing, because Status is already Idle.
                Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        // Setting Idle runs OnStatusChanged, which unhooks, stops and disposes
                        // both activities. The contents are reset afterwards, so content updates
                        // still queued see Idle and cannot overwrite "<html />".
                        Status = StatusType.Idle;
                        User1WebContent = "<html />";
                        User2WebContent = "<html />";
                    }));
            }
        }

        /// <summary>
        /// A fresh view model is created for each event, so the property value changes and bound
        /// targets update every time.
        /// </summary>
        private void OnMasterProgressUpdated(object sender, MeasurementActivityProgressEventArgs e)
        {
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    MasterProgress = new MeasurementProgressViewModel(BehaviorType.Master, e);
                }));
        }

        /// <summary>
        /// This mirrors the master handler, for the activity whose user is Slave.
        /// </summary>
        private void OnSlaveProgressUpdated(object sender, MeasurementActivityProgressEventArgs e)
        {
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    SlaveProgress = new MeasurementProgressViewModel(BehaviorType.Slave, e);
                }));
        }

        /// <summary>
        /// Values are copied into the shared config panel's view model, so edits stay on that copy
        /// until saved. Editing is set only when both view models exist, though configUser is
        /// stored either way.
        /// </summary>
        private void UserPanelConfigClicked(object sender, RoutedEventArgs e)
        {
            UserPanel userPanel = sender as UserPanel;
            if (userPanel != null)
            {
                configUser = userPanel.DataContext as UserViewModel;
                UserViewModel userConfigViewModel = userConfigPanel.DataContext as UserViewModel;
                if ((configUser != null) && (userConfigViewModel != null))
                {
                    userConfigViewModel.SetNewValue(configUser);
                    Status = StatusType.Editing;
                }
            }
        }

        /// <summary>
        /// The edited copy is written back into the user that opened the editor, and the view
        /// returns to Idle. With configUser null, as after a cancel, the click does nothing.
        /// </summary>
        private void UserConfigPanelSaveClicked(object sender, RoutedEventArgs e)
        {
            UserConfigPanel userConfigPanel = sender as UserConfigPanel;
            if (userConfigPanel != null)
            {
                UserViewModel newValue = userConfigPanel.DataContext as UserViewModel;
                if ((configUser != null) && (newValue != null))
                {
                    configUser.SetNewValue(newValue);
                    Status = StatusType.Idle;
                }
            }
        }

        /// <summary>
        /// Cancel only drops the reference, because the user's own view model was never changed and
        /// nothing needs undoing.
        /// </summary>
        private void UserConfigPanelCancelClicked(object sender, RoutedEventArgs e)
        {
            UserConfigPanel userConfigPanel = sender as UserConfigPanel;
            if (userConfigPanel != null)
            {
                configUser = null;
                Status = StatusType.Idle;
            }
        }

        /// <summary>
        /// This runs at most once: the flag is set in finally, so even if disposing an activity
        /// throws, a later call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                try
                {
                    if (disposing)
                    {
                        if (this.user1Activity != null)
                        {
                            this.user1Activity.Dispose();
                            this.user1Activity = null;
                        }

                        if (this.user2Activity != null)
                        {
                            this.user2Activity.Dispose();
                            this.user2Activity = null;
                        }
                    }
                }
                finally
                {
                    this.Disposed = true;
                }
            }
        }

        /// <summary>
        /// This flag guards Dispose(bool) against a second run.
        /// </summary>
        private bool Disposed { get; set; }
    }
}
