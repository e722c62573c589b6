/*
 * Collects per-cycle results of a measurement run for progress reporting. A caller opens each
 * cycle with StartNewCycle, which appends a zero slot to all three timing lists and advances the
 * one-based CurrentCycleIndex. It then fills that slot through the Set*Time methods and tallies
 * outcomes through the SetStatus methods. The rate properties hold counts of successes, not
 * ratios.
 */
using System;
using System.Collections.Generic;

namespace NORRIRA.Equipment.SocialNetwork.App.Common
{
    public class MeasurementActivityProgressEventArgs : EventArgs
    {
        /// <summary>
        /// MaxCycle only stores the planned number of cycles, and nothing here checks
        /// CurrentCycleIndex against it.
        /// </summary>
        public MeasurementActivityProgressEventArgs(int maxCycle)
        {
            MaxCycle = maxCycle;
            CurrentCycleIndex = 0;
            CurrentCycleTime = new List<TimeSpan>();
            LogonStatus = false;
            LogoffStatus = false;
            SuccessRate = 0;
            NewStatusPostedRate = 0;
            WaitTimeForNewStatus = new List<TimeSpan>();
            WaitTimeForNewComment = new List<TimeSpan>();
            ShareStatusRate = 0;
            CommentStatusRate = 0;
            TotalTimeTaken = TimeSpan.Zero;
        }

        public int MaxCycle { get; private set; }
        public int CurrentCycleIndex { get; private set; }
        public List<TimeSpan> CurrentCycleTime { get; private set; }
        public TimeSpan LogonTimeTaken { get; internal set; }
        public bool LogonStatus { get; internal set; }
        public bool LogoffStatus { get; internal set; }
        public int SuccessRate { get; private set; }
        public int NewStatusPostedRate { get; private set; }
        public List<TimeSpan> WaitTimeForNewComment { get; private set; }
        public List<TimeSpan> WaitTimeForNewStatus { get; private set; }
        public int ShareStatusRate { get; private set; }
        public int CommentStatusRate { get; private set; }
        public TimeSpan TotalTimeTaken { get; internal set; }

        public void StartNewCycle()
        {
            // After this call each timing list has Count equal to CurrentCycleIndex, so index
            // minus one addresses the new cycle; the third call leaves Count at 3 and later writes
            // go to slot 2.
            CurrentCycleTime.Add(TimeSpan.Zero);
            WaitTimeForNewStatus.Add(TimeSpan.Zero);
            WaitTimeForNewComment.Add(TimeSpan.Zero);
            CurrentCycleIndex++;
        }

        public void SetStatusForCurrentCycle(bool isSuccess)
        {
            // Adds one per success and nothing on failure, so three cycles with two successes
            // leave SuccessRate at 2.
            SuccessRate += isSuccess ? 1 : 0;
        }

        public void SetStatusForNewStatusPost(bool isSuccess)
        {
            NewStatusPostedRate += isSuccess ? 1 : 0;
        }

        public void SetStatusForShareStatus(bool isSuccess)
        {
            ShareStatusRate += isSuccess ? 1 : 0;
        }

        public void SetStatusForCommentStatus(bool isSuccess)
        {
            CommentStatusRate += isSuccess ? 1 : 0;
        }

        public void SetTimeForCurrentCycle(TimeSpan time)
        {
            // If the list lags the index, one zero slot is added before the current cycle's entry
            // is overwritten; with no StartNewCycle yet, the index is 0 and writing slot -1 throws
            // ArgumentOutOfRangeException.
            if (CurrentCycleTime.Count != CurrentCycleIndex)
            {
                CurrentCycleTime.Add(TimeSpan.Zero);
            }
            CurrentCycleTime[CurrentCycleIndex-1] = time;
        }

        public void SetTimeForNewStatus(TimeSpan time)
        {
            // Same slot rule as SetTimeForCurrentCycle, applied to the wait for a new status.
            if (WaitTimeForNewStatus.Count != CurrentCycleIndex)
            {
                WaitTimeForNewStatus.Add(TimeSpan.Zero);
            }
            WaitTimeForNewStatus[CurrentCycleIndex - 1] = time;
        }

        public void SetTimeForNewComment(TimeSpan time)
        {
            // Same slot rule again, for the wait for a new comment.
            if (WaitTimeForNewComment.Count != CurrentCycleIndex)
            {
                WaitTimeForNewComment.Add(TimeSpan.Zero);
            }
            WaitTimeForNewComment[CurrentCycleIndex - 1] = time;
        }
    }
}
