/*
 * Detects bursts of activity in a measurement's per-frame activity values and turns them into
 * summary figures. CalculateResults first runs CalculateBursts, which chains three passes:
 * CalculateThresholdBursts finds runs using separate onset and offset thresholds,
 * CalculateMinimumInterPeakBursts repeats until a pass joins no pair of close bursts, and
 * CalculateMinimumPeakDurationBursts drops short runs once. The final list replaces Data.Bursts.
 * Every figure is then derived from that list, DurationInFrames and FrameRate.
 * ResetStateToNotAcquired clears the bursts and sets the figures back to NaN or zero.
 */
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Base.Service.DataClasses_1;
using Melbelor.ZAF.Text;
using System;
using System.Collections.Generic;

namespace Melbelor.ZAF.Activity.Service.DataClasses_1
{
    [Serializable]
    public class NZCActSActivityMeasurement1 : NZCBaseSActivityMeasurementBase1
    {
        /// <summary>
        /// Summary figures filled by CalculateResults; ResetStateToNotAcquired sets the doubles to
        /// NaN and the count to zero. They are fields of the measurement itself, while the burst
        /// list lives in the separate data object reached through Data.
        /// </summary>
        private double m_dBurstActivityPercentage;
        private double m_dInactivityPercentage;
        private double m_dTotalBurstDurationInSeconds;
        private double m_dMeanBurstDurationInSeconds;
        private double m_dTotalInactivityDurationInSeconds;
        private int m_iBurstCount;
        private double m_dBurstCountPerMinute;

        public NZCActSActivityMeasurement1 (long lID, NZCActSActivitySubject1 subject)
        : base (lID, subject)
        {
        }

        public NZCActSActivitySubject1 Subject
        {
            get
            {
                return (NZCActSActivitySubject1)m_subject;
            }
        }

        /// <summary>
        /// When data is loaded this returns the stored list itself, so a caller's changes affect
        /// the measurement; otherwise it returns a new empty list, and changes to that list are
        /// lost.
        /// </summary>
        public System.Collections.Generic.List<System.Tuple<long, long>> Bursts
        {
            get
            {
                if (IsDataLoaded)
                    return Data.Bursts;
                else
                    return new System.Collections.Generic.List<System.Tuple<long, long>> ();
            }
        }

        public double BurstActivityPercentage
        {
            get
            {
                return m_dBurstActivityPercentage;
            }
        }

        public double InactivityPercentage
        {
            get
            {
                return m_dInactivityPercentage;
            }
        }

        public double TotalBurstDurationInSeconds
        {
            get
            {
                return m_dTotalBurstDurationInSeconds;
            }
        }

        public double MeanBurstDurationInSeconds
        {
            get
            {
                return m_dMeanBurstDurationInSeconds;
            }
        }

        public double TotalInactivityDurationInSeconds
        {
            get
            {
                return m_dTotalInactivityDurationInSeconds;
            }
        }

        public int BurstCount
        {
            get
            {
                return m_iBurstCount;
            }
        }

        public double BurstCountPerMinute
        {
            get
            {
                return m_dBurstCountPerMinute;
            }
        }

        /// <summary>
        /// Casts the base data object; the bursts and the activity values are read from and written
        /// to it.
        /// </summary>
        private NZCActSActivityMeasurementData1 Data
        {
            get
            {
                return (NZCActSActivityMeasurementData1)m_data;
            }
        }

        /// <summary>
        /// The stored bursts are cleared together with the figures before the base reset runs, so
        /// no old burst list remains once the measurement is reset.
        /// </summary>
        public override void ResetStateToNotAcquired ()
        {
            Data.Bursts.Clear ();

            m_dBurstActivityPercentage = Double.NaN;
            m_dInactivityPercentage = Double.NaN;
            m_dTotalBurstDurationInSeconds = Double.NaN;
            m_dMeanBurstDurationInSeconds = Double.NaN;
            m_dTotalInactivityDurationInSeconds = Double.NaN;
            m_iBurstCount = 0;
            m_dBurstCountPerMinute = Double.NaN;

            base.ResetStateToNotAcquired ();
        }

