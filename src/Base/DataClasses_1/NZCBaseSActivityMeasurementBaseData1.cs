using System;
using System.Collections.Generic;

namespace Melbelor.ZAF.Base.Service.DataClasses_1
{
    [Serializable]
    public class NZCBaseSActivityMeasurementBaseData1
    {
        private List<double> m_lstActivityValues;

        public NZCBaseSActivityMeasurementBaseData1 ()
        {
            m_lstActivityValues = new List<double> ();
        }

        /// <summary>
        /// One activity value a frame, from the measurement's StartFrame on
        /// </summary>
        public List<double> ActivityValues
        {
            get
            {
                return m_lstActivityValues;
            }
        }
    }
}
