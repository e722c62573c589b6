using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using NORRIRA.Equipment.SocialNetwork.App.Common;
using NORRIRA.Equipment.SocialNetwork.App.ViewModels;
using NORRIRA.Equipment.SocialNetwork.Weibo;
using NORRIRA.Equipment.SocialNetwork.Weibo.Entity.Status;
using Xunit;

namespace NORRIRA.Equipment.SocialNetwork.App.Tests
{
    /// <summary>
    /// Each test has a stand-in server of its own, in its own process on a free loopback port.
    /// </summary>
    public sealed class MeasurementActivityTests : IDisposable
    {
        private readonly Process server;

        public MeasurementActivityTests()
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            string prefix = string.Format("http://127.0.0.1:{0}/", FreePort());
            // The server gets the accounts file copied beside the tests and the prefix to listen
            // on; its standard output is redirected so that the next line can read what it prints
            // first.
            this.server = Process.Start(new ProcessStartInfo(
                "mono",
                string.Format("\"{0}\" \"{1}\" {2}", Path.Combine(directory, "WeiboServer.exe"), Path.Combine(directory, "accounts.txt"), prefix))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Program.Main prints "Listening on" only after HttpListener.Start, so once this line
            // is read the test's requests no longer meet a closed port.
            Assert.StartsWith("Listening", this.server.StandardOutput.ReadLine());
            Environment.SetEnvironmentVariable(OAuth.ServerUrlVariable, prefix);
        }

        public void Dispose()
        {
            // The server loops on GetContext for ever, so it has to be killed; without this its
            // process would outlive the test and keep the port.
            this.server.Kill();
            this.server.Dispose();
        }

        [Fact]
        public void MasterAndSlaveRunAllCyclesWithEachOther()
        {
            MeasurementViewModel users = Users();
            // The Master is given the machine's loopback interface, where the server listens, as
            // the interface to send from.
            users.User1.TargetNetworkInterface = new NetworkInfo(NetworkInterface.GetAllNetworkInterfaces()
                .First(data => data.NetworkInterfaceType == NetworkInterfaceType.Loopback));
            string html = string.Empty;
            using (MeasurementActivity master = new MeasurementActivity(users.User1))
            using (MeasurementActivity slave = new MeasurementActivity(users.User2))
            {
                master.WebContentChanged += (sender, e) => html += e.WebContent;
                Watch masterWatch = Start(master);
                Watch slaveWatch = Start(slave);
                // The Master gets up to three minutes; the Slave runs alongside it, so one more
                // minute is enough for it to finish after the Master.
                Assert.True(masterWatch.Finished.Wait(TimeSpan.FromMinutes(3)) && slaveWatch.Finished.Wait(TimeSpan.FromMinutes(1)));

                foreach (Watch watch in new[] { masterWatch, slaveWatch })
                {
                    Assert.False(watch.Cancelled);
                    Assert.True(watch.Progress.LogonStatus);
                    Assert.Equal(5, watch.Progress.SuccessRate);
                    Assert.True(watch.Progress.LogoffStatus);
                }
                Assert.Equal(5, masterWatch.Progress.NewStatusPostedRate);
                Assert.Equal(5, slaveWatch.Progress.ShareStatusRate);
                Assert.Equal(5, slaveWatch.Progress.CommentStatusRate);
                // html gathers every piece of web content the Master reports, and it must hold
                // Bob, the Master's TargetUser.
                Assert.Contains("Bob", html);
            }
        }

        [Fact]
        public void SilentPartnerEndsTheRunAtTheWaitTimeout()
        {
            MeasurementViewModel users = Users();
            // The Slave waits for a post that nobody makes, so the Master's post is never answered.
            users.User2.TargetUser = "Carol";
            using (MeasurementActivity master = new MeasurementActivity(users.User1))
            using (MeasurementActivity slave = new MeasurementActivity(users.User2))
            {
                Watch masterWatch = Start(master);
                Watch slaveWatch = Start(slave);
                // A wait gives up after 20 s, and the run ends as cancelled.
                Assert.True(masterWatch.Finished.Wait(TimeSpan.FromSeconds(45)) && slaveWatch.Finished.Wait(TimeSpan.FromSeconds(5)));
                foreach (Watch watch in new[] { masterWatch, slaveWatch })
                {
                    Assert.True(watch.Cancelled);
                    Assert.Equal(0, watch.Progress.SuccessRate);
                }
                // The Master posted once, in the first cycle, and that cycle's wait for a comment
                // is recorded as zero because none came.
                Assert.Equal(1, masterWatch.Progress.NewStatusPostedRate);
                Assert.Equal(TimeSpan.Zero, masterWatch.Progress.WaitTimeForNewComment[0]);
            }
        }

