/*
 * Keeps every value added and computes each statistic anew from the whole list when it is read,
 * giving NaN where too few values are present.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melbelor.ZAF.Base.Service
{
    /// <summary>
    /// Count, mean, sample standard deviation, minimum and maximum of the values added
    /// </summary>
    public class NZCBaseSSimpleStatistics
    {
        private List<double> m_lstValues;

        public NZCBaseSSimpleStatistics ()
        {
            m_lstValues = new List<double> ();
        }

        public void Add (double dValue)
        {
            m_lstValues.Add (dValue);
        }

        public int Count
        {
            get
            {
                return m_lstValues.Count;
            }
        }

        public double Mean
        {
            get
            {
                // Returns NaN for no values, where Average would throw.
                return Count > 0 ? m_lstValues.Average () : Double.NaN;
            }
        }

        public double StandardDeviation
        {
            get
            {
                // The sample deviation divides by Count - 1 and needs two values: for 1 and 2 the
                // mean is 1.5, the squares sum to 0.5, and the result is the square root of 0.5 /
                // 1, about 0.707.
                if (Count < 2)
                    return Double.NaN;

                double dMean = Mean;
                return Math.Sqrt (m_lstValues.Sum (d => (d - dMean) * (d - dMean)) / (Count - 1));
            }
        }

        public double Minimum
        {
            get
            {
                return Count > 0 ? m_lstValues.Min () : Double.NaN;
            }
        }

        public double Maximum
        {
            get
            {
                return Count > 0 ? m_lstValues.Max () : Double.NaN;
            }
        }
    }
}
