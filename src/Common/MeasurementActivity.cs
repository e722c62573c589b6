/*
 * Runs a timed round trip between two social network accounts: a master account posts a numbered
 * status and waits for a partner's reply comment, and a slave account waits for the partner's
 * numbered post, then reposts it and comments on it. Start picks a worker by User.Behavior and
 * runs it on its own thread. The worker logs on, runs up to five cycles and logs off. Each cycle
 * is a chain of tasks joined by ContinueWith that share one cancellation token. Steps write
 * results into the shared progress object under lockObject, raise ProgressUpdated, and push
 * timeline HTML through WebContentChanged.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NORRIRA.Equipment.SocialNetwork.App.ViewModels;
using NORRIRA.Equipment.SocialNetwork.Weibo;
using NORRIRA.Equipment.SocialNetwork.Weibo.Entity.Comment;
using NORRIRA.Equipment.SocialNetwork.Weibo.Entity.OAuth;
using NORRIRA.Equipment.SocialNetwork.Weibo.Entity.Status;
using NORRIRA.Equipment.SocialNetwork.Weibo.Enums;
using NORRIRA.Equipment.SocialNetwork.Weibo.Utility;

namespace NORRIRA.Equipment.SocialNetwork.App.Common
{
    /// <summary>
    /// Owns one worker thread at a time, and the token that stops it. It raises FinishedMeasurement
    /// once per run, passing whether the token was cancelled.
    /// </summary>
    public sealed class MeasurementActivity : IDisposable
    {
        #region -- Const Define --

        /// <summary>
        /// Pause in milliseconds between polls while nothing has matched yet (3 s).
        /// </summary>
        private const int HandlerNotification = 3000;
        /// <summary>
        /// Fixed pause in milliseconds used before a master cycle and after every cycle's final
        /// refresh (5 s).
        /// </summary>
        private const int HandlerWait = 5000;
        /// <summary>
        /// Longest wait in milliseconds for the partner's reply or post (20 s), checked inside each
        /// polling lambda as well as by SpinUntil.
        /// </summary>
        private const int HandlerTimeout = 20000;
        /// <summary>
        /// Limit in milliseconds that the worker waits for one cycle's whole chain (30 s); if the
        /// chain is not done by then and the token is not cancelled, the cycle is marked failed and
        /// the next one starts.
        /// </summary>
        private const int HandlerProcessTime = 30000;
        /// <summary>
        /// A matching partner post counts only if it was created less than one minute before the
        /// check.
        /// </summary>
        private static readonly TimeSpan ValidStatusBuffer = new TimeSpan(0, 0, 1, 0);

        #endregion
        #region -- Private Field(s) --

        /// <summary>
        /// Session object built in the constructor. UserLogon and the workers use it to log on and
        /// off, and Dispose clears it.
        /// </summary>
        private OAuth openAuth;
        private WeiboClient weiboClient;
        private Thread runningThread;
        /// <summary>
        /// Replaced at the start of every run and written from the worker thread and from task-pool
        /// threads; the same instance is handed to every ProgressUpdated handler.
        /// </summary>
        private volatile MeasurementActivityProgressEventArgs progressEventArgs;
        /// <summary>
        /// A new source is created on each Start. Any step that fails cancels it, which skips the
        /// remaining continuations of the current chain.
        /// </summary>
        private CancellationTokenSource cancellationToken;

        /// <summary>
        /// Number of the cycle in progress, starting at 1. It stays -1 until a logon succeeds, and
        /// the task methods do nothing while it is not positive. The suffix ":n" that marks a post
        /// or reply for cycle n is built from it.
        /// </summary>
        private int currentIndex = -1;
        /// <summary>
        /// Number of cycles per run, also passed to the progress object.
        /// </summary>
        private readonly int maxTimes = 5;
        /// <summary>
        /// Guards progressEventArgs updates made from concurrent task threads.
        /// </summary>
        private object lockObject = new object();

        #endregion
        #region -- Constructor(s) & Destructor --

        /// <summary>
        /// Builds the session from the app credentials and a callback that supplies a local
        /// endpoint. When UseProxy is set, it also attaches a web proxy made from the user's proxy
        /// address and port.
        /// </summary>
        public MeasurementActivity(UserViewModel user)
        {
            User = user;
            openAuth = new OAuth(
                App.AppKey,
                App.AppSecret,
                null,
                "http://www.vendor.example/nt/",
                (point, endPoint, count) =>
                {
                    // The callback ignores its arguments and reads User each time it is called. It
                    // returns null unless the chosen network interface has an IPv4 unicast
                    // address.
                    IPEndPoint ipEndPoint = null;
                    if (User.TargetNetworkInterface != null && User.TargetNetworkInterface.Data != null)
                    {
                        UnicastIPAddressInformation ipAddress = User.TargetNetworkInterface.Data
                            .GetIPProperties()
                            .UnicastAddresses
                            .FirstOrDefault(ip => ip.Address.AddressFamily == AddressFamily.InterNetwork);
                        if (ipAddress != null)
                        {
                            // Port 0 leaves the choice of local port to the system; only the
                            // source address is pinned.
                            ipEndPoint = new IPEndPoint(ipAddress.Address, 0);
                        }
                    }
                    return ipEndPoint;
                });
            if (User.UseProxy)
            {
                openAuth.Proxy = new WebProxy(user.ProxyAddress, user.ProxyPort);
            }
        }
        /// <summary>
        /// The finalizer passes false, so it only marks the object disposed and touches no other
        /// objects.
        /// </summary>
        ~MeasurementActivity()
        {
            Dispose(false);
        }

        #endregion
        #region -- Public Method(s) --

        /// <summary>
        /// Does nothing while a thread exists, so a second Start before Stop is ignored.
        /// </summary>
        public void Start()
        {
            if (runningThread == null)
            {
                // Created before the behaviour is checked, so it exists even when no worker
                // starts.
                cancellationToken = new CancellationTokenSource();
                switch (User.Behavior)
                {
                    case BehaviorType.Master:
                        runningThread = new Thread(WorkingThreadMaster);
                        runningThread.Start();
                        break;
                    case BehaviorType.Slave:
                        runningThread = new Thread(WorkingThreadSlave);
                        runningThread.Start();
                        break;
                    // Any other behaviour starts no thread and leaves runningThread null.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Cancels the token first, so tasks that are still running see the request. Then it aborts
        /// the worker thread if it is still alive.
        /// </summary>
        public void Stop()
        {
            if (runningThread != null)
            {
                cancellationToken.Cancel();
                if (runningThread.IsAlive)
                {
                    runningThread.Abort();
                }
                // Clearing the thread lets a later Start create a new run.
                runningThread = null;
            }
        }

        #endregion
        #region -- Public Event(s) --

        /// <summary>
        /// Each event starts with an empty handler, so it always has at least one subscriber.
        /// </summary>
        public event EventHandler<MeasurementActivityWebContentChangedEventArgs> WebContentChanged = (sender, e) => { };

        public event EventHandler<MeasurementActivityFinishedEventArgs> FinishedMeasurement = (sender, e) => { };

        public event EventHandler<MeasurementActivityProgressEventArgs> ProgressUpdated = (sender, e) => { };

        #endregion
        #region -- Public Property(s) --

        public UserViewModel User { get; private set; }
        /// <summary>
        /// True from the start of a worker until just before FinishedMeasurement is raised.
        /// </summary>
        public bool IsRunning { get; private set; }

        #endregion
        #region -- Private Method(s) --

        /// <summary>
        /// Fetches the ten newest friends-timeline entries and returns them as one HTML page, or an
        /// empty string when nothing was fetched or no entry has an author. Callers pass index -1
        /// to get the page only.
        /// </summary>
        private static string LoadTimeline(WeiboClient weiboClient, int index, string targetUserName, out StatusEntity statusEntity)
        {
            statusEntity = null;
            if (weiboClient != null)
            {
                // The search runs only for a positive cycle number and a non-empty target name.
                bool hasKeyword = index > 0 && !string.IsNullOrEmpty(targetUserName);
                var statusCollection = weiboClient.Api.Status.FriendsTimeline(new StatusRequest
                {
                    RecordPerPage = 10
                });
                if (statusCollection != null && statusCollection.StatusList != null)
                {
                    StringBuilder builder = new StringBuilder();
                    foreach (var status in statusCollection.StatusList)
                    {
                        if (status.Author != null)
                        {
                            // Keeps only the first match. For index 3, a post by the target
                            // (display name compared without case) qualifies if its trimmed text
                            // ends with ":3" and it is under a minute old; text ending in ":13"
                            // does not qualify.
                            if (hasKeyword && statusEntity == null && status.Author.DisplayName.Equals(targetUserName, StringComparison.OrdinalIgnoreCase))
                            {
                                if (status.Text.Trim().EndsWith(string.Format(CultureInfo.InvariantCulture, ":{0}", index), StringComparison.OrdinalIgnoreCase))
                                {
                                    var createTime = status.CreatedDate.ConvertStringToDateTime();
                                    if (DateTime.Now.Subtract(createTime) < ValidStatusBuffer)
                                    {
                                        statusEntity = status;
                                    }
                                }
                            }
                            builder.Append(status.GetHtml());
                        }
                    }
                    // Entries without an author are left out of the HTML, so if none has one the
                    // result is empty.
                    if (builder.Length > 0)
                    {
                        return builder.ToString().FormatToHtmlPage();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads up to twenty comments on the given status and looks for the first one by the
        /// target user whose parent status text ends with ":index". It returns true when one is
        /// found; isError shows whether that comment was the error reply.
        /// </summary>
        private static bool LoadComment(WeiboClient weiboClient, long targetStatusId, int index, string targetUserName, out CommentEntity commentEntity, out bool isError)
        {
            commentEntity = null;
            isError = false;
            if (weiboClient != null)
            {
                var keyword = string.Format(CultureInfo.InvariantCulture, ":{0}", index);
                var commentCollection = weiboClient.Api.Comment.Show(new CommentRequest
                {
                    Id = targetStatusId,
                    RecordPerPage = 20
                });
                if (commentCollection != null && commentCollection.CommentList != null)
                {
                    foreach (var comment in commentCollection.CommentList)
                    {
                        if (comment.Author != null
                            && comment.Author.DisplayName.Equals(targetUserName, StringComparison.OrdinalIgnoreCase)
                            && comment.Status.Text.Trim().EndsWith(keyword, StringComparison.OrdinalIgnoreCase))
                        {
                            // A matching comment ends with the same ":index" suffix. Otherwise it
                            // counts only if its whole text equals the error sentence; any other
                            // text by the target is skipped.
                            if (comment.Text.Trim().EndsWith(keyword, StringComparison.OrdinalIgnoreCase))
                            {
                                isError = false;
                                commentEntity = comment;
                                break;
                            }
                            else if (comment.Text.Equals(Properties.Resources.WeiboSentenceReplyError, StringComparison.OrdinalIgnoreCase))
                            {
                                isError = true;
                                commentEntity = comment;
                                break;
                            }
                        }
                    }
                }
            }
            return commentEntity != null;
        }

        /// <summary>
        /// Posts the cycle's numbered sentence with an embedded image, visible to all. It returns
        /// true and the new id only when the service returns a positive id. Any exception gives
        /// false with statusId 0.
        /// </summary>
        private static bool PublishNewStatus(WeiboClient weiboClient, int index, out long statusId)
        {
            if (weiboClient != null)
            {
                try
                {
                    // ImageConverter turns the image resource into a byte array for upload.
                    var result = weiboClient.Api.Status.NewStatusWithImage(new NewStatusWithImageRequest
                    {
                        Text = string.Format(CultureInfo.InvariantCulture, Properties.Resources.WeiboSentenceNew, index),
                        ImageBuffer = (byte[])new ImageConverter().ConvertTo(Properties.Resources.ChinaDravinixSurfing, typeof(byte[])),
                        VisibleType = StatusVisibleType.All
                    });
                    if (result != null && result.Id > 0)
                    {
                        statusId = result.Id;
                        return true;
                    }
                }
                catch (Exception)
                {
                    statusId = 0;
                }
            }
            statusId = 0;
            return false;
        }

        /// <summary>
        /// Reposts the partner's status with the cycle's numbered reply text. It returns true only
        /// for a positive returned id, and false when the client is null or the call throws.
        /// </summary>
        private static bool ShareStatus(WeiboClient weiboClient, int index, long targetStatusId)
        {
            bool result = false;
            if (weiboClient != null)
            {
                try
                {
                    var statuses = weiboClient.Api.Status.Repost(new RepostRequest
                    {
                        Id = targetStatusId,
                        Status = string.Format(CultureInfo.InvariantCulture, Properties.Resources.WeiboSentenceReply, index),
                        CommentType = CommentType.Current
                    });
                    if (statuses != null && statuses.Id > 0)
                    {
                        result = true;
                    }
                }
                catch (Exception)
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Comments on the partner's status, using the error sentence when isError is set and the
        /// numbered comment text otherwise; the comment also goes to the original post. Success
        /// means a positive returned id.
        /// </summary>
        private static bool CommentStatus(WeiboClient weiboClient, int index, long targetStatusId, bool isError)
        {
            bool result = false;
            if (weiboClient != null)
            {
                try
                {
                    var comments = weiboClient.Api.Comment.NewComment(new NewCommentRequest
                    {
                        Id = targetStatusId,
                        Text = isError ? Properties.Resources.WeiboSentenceReplyError : string.Format(CultureInfo.InvariantCulture, Properties.Resources.WeiboSentenceReplyComment, index),
                        CommentToOriginalPost = true
                    });
                    if (comments != null && comments.Id > 0)
                    {
                        result = true;
                    }
                }
                catch (Exception)
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// First step of a master cycle: a fixed 5 s pause before posting.
        /// </summary>
        private void TaskWaitHandler()
        {
            Thread.Sleep(HandlerWait);
        }

        /// <summary>
        /// Last step of each cycle. It refreshes the timeline HTML once the client exists and a
        /// cycle is running, then pauses 5 s so the next cycle starts later.
        /// </summary>
        private void TaskWaitHandlerWithContent(Task task)
        {
            if (weiboClient != null && currentIndex > 0 && task.IsCompleted)
            {
                StatusEntity status;
                OnWebContentChanged(LoadTimeline(weiboClient, -1, null, out status));
            }
            Thread.Sleep(HandlerWait);
        }

        /// <summary>
        /// Second step of a master cycle. Its return value is the new status id, which the next
        /// continuation reads through task.Result.
        /// </summary>
        private long TaskMasterStatus(Task task)
        {
            long statusId = 0;
            if (weiboClient != null && currentIndex > 0 && task.IsCompleted)
            {
                bool status = false;
                if (PublishNewStatus(weiboClient, currentIndex, out statusId))
                {
                    status = true;
                    StatusEntity statusEntity;
                    OnWebContentChanged(LoadTimeline(weiboClient, -1, null, out statusEntity));
                }
                else
                {
                    // A failed post cancels the token, so the comment step and the final refresh
                    // are skipped.
                    cancellationToken.Cancel();
                }
                lock (lockObject)
                {
                    progressEventArgs.SetStatusForNewStatusPost(status);
                }
                OnProgressUpdated();
                // Throws only after the post status has been recorded and reported, so the
                // progress shows the failure before the chain stops.
                cancellationToken.Token.ThrowIfCancellationRequested();
            }
            return statusId;
        }

        /// <summary>
        /// Third step of a master cycle. It waits for the partner's reply to the status posted in
        /// this cycle and records how long the reply took.
        /// </summary>
        private void TaskMasterComment(Task<long> task)
        {
            if (weiboClient != null && currentIndex > 0 && task.IsCompleted)
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                // Each call of the lambda polls once. SpinUntil checks its own timeout only after
                // about ten calls, so the lambda also ends the wait once HandlerTimeout has passed.
                // Only a matching reply that is not cancelled is timed, and the elapsed time
                // covers the whole polling.
                CommentEntity comment = null;
                SpinWait.SpinUntil(() =>
                {
                    bool isError;
                    if (LoadComment(weiboClient, task.Result, currentIndex, User.TargetUser, out comment, out isError))
                    {
                        if (isError)
                        {
                            cancellationToken.Cancel();
                        }
                    }
                    else
                    {
                        // Polls every HandlerNotification (3 s) while nothing matches.
                        Thread.Sleep(HandlerNotification);
                    }
                    return comment != null || cancellationToken.IsCancellationRequested || stopwatch.ElapsedMilliseconds >= HandlerTimeout;
                }, HandlerTimeout);
                // A timeout, an error reply or an outside cancel all end here; each cancels the
                // token so the last step is skipped.
                if (comment != null && cancellationToken.IsCancellationRequested == false)
                {
                    stopwatch.Stop();
                    lock (lockObject)
                    {
                        progressEventArgs.SetTimeForNewComment(stopwatch.Elapsed);
                    }
                    OnProgressUpdated();
                    StatusEntity statusEntity;
                    OnWebContentChanged(LoadTimeline(weiboClient, -1, null, out statusEntity));
                }
                else
                {
                    // Cancelling here also makes the worker count every later cycle as failed,
                    // because its Wait observes the same token.
                    cancellationToken.Cancel();
                }
                cancellationToken.Token.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// First step of a slave cycle. The target user name arrives as the task's state object. It
        /// returns the partner's matching post, or null if the wait ended without one.
        /// </summary>
        private StatusEntity TaskSlaveWaitStatus(object targetUser)
        {
            StatusEntity statusEntity = null;
            if (weiboClient != null && currentIndex > 0)
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                try
                {
                    // Polls the friends timeline every 3 s until the partner's post for this cycle
                    // shows up, the run is cancelled or HandlerTimeout passes. Each call of the
                    // lambda polls once; SpinUntil checks its own timeout only after about ten
                    // calls, so the lambda also ends the wait once HandlerTimeout has passed.
                    bool hasContent = true;
                    SpinWait.SpinUntil(() =>
                    {
                        string content = LoadTimeline(weiboClient, currentIndex, targetUser as string, out statusEntity);
                        // Only the first poll's HTML is raised, so repeated polls do not refresh
                        // the page every 3 s.
                        if (hasContent)
                        {
                            OnWebContentChanged(content);
                            hasContent = false;
                        }
                        if (statusEntity == null)
                        {
                            Thread.Sleep(HandlerNotification);
                        }
                        return statusEntity != null || cancellationToken.IsCancellationRequested || stopwatch.ElapsedMilliseconds >= HandlerTimeout;
                    }, HandlerTimeout);
                    // No post within the wait cancels the token, so the repost and comment steps
                    // are skipped.
                    if (statusEntity == null)
                    {
                        cancellationToken.Cancel();
                    }
                    cancellationToken.Token.ThrowIfCancellationRequested();
                }
                finally
                {
                    // The wait time is recorded even when the wait timed out or was cancelled,
                    // because this runs in the finally block.
                    stopwatch.Stop();
                    lock (lockObject)
                    {
                        progressEventArgs.SetTimeForNewStatus(stopwatch.Elapsed);
                    }
                    OnProgressUpdated();
                }
            }
            return statusEntity;
        }

        /// <summary>
        /// Second step of a slave cycle. It reposts the found status and passes the same entity on
        /// to the comment step.
        /// </summary>
        private StatusEntity TaskSlaveStatusAction(Task<StatusEntity> task)
        {
            StatusEntity statusEntity = null;
            if (weiboClient != null && currentIndex > 0 && task.IsCompleted)
            {
                statusEntity = task.Result;
                if (statusEntity != null)
                {
                    bool status = false;
                    if (ShareStatus(weiboClient, currentIndex, statusEntity.Id))
                    {
                        status = true;
                    }
                    else
                    {
                        cancellationToken.Cancel();
                    }
                    lock (lockObject)
                    {
                        progressEventArgs.SetStatusForShareStatus(status);
                    }
                    OnProgressUpdated();
                }
                // Throws even when no entity arrived, so a cancelled run stops here whether or not
                // a repost was tried.
                cancellationToken.Token.ThrowIfCancellationRequested();
            }
            return statusEntity;
        }

        /// <summary>
        /// Third step of a slave cycle. It comments on the partner's status with the numbered
        /// comment text, never the error sentence, and a failure cancels the token.
        /// </summary>
        private void TaskSlaveStatusComment(Task<StatusEntity> task)
        {
            if (weiboClient != null && currentIndex > 0 && task.IsCompleted)
            {
                StatusEntity statusEntity = task.Result;
                if (statusEntity != null)
                {
                    bool status = false;
                    if (CommentStatus(weiboClient, currentIndex, statusEntity.Id, false))
                    {
                        status = true;
                    }
                    else
                    {
                        cancellationToken.Cancel();
                    }
                    lock (lockObject)
                    {
                        progressEventArgs.SetStatusForCommentStatus(status);
                    }
                    OnProgressUpdated();
                }
                cancellationToken.Token.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Master worker thread. It logs on, then runs each numbered cycle as wait, post, wait for
        /// reply and refresh. It then logs off and reports the total time and whether the run was
        /// cancelled.
        /// </summary>
        private void WorkingThreadMaster()
        {
            IsRunning = true;
            // A new progress object per run means a restarted activity does not carry over the
            // previous run's results.
            progressEventArgs = new MeasurementActivityProgressEventArgs(maxTimes);
            OnProgressUpdated();
            Stopwatch totalTime = new Stopwatch();
            totalTime.Start();
            // If logon fails, no cycle runs and the finish event reports no cancellation unless
            // Stop was called.
            if (UserLogon())
            {
                currentIndex = 1;
                while (currentIndex <= maxTimes)
                {
                    Stopwatch stopwatch = new Stopwatch();
                    bool isSucceed = false;
                    try
                    {
                        stopwatch.Start();
                        lock (lockObject)
                        {
                            progressEventArgs.StartNewCycle();
                        }
                        OnProgressUpdated();
                        // Every continuation gets the same token. Once it is cancelled, later
                        // steps are marked cancelled without running, and the worker's Wait throws
                        // instead of returning.
                        Task taskResult = Task.Factory.StartNew(TaskWaitHandler, cancellationToken.Token)
                            .ContinueWith(TaskMasterStatus, cancellationToken.Token)
                            .ContinueWith(TaskMasterComment, cancellationToken.Token)
                            .ContinueWith(TaskWaitHandlerWithContent, cancellationToken.Token);
                        // With a cancelled token, Wait throws OperationCanceledException, which is
                        // caught below. The loop then goes on, and each later cycle fails at once
                        // for the same reason.
                        if (taskResult.Wait(HandlerProcessTime, cancellationToken.Token))
                        {
                            isSucceed = true;
                        }
                        else
                        {
                            isSucceed = false;
                            // Reached only when the 30 s limit passes; the loop ends only if
                            // cancellation was requested by then.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                break;
                            }
                        }
                    }
                    catch (AggregateException)
                    {
                        isSucceed = false;
                    }
                    catch (OperationCanceledException)
                    {
                        isSucceed = false;
                    }
                    catch (ObjectDisposedException)
                    {
                        isSucceed = false;
                    }
                    finally
                    {
                        stopwatch.Stop();
                        lock (lockObject)
                        {
                            progressEventArgs.SetTimeForCurrentCycle(stopwatch.Elapsed);
                            progressEventArgs.SetStatusForCurrentCycle(isSucceed);
                        }
                        OnProgressUpdated();
                    }
                    // Advanced after every cycle, whether it succeeded, failed or threw; the tasks
                    // read this same field.
                    currentIndex++;
                }
                // Logoff runs only after a successful logon; its result is stored without taking
                // the lock.
                progressEventArgs.LogoffStatus = openAuth.UserLogOff();
            }
            totalTime.Stop();
            progressEventArgs.TotalTimeTaken = totalTime.Elapsed;
            OnProgressUpdated();
            IsRunning = false;
            // The cancel flag covers both Stop and any step that cancelled the token during the
            // run.
            OnFinishedMeasurement(cancellationToken.IsCancellationRequested);
        }

        /// <summary>
        /// Slave worker thread. It has the same structure as the master worker, but each cycle
        /// waits for the partner's post, reposts it, comments on it and refreshes.
        /// </summary>
        private void WorkingThreadSlave()
        {
            IsRunning = true;
            progressEventArgs = new MeasurementActivityProgressEventArgs(maxTimes);
            OnProgressUpdated();
            Stopwatch totalTime = new Stopwatch();
            totalTime.Start();
            if (UserLogon())
            {
                // The target name is read once per run and passed to the first task as its state.
                string targetUser = User.TargetUser;
                currentIndex = 1;
                while (currentIndex <= maxTimes)
                {
                    Stopwatch stopwatch = new Stopwatch();
                    bool isSucceed = false;
                    try
                    {
                        stopwatch.Start();
                        lock (lockObject)
                        {
                            progressEventArgs.StartNewCycle();
                        }
                        OnProgressUpdated();
                        // This overload of StartNew passes targetUser to TaskSlaveWaitStatus as
                        // its object argument.
                        Task taskResult = Task.Factory.StartNew(TaskSlaveWaitStatus, targetUser, cancellationToken.Token)
                            .ContinueWith(TaskSlaveStatusAction, cancellationToken.Token)
                            .ContinueWith(TaskSlaveStatusComment, cancellationToken.Token)
                            .ContinueWith(TaskWaitHandlerWithContent, cancellationToken.Token);
                        if (taskResult.Wait(HandlerProcessTime, cancellationToken.Token))
                        {
                            isSucceed = true;
                        }
                        else
                        {
                            isSucceed = false;
                            if (cancellationToken.IsCancellationRequested)
                            {
                                break;
                            }
                        }
                    }
                    catch (AggregateException)
                    {
                        isSucceed = false;
                    }
                    catch (OperationCanceledException)
                    {
                        isSucceed = false;
                    }
                    catch (ObjectDisposedException)
                    {
                        isSucceed = false;
                    }
                    finally
                    {
                        stopwatch.Stop();
                        lock (lockObject)
                        {
                            progressEventArgs.SetTimeForCurrentCycle(stopwatch.Elapsed);
                            progressEventArgs.SetStatusForCurrentCycle(isSucceed);
                        }
                        OnProgressUpdated();
                    }
                    currentIndex++;
                }
                progressEventArgs.LogoffStatus = openAuth.UserLogOff();
            }
            totalTime.Stop();
            progressEventArgs.TotalTimeTaken = totalTime.Elapsed;
            OnProgressUpdated();
            IsRunning = false;
            OnFinishedMeasurement(cancellationToken.IsCancellationRequested);
        }

        /// <summary>
        /// Logs on with the stored name and password. It creates the client only if the access
        /// token is then reported available; otherwise it logs off again. Any exception clears the
        /// client, logs off and returns false.
        /// </summary>
        private bool UserLogon()
        {
            bool logonResult = false;
            Stopwatch stopwatch = new Stopwatch();
            try
            {
                stopwatch.Start();
                if (openAuth.UserLogOn(User.UserName, User.Password, null))
                {
                    // A logon that succeeds but whose token is not available still counts as
                    // failed and is logged off.
                    if (openAuth.VerifyAccessToken() == TokenResult.Available)
                    {
                        weiboClient = new WeiboClient(openAuth);
                        logonResult = true;
                    }
                    else
                    {
                        openAuth.UserLogOff();
                    }
                }
            }
            catch
            {
                if (openAuth != null)
                {
                    weiboClient = null;
                    openAuth.UserLogOff();
                }
                logonResult = false;
            }
            finally
            {
                stopwatch.Stop();
                progressEventArgs.LogonStatus = logonResult;
                // Logon time is reported only for a successful logon; a failure shows zero.
                progressEventArgs.LogonTimeTaken = logonResult ? stopwatch.Elapsed : TimeSpan.Zero;
                OnProgressUpdated();
            }
            return logonResult;
        }

        private void OnWebContentChanged(string webContent)
        {
            if (WebContentChanged != null)
            {
                WebContentChanged(this, new MeasurementActivityWebContentChangedEventArgs(webContent));
            }
        }

        private void OnFinishedMeasurement(bool isCancel)
        {
            if (FinishedMeasurement != null)
            {
                FinishedMeasurement(this, new MeasurementActivityFinishedEventArgs(isCancel));
            }
        }

        /// <summary>
        /// Synchronized locks on the instance, so raises from the worker thread and from several
        /// task threads never overlap. Each raise passes the same shared progress object.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnProgressUpdated()
        {
            if (ProgressUpdated != null)
            {
                ProgressUpdated(this, progressEventArgs);
            }
        }

        #endregion
        #region -- IDisposable Support --

        private bool Disposed { get; set; }

        /// <summary>
        /// Managed cleanup runs only on an explicit Dispose. The finally block marks the object
        /// disposed even if Stop throws, so a second call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (Disposed == false)
            {
                try
                {
                    if (disposing == true)
                    {
                        // Stop cancels and aborts the worker before the token source is disposed
                        // below, and before the fields the worker reads are cleared.
                        Stop();
                        User = null;
                        openAuth = null;
                        if (cancellationToken != null)
                        {
                            cancellationToken.Dispose();
                        }
                    }
                }
                finally
                {
                    Disposed = true;
                }
            }
        }

        /// <summary>
        /// Suppressing finalization after a full dispose keeps the finalizer from running later.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

    /// <summary>
    /// Carries the timeline HTML page built by LoadTimeline, which is an empty string when nothing
    /// could be loaded.
    /// </summary>
    public class MeasurementActivityWebContentChangedEventArgs : EventArgs
    {
        public MeasurementActivityWebContentChangedEventArgs(string webContent)
        {
            WebContent = webContent;
        }

        public string WebContent { get; private set; }
    }
}