        /// <summary>
        /// CalculateBursts must run first, because every figure below reads the new Data.Bursts.
        /// Example: 30 burst frames in a 120-frame measurement give 30 / 120 * 100 = 25 percent
        /// activity and 75 percent inactivity. Merged bursts include the frames of the gap they
        /// bridged, so those frames count as activity here. With no bursts the mean duration is 0.0
        /// / 0, which is NaN.
        /// </summary>
        public void CalculateResults (double dActivityOnsetThreshold,
                                      double dActivityOffsetThreshold,
                                      int iMinimumInterPeaksInterval,
                                      int iMinimumPeakDuration)
        {
            // Calculate the bursts 
            CalculateBursts (dActivityOnsetThreshold,
                             dActivityOffsetThreshold,
                             iMinimumInterPeaksInterval,
                             iMinimumPeakDuration);

            // Burst activity percentage
            m_dBurstActivityPercentage = this.TotalBurstDurationInFrames () / System.Convert.ToDouble (this.DurationInFrames) * 100.0;

            // Inactivity percentage
            m_dInactivityPercentage = 100.0 - m_dBurstActivityPercentage;

            // Total burst duration
            m_dTotalBurstDurationInSeconds = TotalBurstDurationInFrames () / FrameRate;

            // Burst count
            m_iBurstCount = Data.Bursts.Count;

            // Mean burst duration
            m_dMeanBurstDurationInSeconds = m_dTotalBurstDurationInSeconds / m_iBurstCount;

            // Total inactivity duration
            m_dTotalInactivityDurationInSeconds = (DurationInFrames - TotalBurstDurationInFrames ()) / FrameRate;

            // Burstcount per Minutes
            m_dBurstCountPerMinute = (m_iBurstCount / (DurationInFrames / FrameRate)) * 60.0;
        }

        /// <summary>
        /// Sums the frame lengths stored in Item2 of every burst in Data.Bursts; an empty list
        /// gives 0.
        /// </summary>
        public long TotalBurstDurationInFrames ()
        {
            long lTotal = 0;

            foreach (System.Tuple<long, long> tupleBurst in Data.Bursts)
            {
                lTotal += tupleBurst.Item2;
            }

            return lTotal;
        }

        /// <summary>
        /// Threshold detection runs once, then the merge step repeats until a pass reports no
        /// joins. One pass only joins neighbouring pairs, so three close bursts need a second pass.
        /// The duration filter runs last, so a short burst that was merged into a longer one
        /// survives. Data.Bursts is refilled only at the end, after all passes have worked on local
        /// lists.
        /// </summary>
        void CalculateBursts (double dActivityOnsetThreshold,
                              double dActivityOffsetThreshold,
                              int iMinimumInterPeaksInterval,
                              int iMinimumPeakDuration)
        {
            // Calculate threshold bursts
            System.Collections.Generic.List<System.Tuple<long, long>> lstThresholdBursts = CalculateThresholdBursts (dActivityOnsetThreshold,
                                                                                                                      dActivityOffsetThreshold);

            // calculate minimum interpeak bursts
            // Calculate iterativelty
            int iCombinedBursts = 0;
            System.Collections.Generic.List<System.Tuple<long, long>> lstInterPeakBursts = CalculateMinimumInterPeakBursts (lstThresholdBursts,
                                                                                                                            iMinimumInterPeaksInterval,
                                                                                                                            ref iCombinedBursts);
            while (iCombinedBursts > 0)
            {
                iCombinedBursts = 0;
                System.Collections.Generic.List<System.Tuple<long, long>> lstInterPeakBurstsIterative = CalculateMinimumInterPeakBursts (lstInterPeakBursts,
                                                                                                                                         iMinimumInterPeaksInterval,
                                                                                                                                         ref iCombinedBursts);

                lstInterPeakBursts.Clear ();
                lstInterPeakBursts.AddRange (lstInterPeakBurstsIterative);
            }

            // calculate minimum peak duration bursts
            // Only tested once
            System.Collections.Generic.List<System.Tuple<long, long>> lstMinimumPeakBursts  = CalculateMinimumPeakDurationBursts (lstInterPeakBursts,
                                                                                                                                   iMinimumPeakDuration);

            Data.Bursts.Clear ();
            Data.Bursts.AddRange (lstMinimumPeakBursts);
        }

        /// <summary>
        /// A burst opens at the first value at or above the onset threshold and closes at the first
        /// later value below the offset threshold; values between the two keep the current state.
        /// Each burst is a tuple of absolute start frame (index plus StartFrame) and length in
        /// frames. Example: onset 5, offset 2, values 1,6,4,3,1 and StartFrame 100 give one burst
        /// (101, 3), because index 4 closes it and 4 - 1 = 3.
        /// </summary>
        System.Collections.Generic.List<Tuple<long, long>> CalculateThresholdBursts (double dActivityOnsetThreshold,
                                                                                      double dActivityOffsetThreshold)
        {
            System.Collections.Generic.List<System.Tuple<long, long>> lstBursts = new System.Collections.Generic.List<System.Tuple<long, long>> ();

            // Go over activity values and determine indices of values that are <or=> threshold
            bool bInsidePeak = false;
            long lActivityPeakStart = 0;
            for (int i = 0; i < Data.ActivityValues.Count; i++)
            {
                if (bInsidePeak == true)
                {
                    if (Data.ActivityValues[i] < dActivityOffsetThreshold)
                    {
                        bInsidePeak = false;

                        long lDuration = i - lActivityPeakStart;
                        lstBursts.Add (new System.Tuple<long, long> (lActivityPeakStart + this.StartFrame, lDuration));
                    }
                }
                else
                {
                    if (Data.ActivityValues[i] >= dActivityOnsetThreshold)
                    {
                        bInsidePeak = true;
                        lActivityPeakStart = i;
                    }
                }
            }

            // Check that we have not missed the last burst
            if (bInsidePeak)
            {
                // A burst still open after the last value runs to the end of the values, so its
                // length is counted up to the value count.
                long lDuration = Data.ActivityValues.Count - lActivityPeakStart;
                lstBursts.Add (new System.Tuple<long, long> (lActivityPeakStart + this.StartFrame, lDuration));
            }

            return lstBursts;
        }

