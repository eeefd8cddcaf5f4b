/*
 * Adds a per-frame activity list to a measurement. The list is kept in a separate data object that
 * SetData attaches and that is not serialized with the measurement. The frame rate is read from
 * the subject's trial on each access.
 */
using System;
using System.Collections.Generic;

namespace Melbelor.ZAF.Base.Service.DataClasses_1
{
    [Serializable]
    public class NZCBaseSActivityMeasurementBase1 : NZCBaseSMeasurementBase1
    {
        // The trial keeps the data and saves it apart
        [NonSerialized]
        protected NZCBaseSActivityMeasurementBaseData1 m_data;

        public NZCBaseSActivityMeasurementBase1 (long lID, NZCBaseSSubjectBase1 subject)
        : base (lID, subject)
        {
        }

        /// <summary>
        /// ActivityValues and ResetStateToNotAcquired read the data object, so they need this to be
        /// true.
        /// </summary>
        public bool IsDataLoaded
        {
            get
            {
                return m_data != null;
            }
        }

        /// <summary>
        /// One activity value a frame, from StartFrame on
        /// </summary>
        public List<double> ActivityValues
        {
            get
            {
                return m_data.ActivityValues;
            }
        }

        public int DurationInFrames
        {
            get
            {
                // Both ends count: StartFrame 1 and StopFrame 5 give 5 frames, the number of
                // activity values a complete processing adds.
                return StopFrame - StartFrame + 1;
            }
        }

        public double FrameRate
        {
            get
            {
                return m_subject.TrialFrameRate;
            }
        }

        public double FrameDurationInMilliseconds
        {
            get
            {
                // At 10 frames per second this is 100; a frame rate of 0 gives positive infinity.
                return 1000.0 / FrameRate;
            }
        }

        public void SetData (NZCBaseSActivityMeasurementBaseData1 data)
        {
            m_data = data;
        }

        public override void ResetStateToNotAcquired ()
        {
            // Clears the list in place, so anyone holding it from ActivityValues sees it empty,
            // before the base resets the status.
            m_data.ActivityValues.Clear ();

            base.ResetStateToNotAcquired ();
        }
    }
}
