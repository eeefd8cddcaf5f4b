/*
 * Holds the burst list of one activity measurement, each entry being a start frame and a length in
 * frames; the list starts empty, and the measurement clears and refills it in place.
 */
using System;
using System.Collections.Generic;
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Base.Service.DataClasses_1;

namespace Melbelor.ZAF.Activity.Service.DataClasses_1
{
    [Serializable]
    public class NZCActSActivityMeasurementData1 : NZCBaseSActivityMeasurementBaseData1
    {
        private List<Tuple<long, long>> m_lstBursts;

        public NZCActSActivityMeasurementData1 ()
        {
            m_lstBursts = new List<Tuple<long, long>> ();
        }

        public List<Tuple<long, long>> Bursts
        {
            get
            {
                return m_lstBursts;
            }
        }
    }
}
