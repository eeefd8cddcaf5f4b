/*
 * Holds all burst data of one trial as a map from measurement ID to that measurement's data
 * object; this map is the object written to and read from the trial's data file.
 */
using System;
using System.Collections.Generic;

namespace Melbelor.ZAF.Activity.Service.DataClasses_1
{
    [Serializable]
    public class NZCActSActivityTrialMeasurementData1
    {
        private Dictionary<long, NZCActSActivityMeasurementData1> m_mapMeasurementIDToMeasurementData;

        public NZCActSActivityTrialMeasurementData1 ()
        {
            m_mapMeasurementIDToMeasurementData = new Dictionary<long, NZCActSActivityMeasurementData1> ();
        }

        public Dictionary<long, NZCActSActivityMeasurementData1> MapMeasurementIDToMeasurementData
        {
            get
            {
                return m_mapMeasurementIDToMeasurementData;
            }
        }
    }
}
