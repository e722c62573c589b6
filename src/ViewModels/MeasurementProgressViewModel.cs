/*
 * Turns one MeasurementActivityProgressEventArgs snapshot into display strings for a single user's
 * progress panel. The constructor does all the formatting once. Counts become "value / MaxCycle"
 * text, and TimeSpans become hh:mm:ss.fff text, with a zero TimeSpan shown as "-". Which rate and
 * wait-time fields carry real data depends on the BehaviorType passed in. Fields that do not apply
 * to that behavior get "-" or an empty list, so none of them is left null. After construction the
 * properties act as plain notifying setters, and nothing here reads the event args again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using NORRIRA.Equipment.SocialNetwork.App.Common;

namespace NORRIRA.Equipment.SocialNetwork.App.ViewModels
{
    public class MeasurementProgressViewModel : BaseViewModel
    {
        /// <summary>
        /// Placeholder shown for zero durations and for rates that do not apply to the current
        /// behavior.
        /// </summary>
        private const String EmptyData = "-";
        /// <summary>
        /// Formats a count against the cycle total; for example 7 and 10 give "7 / 10".
        /// </summary>
        private const String RateFormatString = "{0} / {1}";
        /// <summary>
        /// This is a TimeSpan custom format, and hh shows only the hours component. So 1 minute 2.5
        /// seconds gives "00:01:02.500", and a span of 25 hours shows "01:00:00.000" because the
        /// day part is dropped.
        /// </summary>
        private const String TimeFormatString = @"hh\:mm\:ss\.fff";
        private String cycleInfo;
        private List<String> currentCycleTime;
        private String logonTimeTaken;
        private Boolean logonStatus;
        private Boolean logoffStatus;
        private String successRate;
        private String newStatusPostedRate;
        private List<String> waitTimeForNewComment;
        private List<String> waitTimeForNewStatus;
        private String shareStatusRate;
        private String commentStatusRate;
        private String totalTimeTaken;

        /// <summary>
        /// A null eventArgs throws on the first member access. Every format call uses the invariant
        /// culture, so the output does not change with the machine's locale.
        /// </summary>
        public MeasurementProgressViewModel(BehaviorType behaviorType, MeasurementActivityProgressEventArgs eventArgs)
        {
            // The current cycle index is shown against MaxCycle; index 3 of 10 becomes "3 / 10".
            this.cycleInfo = String.Format(
                CultureInfo.InvariantCulture,
                RateFormatString,
                eventArgs.CurrentCycleIndex,
                eventArgs.MaxCycle);

            // Builds a new list of formatted strings, one per recorded time and in the same order,
            // so the view model does not hold the event's TimeSpan collection.
            this.currentCycleTime = new List<String>();
            foreach (var time in eventArgs.CurrentCycleTime)
            {
                this.currentCycleTime.Add((time == TimeSpan.Zero) ? EmptyData : time.ToString(TimeFormatString, CultureInfo.InvariantCulture));
            }

            this.successRate = String.Format(
                CultureInfo.InvariantCulture,
                RateFormatString,
                eventArgs.SuccessRate,
                eventArgs.MaxCycle);

            // The logon and logoff flags are copied as-is for every behavior; only the rate and
            // wait-time fields depend on the behavior.
            this.logonStatus = eventArgs.LogonStatus;

            this.logonTimeTaken = (eventArgs.LogonTimeTaken == TimeSpan.Zero) ? EmptyData : eventArgs.LogonTimeTaken.ToString(TimeFormatString, CultureInfo.InvariantCulture);


            this.logoffStatus = eventArgs.LogoffStatus;

            this.totalTimeTaken = (eventArgs.TotalTimeTaken == TimeSpan.Zero) ? EmptyData : eventArgs.TotalTimeTaken.ToString(TimeFormatString, CultureInfo.InvariantCulture);

            // Master fills NewStatusPostedRate and WaitTimeForNewComment. Its share and comment
            // rates are set to "-" and its WaitTimeForNewStatus list is left empty.
            if (behaviorType == BehaviorType.Master)
            {
                this.newStatusPostedRate = String.Format(
                    CultureInfo.InvariantCulture,
                    RateFormatString,
                    eventArgs.NewStatusPostedRate,
                    eventArgs.MaxCycle);

                this.waitTimeForNewComment = new List<String>();
                foreach (var time in eventArgs.WaitTimeForNewComment)
                {
                    this.waitTimeForNewComment.Add((time == TimeSpan.Zero) ? EmptyData : time.ToString(TimeFormatString, CultureInfo.InvariantCulture));
                }

                this.waitTimeForNewStatus = new List<String>();

                this.shareStatusRate = EmptyData;
                this.commentStatusRate = EmptyData;
            }
            else if (behaviorType == BehaviorType.Slave)
            {
                this.newStatusPostedRate = EmptyData;

                this.waitTimeForNewComment = new List<String>();

                this.waitTimeForNewStatus = new List<String>();
                foreach (var time in eventArgs.WaitTimeForNewStatus)
                {
                    this.waitTimeForNewStatus.Add((time == TimeSpan.Zero) ? EmptyData : time.ToString(TimeFormatString, CultureInfo.InvariantCulture));
                }

                this.shareStatusRate = String.Format(
                    CultureInfo.InvariantCulture,
                    RateFormatString,
                    eventArgs.ShareStatusRate,
                    eventArgs.MaxCycle);

                this.commentStatusRate = String.Format(
                    CultureInfo.InvariantCulture,
                    RateFormatString,
                    eventArgs.CommentStatusRate,
                    eventArgs.MaxCycle);
            }
            else
            {
                this.newStatusPostedRate = EmptyData;

                this.waitTimeForNewComment = new List<String>();

                this.waitTimeForNewStatus = new List<String>();

                this.shareStatusRate = EmptyData;
                this.commentStatusRate = EmptyData;
            }
        }

        public String CycleInfo
        {
            get
            {
                return this.cycleInfo;
            }

            set
            {
                if (this.cycleInfo != value)
                {
                    this.cycleInfo = value;
                    this.OnPropertyChanged("CycleInfo");
                }
            }
        }

        public List<String> CurrentCycleTime
        {
            get
            {
                return this.currentCycleTime;
            }

            // The setter compares list references. Adding to or removing from the returned list in
            // place does not reach OnPropertyChanged; only assigning a different list instance
            // does.
            set
            {
                if (this.currentCycleTime != value)
                {
                    this.currentCycleTime = value;
                    this.OnPropertyChanged("CurrentCycleTime");
                }
            }
        }

        public String LogonTimeTaken
        {
            get
            {
                return this.logonTimeTaken;
            }

            set
            {
                if (this.logonTimeTaken != value)
                {
                    this.logonTimeTaken = value;
                    this.OnPropertyChanged("LogonTimeTaken");
                }
            }
        }

        public Boolean LogonStatus
        {
            get
            {
                return this.logonStatus;
            }

            set
            {
                if (this.logonStatus != value)
                {
                    this.logonStatus = value;
                    this.OnPropertyChanged("LogonStatus");
                }
            }
        }

        public Boolean LogoffStatus
        {
            get
            {
                return this.logoffStatus;
            }

            set
            {
                if (this.logoffStatus != value)
                {
                    this.logoffStatus = value;
                    this.OnPropertyChanged("LogoffStatus");
                }
            }
        }

        public String SuccessRate
        {
            get
            {
                return this.successRate;
            }

            set
            {
                // The string comparison is by value, so assigning equal text such as a second "7 /
                // 10" raises nothing.
                if (this.successRate != value)
                {
                    this.successRate = value;
                    this.OnPropertyChanged("SuccessRate");
                }
            }
        }

        public String NewStatusPostedRate
        {
            get
            {
                return this.newStatusPostedRate;
            }

            set
            {
                if (this.newStatusPostedRate != value)
                {
                    this.newStatusPostedRate = value;
                    this.OnPropertyChanged("NewStatusPostedRate");
                }
            }
        }

        public List<String> WaitTimeForNewComment
        {
            get
            {
                return this.waitTimeForNewComment;
            }

            // As with CurrentCycleTime, only replacing the list instance triggers the
            // "WaitTimeForNewComment" notification.
            set
            {
                if (this.waitTimeForNewComment != value)
                {
                    this.waitTimeForNewComment = value;
                    this.OnPropertyChanged("WaitTimeForNewComment");
                }
            }
        }

        public List<String> WaitTimeForNewStatus
        {
            get
            {
                return this.waitTimeForNewStatus;
            }

            set
            {
                // Only replacing the list instance triggers the "WaitTimeForNewStatus"
                // notification; changing its contents in place does not.
                if (this.waitTimeForNewStatus != value)
                {
                    this.waitTimeForNewStatus = value;
                    this.OnPropertyChanged("WaitTimeForNewStatus");
                }
            }
        }

        public String ShareStatusRate
        {
            get
            {
                return this.shareStatusRate;
            }

            set
            {
                if (this.shareStatusRate != value)
                {
                    this.shareStatusRate = value;
                    this.OnPropertyChanged("ShareStatusRate");
                }
            }
        }

        public String CommentStatusRate
        {
            get
            {
                return this.commentStatusRate;
            }

            set
            {
                if (this.commentStatusRate != value)
                {
                    this.commentStatusRate = value;
                    this.OnPropertyChanged("CommentStatusRate");
                }
            }
        }

        /// <summary>
        /// Holds the formatted total duration, or "-" when the event reported TimeSpan.Zero.
        /// </summary>
        public String TotalTimeTaken
        {
            get
            {
                return this.totalTimeTaken;
            }

            set
            {
                if (this.totalTimeTaken != value)
                {
                    this.totalTimeTaken = value;
                    this.OnPropertyChanged("TotalTimeTaken");
                }
            }
        }
    }
}
