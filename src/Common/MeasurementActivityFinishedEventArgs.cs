using System;

namespace NORRIRA.Equipment.SocialNetwork.App.Common
{
    //flag returned when measurement activity completed, whether
    //is complete or canceled
    public class MeasurementActivityFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// IsCancel is true when the run was cancelled and false when all cycles finished.
        /// </summary>
        public MeasurementActivityFinishedEventArgs(bool isCancel)
        {
            IsCancel = isCancel;
        }

        public bool IsCancel { get; private set; }
    }
}