        /// <summary>
        /// Makes one ordered pass, joining a burst with its successor when the gap between them is
        /// shorter than the minimum interval, and counts the joins in iCombinedBursts for the
        /// caller's loop. An interval of zero or less, or fewer than two bursts, returns an
        /// unchanged copy. Example at 40 ms per frame with a 200 ms minimum: (10,5),(17,3),(22,4)
        /// become (10,10),(22,4), and the next pass gives (10,16).
        /// </summary>
        System.Collections.Generic.List<Tuple<long, long>> CalculateMinimumInterPeakBursts (System.Collections.Generic.List<Tuple<long, long>> lstBursts,
                                                                                            int iMinimumInterPeaksInterval,
                                                                                            ref int iCombinedBursts)
        {
            System.Collections.Generic.List<System.Tuple<long, long>> lstResultBursts = new System.Collections.Generic.List<Tuple<long, long>> ();

            if (iMinimumInterPeaksInterval > 0 && lstBursts.Count > 1)
            {
                int i = 0;
                while (i < lstBursts.Count - 1)
                {
                    // Take i and i+1 burst
                    Tuple<long, long> burst = lstBursts[i];
                    Tuple<long, long> burstNext = lstBursts[i + 1];

                    // Check the burst gap
                    if ((burstNext.Item1 - (burst.Item1 + burst.Item2 - 1)) * this.FrameDurationInMilliseconds < iMinimumInterPeaksInterval)
                    {
                        iCombinedBursts++;

                        // Combine the bursts
                        long lDuration = burstNext.Item1 + burstNext.Item2 - burst.Item1;
                        // The joined burst spans from the first start to the end of the second,
                        // gap included: 17 + 3 - 10 = 10 frames.
                        lstResultBursts.Add (new System.Tuple<long, long> (burst.Item1, lDuration));

                        // both bursts have been combined, so skip next one
                        i += 2;

                        // In case only the last one remains, add it as well
                        if (i == lstBursts.Count - 1)
                        {
                            // When a join leaves exactly one burst, that burst can never become
                            // the first of a pair, so it is copied here. When the join used the
                            // last two bursts, i equals Count and the loop simply ends.
                            lstResultBursts.Add (lstBursts[i]);
                        }
                    }
                    else
                    {
                        lstResultBursts.Add (burst);

                        // In case we are at the end, add the last one as well
                        if (i == lstBursts.Count - 2)
                        {
                            // On the last pair with no join, the second burst is added now,
                            // because the loop stops before it becomes the current burst.
                            lstResultBursts.Add (burstNext);
                        }

                        i++;
                    }
                }
            }
            else
            {
                lstResultBursts.AddRange (lstBursts);
            }

            return lstResultBursts;
        }

        /// <summary>
        /// Keeps bursts whose length in milliseconds (frames times frame duration) is at least the
        /// minimum; a minimum of zero or less keeps all. Example at 40 ms per frame with a 100 ms
        /// minimum: a 3-frame burst (120 ms) stays, and a 2-frame burst (80 ms) is dropped.
        /// </summary>
        System.Collections.Generic.List<Tuple<long, long>> CalculateMinimumPeakDurationBursts (System.Collections.Generic.List<Tuple<long, long>> lstBursts,
                                                                                                int iMinimumPeakDuration)
        {
            System.Collections.Generic.List<System.Tuple<long, long>> lstResultBursts = new System.Collections.Generic.List<Tuple<long, long>> ();

            if (iMinimumPeakDuration > 0)
            {
                foreach (System.Tuple<long, long> burst in lstBursts)
                {
                    if (burst.Item2 * this.FrameDurationInMilliseconds >= iMinimumPeakDuration)
                    {
                        lstResultBursts.Add (burst);
                    }
                }
            }
            else
            {
                lstResultBursts.AddRange (lstBursts);
            }

            return lstResultBursts;
        }
    }
}