        [Fact]
        public void FailedLogonRunsNoCycle()
        {
            MeasurementViewModel users = Users();
            users.User1.Password = "wrong";
            // User2's proxy points at a loopback port that nobody listens on, and the stub's
            // ThroughProxy never bypasses the proxy, even for the loopback server, so its sign-in
            // cannot connect; User1's sign-in fails instead on the wrong password with a 403.
            users.User2.UseProxy = true;
            users.User2.ProxyAddress = "127.0.0.1";
            users.User2.ProxyPort = FreePort();
            foreach (UserViewModel user in new[] { users.User1, users.User2 })
            {
                using (MeasurementActivity activity = new MeasurementActivity(user))
                {
                    Watch watch = Start(activity);
                    Assert.True(watch.Finished.Wait(TimeSpan.FromSeconds(20)));
                    Assert.False(watch.Progress.LogonStatus);
                    // Neither user gets past sign-in, so no cycle is counted.
                    Assert.Equal(0, watch.Progress.CurrentCycleIndex);
                }
            }
        }

        [Fact]
        public void StopEndsTheRunBeforeTheNextPost()
        {
            using (MeasurementActivity master = new MeasurementActivity(Users().User1))
            {
                Watch watch = Start(master);
                // Waits up to 10 s for the first cycle, so that Stop falls inside a cycle rather
                // than before the run begins.
                Assert.True(SpinWait.SpinUntil(() => watch.Progress != null && watch.Progress.CurrentCycleIndex == 1, 10000));
                master.Stop();
                // Unstopped, the Master posts 5 s into the cycle.
                Thread.Sleep(7000);
            }
            // A null token, and WEIBO_SERVER_URL still names this test's server, so Bob signs in
            // there afresh.
            OAuth reader = new OAuth(null, null, null, null, null);
            Assert.True(reader.UserLogOn("bob@example.com", "bob-secret", null));
            // Bob's timeline, which holds the statuses visible to all accounts, comes back empty,
            // which the test takes as proof that the Master never posted.
            Assert.Empty(new WeiboClient(reader).Api.Status.FriendsTimeline(new StatusRequest { RecordPerPage = 10 }).StatusList);
        }

        private static MeasurementViewModel Users()
        {
            MeasurementViewModel users = new MeasurementViewModel();
            users.User1.UserName = "alice@example.com";
            users.User1.Password = "alice-secret";
            users.User1.TargetUser = "Bob";
            users.User2.UserName = "bob@example.com";
            users.User2.Password = "bob-secret";
            users.User2.TargetUser = "Alice";
            return users;
        }

        /// <summary>
        /// Port 0 makes the system pick an unused loopback port; the listener is stopped at once so
        /// the server, or an unanswered proxy address, can take that port.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static Watch Start(MeasurementActivity activity)
        {
            Watch watch = new Watch();
            // Each report replaces the one before, so Progress holds the latest.
            activity.ProgressUpdated += (sender, e) => watch.Progress = e;
            activity.FinishedMeasurement += (sender, e) =>
            {
                watch.Cancelled = e.IsCancel;
                watch.Finished.Set();
            };
            // The handlers are attached before Start, so an event raised as soon as the run starts
            // is not missed.
            activity.Start();
            return watch;
        }

        /// <summary>
        /// What one activity has reported.
        /// </summary>
        private sealed class Watch
        {
            public readonly ManualResetEventSlim Finished = new ManualResetEventSlim();
            /// <summary>
            /// Volatile so that the spin in StopEndsTheRunBeforeTheNextPost sees each new report
            /// that the event handler stores.
            /// </summary>
            public volatile MeasurementActivityProgressEventArgs Progress;
            /// <summary>
            /// Written before Finished is set, so its value is final once a Wait returns true.
            /// </summary>
            public bool Cancelled;
        }
    }
}
