/*
 * Serializable settings for activity burst detection, which the measurement processor passes to
 * each measurement's CalculateResults: two activity thresholds and two time limits, which are
 * compared against milliseconds.
 */
using Melbelor.ZAF.Base.Service.DataClasses_1;
using System;

namespace Melbelor.ZAF.Activity.Service.DataClasses_1
{
    [Serializable]
    public class NZCActSActivitySettings1 : NZCBaseSMeasurementSettingsBase1
    {
        private double m_dActivityOnsetThreshold;
        private double m_dActivityOffsetThreshold;
        private int m_iMinimumInterPeaksInterval;
        private int m_iMinimumPeakDuration;

        /// <summary>
        /// The onset default of 5 lies above the offset default of 2, so a burst starts only at the
        /// higher value and continues until activity drops below the lower one. Zero for both time
        /// limits turns off the merge filter and the minimum-duration filter.
        /// </summary>
        public NZCActSActivitySettings1 ()
        {
            m_dActivityOnsetThreshold = 5;
            m_dActivityOffsetThreshold = 2;
            m_iMinimumInterPeaksInterval = 0;
            m_iMinimumPeakDuration = 0;
        }

        public double ActivityOnsetThreshold
        {
            get
            {
                return m_dActivityOnsetThreshold;
            }
            set
            {
                m_dActivityOnsetThreshold = value;
            }
        }

        public double ActivityOffsetThreshold
        {
            get
            {
                return m_dActivityOffsetThreshold;
            }
            set
            {
                m_dActivityOffsetThreshold = value;
            }
        }

        public int MinimimumInterPeaksInterval
        {
            get
            {
                return m_iMinimumInterPeaksInterval;
            }
            set
            {
                m_iMinimumInterPeaksInterval = value;
            }
        }

        public int MinimumPeakDuration
        {
            get
            {
                return m_iMinimumPeakDuration;
            }
            set
            {
                m_iMinimumPeakDuration = value;
            }
        }
    }
}
