/*
 * Groups the activity measurements of one subject within a trial and adds, deletes and reshapes
 * them. Each change goes through the owning trial, which keeps per-measurement data in a map keyed
 * by ID. The change then marks the trial dirty and sends an application event. The statistics
 * properties are recomputed on every read by scanning the measurement list and adding one figure
 * from each measurement whose status is Acquired.
 */
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Base.Service.DataClasses_1;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

namespace Melbelor.ZAF.Activity.Service.DataClasses_1
{
    [Serializable]
    public class NZCActSActivitySubject1 : NZCBaseSSubjectBase1
    {
        public NZCActSActivitySubject1 (NZCActSActivityTrial1 trial)
        : base (trial)
        {
        }

        /// <summary>
        /// Casts the base trial reference; the trial's AddSubjects creates each subject with itself
        /// as the owner.
        /// </summary>
        public NZCActSActivityTrial1 Trial
        {
            get
            {
                return (NZCActSActivityTrial1)m_trial;
            }
        }

        /// <summary>
        /// Returns a read-only snapshot copied into a new list, so later adds or deletes do not
        /// change a collection that has already been handed out.
        /// </summary>
        public ReadOnlyCollection<NZCActSActivityMeasurement1> Measurements
        {
            get
            {
                List<NZCActSActivityMeasurement1> lstMeasurements = new List<NZCActSActivityMeasurement1> ();
                // Cast throws on an element of any other measurement type, so the list must hold
                // only activity measurements.
                lstMeasurements.AddRange (m_lstMeasurements.Cast<NZCActSActivityMeasurement1> ());

                return lstMeasurements.AsReadOnly ();
            }
        }

        /// <summary>
        /// Each statistics property builds a new result on every read, scanning all measurements
        /// each time.
        /// </summary>
        public NZCBaseSSimpleStatistics BurstActivityPercentage
        {
            get
            {
                return CalculateBurstActivityPercentageStatistics ();
            }
        }

        public NZCBaseSSimpleStatistics InactivityPercentage
        {
            get
            {
                return CalculateInactivityPercentageStatistics ();
            }
        }

        public NZCBaseSSimpleStatistics TotalBurstDurationInSeconds
        {
            get
            {
                return CalculateTotalBurstDurationInSecondsStatistics ();
            }
        }

        public NZCBaseSSimpleStatistics MeanBurstDurationInSeconds
        {
            get
            {
                return CalculateMeanBurstDurationInSecondsStatistics ();
            }
        }

        public NZCBaseSSimpleStatistics TotalInactivityDurationInSeconds
        {
            get
            {
                return CalculateTotalInactivityDurationInSecondsStatistics ();
            }
        }

        public NZCBaseSSimpleStatistics BurstCount
        {
            get
            {
                return CalculateBurstCountStatistics ();
            }
        }

        public NZCBaseSSimpleStatistics BurstCountPerMinute
        {
            get
            {
                return CalculateBurstCountPerMinuteStatistics ();
            }
        }

        /// <summary>
        /// The ID comes from the trial, and the data object is created and registered before any
        /// field is set, so the measurement has its data from the start. The name is M plus one
        /// more than the current count: with two measurements, the new one is M3. Points are
        /// appended to ShapePoints rather than replacing it.
        /// </summary>
        public NZCActSActivityMeasurement1 AddMeasurement (int iStartFrame,
                                                           int iStopFrame,
                                                           ShapeType eShapeType,
                                                           ReadOnlyCollection<Point> rocShapePoints,
                                                           Rectangle rectShapeBounds,
                                                           Bitmap bmpThumbnail)
        {
            // Create a new measurement
            NZCActSActivityMeasurement1 measurement = new NZCActSActivityMeasurement1 (Trial.GenerateNextMeasurementID (), this);
            Trial.GenerateMeasurementDataForMeasurement (measurement);
            measurement.Name = "M" + (m_lstMeasurements.Count + 1).ToString ();
            measurement.StartFrame = iStartFrame;
            measurement.StopFrame = iStopFrame;
            measurement.ShapeType = eShapeType;
            measurement.ShapePoints.AddRange (rocShapePoints);
            measurement.ShapeBounds = rectShapeBounds;
            measurement.Thumbnail = bmpThumbnail;

            // Insert this measurement into the measurement list
            m_lstMeasurements.Add (measurement);

            // Mark parents as soon as possible dirty
            this.IsTrialDirty = true;

            // Send event that a new measurement has been added
            EventMediator.Send (ApplicationEvent.NewMeasurementAdded);

            return measurement;
        }

        /// <summary>
        /// Removes the measurement from this subject and removes its data from the trial's map by
        /// ID. For a measurement that is not present, List.Remove and Dictionary.Remove just return
        /// false and leave the collections unchanged.
        /// </summary>
        public void DeleteMeasurement (NZCActSActivityMeasurement1 measurement)
        {
            m_lstMeasurements.Remove (measurement);
            Trial.DeleteMeasurementDataOfMeasurement (measurement);

            // Mark parents as soon as possible dirty
            this.IsTrialDirty = true;

            EventMediator.Send (ApplicationEvent.MeasurementDeleted);
        }

