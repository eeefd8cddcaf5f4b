/*
 * A trial holds its subjects, an ID, a dirty flag, the video's frame rate and two counters that
 * name subjects and number measurements.
 */
using System;
using System.Collections.Generic;

namespace Melbelor.ZAF.Base.Service.DataClasses_1
{
    [Serializable]
    public class NZCBaseSVideoTrialBase1
    {
        protected List<NZCBaseSSubjectBase1> m_lstSubjects;
        private long m_lID;
        private bool m_bIsDirty;
        private double m_dFrameRate;
        /// <summary>
        /// Neither counter goes down in this class, so names and IDs handed out are not reused,
        /// even after deletions.
        /// </summary>
        private int m_iSubjectCounter;
        private long m_lMeasurementCounter;

        public NZCBaseSVideoTrialBase1 ()
        {
            m_lstSubjects = new List<NZCBaseSSubjectBase1> ();
        }

        public long ID
        {
            get
            {
                return m_lID;
            }
            set
            {
                m_lID = value;
            }
        }

        public bool IsDirty
        {
            get
            {
                return m_bIsDirty;
            }
            set
            {
                m_bIsDirty = value;
            }
        }

        /// <summary>
        /// Frames per second of the trial's video
        /// </summary>
        public double FrameRate
        {
            get
            {
                return m_dFrameRate;
            }
            set
            {
                m_dFrameRate = value;
            }
        }

        public string GenerateNextSubjectName ()
        {
            m_iSubjectCounter++;
            // The first call gives S1 and the second S2; the test in this document expects S3 next
            // even after S1 was deleted.
            return "S" + m_iSubjectCounter.ToString ();
        }

        public long GenerateNextMeasurementID ()
        {
            m_lMeasurementCounter++;
            // The first call returns 1, so the IDs of one trial's measurements start at 1.
            return m_lMeasurementCounter;
        }
    }
}
