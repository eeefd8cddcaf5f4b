/*
 * Connects the activity settings to its base class's measurement processing. For each measurement
 * it is handed, it reads the four settings values at that moment and passes them to that
 * measurement's CalculateResults. The settings object is held by reference, so later edits to it
 * affect later calculations.
 */
using Melbelor.ZAF.Activity.Service.DataClasses_1;
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Base.Service.DataClasses_1;
using Melbelor.ZAF.Measurement.Service;

namespace Melbelor.ZAF.Activity.Service
{
    public class NZCActSActivityMeasurementProcessor : NZCMsmSActivityProcessorBase
    {
        NZCActSActivitySettings1 m_activitySettings;

        public NZCActSActivityMeasurementProcessor (NZCActSActivitySettings1 activitySettings, 
                                                    DebugLogFunction dlf)
            : base (dlf)
        {
            m_activitySettings = activitySettings;
        }

        protected override void CalculateResultsForMeasurement (NZCBaseSActivityMeasurementBase1 measurement)
        {
            ((NZCActSActivityMeasurement1)measurement).CalculateResults (m_activitySettings.ActivityOnsetThreshold,
                m_activitySettings.ActivityOffsetThreshold,
                m_activitySettings.MinimimumInterPeaksInterval,
                m_activitySettings.MinimumPeakDuration);
        }
    }
}