        /// <summary>
        /// Replaces the shape points and bounds, then resets the measurement to not acquired, which
        /// clears its bursts and sets its figures to NaN. The event carries the measurement as a
        /// hint so listeners can tell which one changed.
        /// </summary>
        public void UpdateMeasurementShape (NZCActSActivityMeasurement1 measurement,
                                            ReadOnlyCollection<Point> rocShapePoints,
                                            Rectangle rectShapeBounds)
        {
            // Udpate the measurement
            measurement.ShapePoints.Clear ();
            measurement.ShapePoints.AddRange (rocShapePoints);
            measurement.ShapeBounds = rectShapeBounds;
            measurement.ResetStateToNotAcquired ();

            // Mark parents as soon as possible dirty
            IsTrialDirty = true;

            // Send event that the measurement has been updated
            EventMediator.Send (ApplicationEvent.MeasurementUpdated, new NZCBaseSEventHint<NZCBaseSMeasurementBase1> (measurement));
        }

        /// <summary>
        /// Collects the burst activity percentage of every acquired measurement; the other
        /// statistics methods below follow the same pattern for their own figure. ToList casts
        /// every element first, so a wrong element type fails before any figure is added.
        /// </summary>
        private NZCBaseSSimpleStatistics CalculateBurstActivityPercentageStatistics ()
        {
            NZCBaseSSimpleStatistics stat = new NZCBaseSSimpleStatistics ();

            List<NZCActSActivityMeasurement1> lstMeasurements = m_lstMeasurements.Cast<NZCActSActivityMeasurement1> ().ToList ();
            foreach (NZCActSActivityMeasurement1 measurement in lstMeasurements)
            {
                // Only acquired measurements count; a measurement that has been reset holds NaN
                // figures, which would otherwise enter the statistics.
                if (measurement.AcquisitionStatus == MeasurementAcquisitionStatus.Acquired)
                {
                    stat.Add (measurement.BurstActivityPercentage);
                }
            }

            return stat;
        }

        private NZCBaseSSimpleStatistics CalculateInactivityPercentageStatistics ()
        {
            NZCBaseSSimpleStatistics stat = new NZCBaseSSimpleStatistics ();

            List<NZCActSActivityMeasurement1> lstMeasurements = m_lstMeasurements.Cast<NZCActSActivityMeasurement1> ().ToList ();
            foreach (NZCActSActivityMeasurement1 measurement in lstMeasurements)
            {
                if (measurement.AcquisitionStatus == MeasurementAcquisitionStatus.Acquired)
                {
                    stat.Add (measurement.InactivityPercentage);
                }
            }

            return stat;
        }

        private NZCBaseSSimpleStatistics CalculateTotalBurstDurationInSecondsStatistics ()
        {
            NZCBaseSSimpleStatistics stat = new NZCBaseSSimpleStatistics ();

            List<NZCActSActivityMeasurement1> lstMeasurements = m_lstMeasurements.Cast<NZCActSActivityMeasurement1> ().ToList ();
            foreach (NZCActSActivityMeasurement1 measurement in lstMeasurements)
            {
                if (measurement.AcquisitionStatus == MeasurementAcquisitionStatus.Acquired)
                {
                    stat.Add (measurement.TotalBurstDurationInSeconds);
                }
            }

            return stat;
        }

        private NZCBaseSSimpleStatistics CalculateMeanBurstDurationInSecondsStatistics ()
        {
            NZCBaseSSimpleStatistics stat = new NZCBaseSSimpleStatistics ();

            List<NZCActSActivityMeasurement1> lstMeasurements = m_lstMeasurements.Cast<NZCActSActivityMeasurement1> ().ToList ();
            foreach (NZCActSActivityMeasurement1 measurement in lstMeasurements)
            {
                if (measurement.AcquisitionStatus == MeasurementAcquisitionStatus.Acquired)
                {
                    // A measurement with no bursts contributes NaN here, because its mean is 0
                    // divided by 0.
                    stat.Add (measurement.MeanBurstDurationInSeconds);
                }
            }

            return stat;
        }

        private NZCBaseSSimpleStatistics CalculateTotalInactivityDurationInSecondsStatistics ()
        {
            NZCBaseSSimpleStatistics stat = new NZCBaseSSimpleStatistics ();

            List<NZCActSActivityMeasurement1> lstMeasurements = m_lstMeasurements.Cast<NZCActSActivityMeasurement1> ().ToList ();
            foreach (NZCActSActivityMeasurement1 measurement in lstMeasurements)
            {
                if (measurement.AcquisitionStatus == MeasurementAcquisitionStatus.Acquired)
                {
                    stat.Add (measurement.TotalInactivityDurationInSeconds);
                }
            }

            return stat;
        }

        private NZCBaseSSimpleStatistics CalculateBurstCountStatistics ()
        {
            NZCBaseSSimpleStatistics stat = new NZCBaseSSimpleStatistics ();

            List<NZCActSActivityMeasurement1> lstMeasurements = m_lstMeasurements.Cast<NZCActSActivityMeasurement1> ().ToList ();
            foreach (NZCActSActivityMeasurement1 measurement in lstMeasurements)
            {
                if (measurement.AcquisitionStatus == MeasurementAcquisitionStatus.Acquired)
                {
                    stat.Add (measurement.BurstCount);
                }
            }

            return stat;
        }

        private NZCBaseSSimpleStatistics CalculateBurstCountPerMinuteStatistics ()
        {
            NZCBaseSSimpleStatistics stat = new NZCBaseSSimpleStatistics ();

            List<NZCActSActivityMeasurement1> lstMeasurements = m_lstMeasurements.Cast<NZCActSActivityMeasurement1> ().ToList ();
            foreach (NZCActSActivityMeasurement1 measurement in lstMeasurements)
            {
                if (measurement.AcquisitionStatus == MeasurementAcquisitionStatus.Acquired)
                {
                    stat.Add (measurement.BurstCountPerMinute);
                }
            }

            return stat;
        }
    }
}
