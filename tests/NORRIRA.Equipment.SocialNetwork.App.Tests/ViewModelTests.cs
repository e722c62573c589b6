/*
 * Checks two view models by asserting on their outputs. The first test reads UserViewModel's
 * string indexer, which returns a field's error message or null when the field is valid, as each
 * field is filled in and as the proxy is switched on. The second test records one successful cycle
 * in a progress object, then wraps it in a Master and a Slave MeasurementProgressViewModel to show
 * that each side fills only its own figures and shows "-" or an empty list for the rest.
 */
using System;
using NORRIRA.Equipment.SocialNetwork.App.Common;
using NORRIRA.Equipment.SocialNetwork.App.Properties;
using NORRIRA.Equipment.SocialNetwork.App.ViewModels;
using Xunit;

namespace NORRIRA.Equipment.SocialNetwork.App.Tests
{
    public class ViewModelTests
    {
        [Fact]
        public void UserValidationNamesEachWrongField()
        {
            // Port 0 is set on purpose: it raises no error now, but becomes the port error once
            // UseProxy is switched on.
            UserViewModel user = new UserViewModel { ProxyPort = 0 };
            Assert.Equal(Resources.ErrorStringUsernameRequired, user["UserName"]);
            Assert.Equal(Resources.ErrorStringPasswordRequired, user["Password"]);
            Assert.Equal(Resources.ErrorStringTargetUserRequired, user["TargetUser"]);
            // "alice" has no "@", so this ensures the format message shown next speaks of an
            // e-mail address.
            Assert.Contains("e-mail", Resources.ErrorStringUsernameFormat);

            user.UserName = "alice";
            Assert.Equal(Resources.ErrorStringUsernameFormat, user["UserName"]);
            user.UserName = "alice@example.com";
            user.Password = "secret";
            user.TargetUser = "Bob";
            Assert.Null(user["UserName"]);
            Assert.Null(user["Password"]);
            Assert.Null(user["TargetUser"]);

            // The proxy fields are checked only while the proxy is used.
            Assert.Null(user["ProxyAddress"]);
            Assert.Null(user["ProxyPort"]);
            // Switching the proxy on makes the same empty address and port 0 report errors.
            user.UseProxy = true;
            Assert.Equal(Resources.ErrorStringProxyAddressRequired, user["ProxyAddress"]);
            Assert.Equal(Resources.ErrorStringProxyPortFormat, user["ProxyPort"]);
            user.ProxyAddress = "0.1.2.3";
            Assert.Equal(Resources.ErrorStringProxyAddressFormat, user["ProxyAddress"]);
            user.ProxyAddress = "127.0.0.1";
            Assert.Null(user["ProxyAddress"]);
            // 65535 is the highest TCP port, so 65536 is the first value rejected.
            user.ProxyPort = 65536;
            Assert.Equal(Resources.ErrorStringProxyPortFormat, user["ProxyPort"]);
            user.ProxyPort = 65535;
            Assert.Null(user["ProxyPort"]);
        }

        [Fact]
        public void ProgressShowsOnlyTheFiguresOfItsSide()
        {
            // The 5 passed here is the denominator of every "n / 5" figure below.
            MeasurementActivityProgressEventArgs progress = new MeasurementActivityProgressEventArgs(5);
            progress.StartNewCycle();
            progress.SetTimeForNewStatus(TimeSpan.FromSeconds(9));
            progress.SetStatusForNewStatusPost(true);
            progress.SetStatusForShareStatus(true);
            progress.SetStatusForCommentStatus(true);
            progress.SetTimeForNewComment(TimeSpan.FromSeconds(6));
            // 16050 ms is shown as "00:00:16.050".
            progress.SetTimeForCurrentCycle(TimeSpan.FromMilliseconds(16050));
            progress.SetStatusForCurrentCycle(true);
            // Opening a second cycle with no data makes the count read "2 / 5" and ends each
            // per-cycle list with "-".
            progress.StartNewCycle();

            MeasurementProgressViewModel master = new MeasurementProgressViewModel(BehaviorType.Master, progress);
            Assert.Equal("2 / 5", master.CycleInfo);
            Assert.Equal("1 / 5", master.SuccessRate);
            Assert.Equal(new[] { "00:00:16.050", "-" }, master.CurrentCycleTime);
            Assert.Equal("-", master.LogonTimeTaken);
            Assert.Equal("-", master.TotalTimeTaken);
            Assert.Equal("1 / 5", master.NewStatusPostedRate);
            Assert.Equal(new[] { "00:00:06.000", "-" }, master.WaitTimeForNewComment);
            Assert.Empty(master.WaitTimeForNewStatus);
            Assert.Equal("-", master.ShareStatusRate);
            Assert.Equal("-", master.CommentStatusRate);

            // The same progress object seen from the Slave side shows the reverse set of figures.
            MeasurementProgressViewModel slave = new MeasurementProgressViewModel(BehaviorType.Slave, progress);
            Assert.Equal("-", slave.NewStatusPostedRate);
            Assert.Empty(slave.WaitTimeForNewComment);
            Assert.Equal(new[] { "00:00:09.000", "-" }, slave.WaitTimeForNewStatus);
            Assert.Equal("1 / 5", slave.ShareStatusRate);
            Assert.Equal("1 / 5", slave.CommentStatusRate);
        }
    }
}
