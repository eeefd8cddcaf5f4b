/*
 * xUnit tests that build trials at 10 frames per second and feed the processor synthetic white
 * frames with black rectangles. They check the events sent through EventMediator, the activity
 * values, bursts and results of measurements, subject statistics, and saving and loading of
 * measurement data. RecordEvents subscribes a listener only for the duration of a test body.
 * NewSubject gives each test a fresh trial, so subject names and measurement IDs start again from
 * 1.
 */
using Melbelor.ZAF.Activity.Service.DataClasses_1;
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Base.Service.DataClasses_1;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

namespace Melbelor.ZAF.Activity.Service.Tests
{
    // One class, so that the tests, which share the static EventMediator, run one after the other
    public class NZCActSActivityTests
    {
        /// <summary>
        /// A shared empty point list for rectangle and ellipse shapes, which do not read points.
        /// </summary>
        private static readonly ReadOnlyCollection<Point> s_rocNoPoints = new List<Point> ().AsReadOnly ();

        [Fact]
        public void SubjectsOfATrial ()
        {
            NZCActSActivityTrial1 trial = new NZCActSActivityTrial1 ();
            // Each AddSubjects call is expected to send one NewSubjectsAdded, and DeleteSubjects
            // and DeleteAllSubjects one SubjectsDeleted each, whatever the number of subjects.
            List<ApplicationEvent> lstEvents = RecordEvents (null, () =>
            {
                List<NZCActSActivitySubject1> lstAdded = trial.AddSubjects (2, new List<Tuple<long, string>> { Tuple.Create (7L, "control") });
                Assert.Equal (new[] { "S1", "S2" }, trial.Subjects.Select (s => s.Name));
                // The variable values passed to AddSubjects are expected on every new subject; the
                // second one is checked here.
                Assert.Equal ("control", lstAdded[1].GetVariableValue (7));

                trial.AddSubjects (1, new List<Tuple<long, string>> ());
                trial.DeleteSubjects (new List<NZCActSActivitySubject1> { lstAdded[0] });
                // The third subject is S3, not S1, because the trial's counter does not go back
                // after S1 is deleted.
                Assert.Equal (new[] { "S2", "S3" }, trial.Subjects.Select (s => s.Name));

                trial.DeleteAllSubjects ();
                Assert.Empty (trial.Subjects);
            });

            Assert.Equal (new[] { ApplicationEvent.NewSubjectsAdded, ApplicationEvent.NewSubjectsAdded,
                                  ApplicationEvent.SubjectsDeleted, ApplicationEvent.SubjectsDeleted }, lstEvents.ToArray ());
        }

        [Fact]
        public void MeasurementsOfASubject ()
        {
            NZCActSActivityTrial1 trial = new NZCActSActivityTrial1 ();
            trial.FrameRate = 10;
            List<NZCActSActivitySubject1> lstSubjects = trial.AddSubjects (2, new List<Tuple<long, string>> ());
            NZCActSActivitySubject1 subject = lstSubjects[0];
            NZCActSActivityMeasurement1 m1 = null, m2 = null, m3 = null;
            List<object> lstHints = new List<object> ();

            List<ApplicationEvent> lstEvents = RecordEvents (lstHints, () =>
            {
                m1 = subject.AddMeasurement (0, 3, ShapeType.Rectangle, s_rocNoPoints, new Rectangle (0, 0, 4, 4), null);
                m2 = subject.AddMeasurement (0, 3, ShapeType.Rectangle, s_rocNoPoints, new Rectangle (0, 0, 4, 4), null);
                m3 = lstSubjects[1].AddMeasurement (0, 3, ShapeType.Rectangle, s_rocNoPoints, new Rectangle (0, 0, 4, 4), null);
                // Names count per subject, so the first measurement of the second subject is M1
                // again, while IDs come from the trial and are all different.
                Assert.Equal (new[] { "M1", "M2", "M1" }, new[] { m1.Name, m2.Name, m3.Name });
                Assert.Equal (3, new[] { m1.ID, m2.ID, m3.ID }.Distinct ().Count ());
                Assert.True (m1.IsDataLoaded);

                m1.ActivityValues.AddRange (new double[] { 0, 6, 0, 6 });
                // The expected bursts across these tests fit an onset threshold of 5 and an offset
                // threshold of 2 as the first two arguments, with no minimum interval and no
                // minimum duration.
                m1.CalculateResults (5, 2, 0, 0);
                m1.AcquisitionStatus = MeasurementAcquisitionStatus.Acquired;
                // Changing the shape is expected to undo the acquisition: the status returns to
                // NotAcquired, the values and bursts are emptied, the percentage becomes NaN, and
                // one MeasurementUpdated event is sent.
                subject.UpdateMeasurementShape (m1, s_rocNoPoints, new Rectangle (1, 1, 2, 2));
                Assert.Equal (MeasurementAcquisitionStatus.NotAcquired, m1.AcquisitionStatus);
                Assert.Equal (new Rectangle (1, 1, 2, 2), m1.ShapeBounds);
                Assert.Empty (m1.ActivityValues);
                Assert.Empty (m1.Bursts);
                Assert.Equal (0, m1.BurstCount);
                Assert.True (Double.IsNaN (m1.BurstActivityPercentage));

                subject.DeleteMeasurement (m2);
                Assert.Equal (new[] { m1 }, subject.Measurements);
            });

            Assert.Equal (new[] { ApplicationEvent.NewMeasurementAdded, ApplicationEvent.NewMeasurementAdded, ApplicationEvent.NewMeasurementAdded,
                                  ApplicationEvent.MeasurementUpdated, ApplicationEvent.MeasurementDeleted }, lstEvents.ToArray ());
            // The fourth hint belongs to the fourth event, MeasurementUpdated, and carries the
            // updated measurement itself.
            Assert.Same (m1, ((NZCBaseSEventHint<NZCBaseSMeasurementBase1>)lstHints[3]).Item);
        }

        [Fact]
        public void ProcessingFramesIntoActivityBurstsAndResults ()
        {
            NZCActSActivitySubject1 subject = NewSubject ();
            // Covers frames 1 to 5 of the left 10 by 10 square; the second measurement needs
            // frames 0 to 9, but the video below has only six.
            NZCActSActivityMeasurement1 measurement = subject.AddMeasurement (1, 5, ShapeType.Rectangle, s_rocNoPoints, new Rectangle (0, 0, 10, 10), null);
            NZCActSActivityMeasurement1 measurementTooLong = subject.AddMeasurement (0, 9, ShapeType.Rectangle, s_rocNoPoints, new Rectangle (10, 0, 10, 10), null);
            List<string> lstLog = new List<string> ();
            NZCActSActivityMeasurementProcessor processor = new NZCActSActivityMeasurementProcessor (new NZCActSActivitySettings1 (), lstLog.Add);

            // Half of the left square turns dark on frame 2 and light again on frame 4
            Rectangle rectDark = new Rectangle (0, 0, 5, 10);
            processor.ProcessMeasurements (subject.Measurements, new[] { Frame (20, 10), Frame (20, 10), Frame (20, 10, rectDark),
                                                                        Frame (20, 10, rectDark), Frame (20, 10), Frame (20, 10) });

            Assert.Equal (MeasurementAcquisitionStatus.Acquired, measurement.AcquisitionStatus);
            // Frame 1 equals frame 0, so 0. On frame 2 half of the 100 pixels go from 255 to 0,
            // giving 50. Frame 3 matches frame 2, giving 0. Frame 4 turns them back, giving 50
            // again. Frame 5 gives 0.
            Assert.Equal (new double[] { 0, 50, 0, 50, 0 }, measurement.ActivityValues);
            // Burst starts are frame numbers: the first 50 is the second value, but the
            // measurement starts at frame 1, so it belongs to frame 2.
            Assert.Equal (new[] { Tuple.Create (2L, 1L), Tuple.Create (4L, 1L) }, measurement.Bursts);
            Assert.Equal (2, measurement.BurstCount);
            // Two of five frames lie in bursts, 40 %, and three outside, 60 %. At 0.1 s a frame,
            // that is 0.2 s of bursts, 0.1 s each on average and 0.3 s of inactivity; 2 bursts in
            // 0.5 s make 240 a minute.
            Assert.Equal (40, measurement.BurstActivityPercentage, 9);
            Assert.Equal (60, measurement.InactivityPercentage, 9);
            Assert.Equal (0.2, measurement.TotalBurstDurationInSeconds, 9);
            Assert.Equal (0.1, measurement.MeanBurstDurationInSeconds, 9);
            Assert.Equal (0.3, measurement.TotalInactivityDurationInSeconds, 9);
            Assert.Equal (240, measurement.BurstCountPerMinute, 9);

            // Its frames ran out
            Assert.Equal (MeasurementAcquisitionStatus.NotAcquired, measurementTooLong.AcquisitionStatus);
            // Its results are never calculated, so no bursts are expected.
            Assert.Equal (0, measurementTooLong.BurstCount);
            // The processor's log line names the measurement and says not acquired.
            Assert.Contains (lstLog, s => s.Contains (measurementTooLong.Name) && s.Contains ("not acquired"));
        }

        [Fact]
        public void ActivityIsMeasuredInsideTheShapeOnly ()
        {
            NZCActSActivitySubject1 subject = NewSubject ();
            Rectangle rectBounds = new Rectangle (0, 0, 20, 20);
            List<Point> lstTriangle = new List<Point> { new Point (0, 0), new Point (20, 0), new Point (0, 20) };
            NZCActSActivityMeasurement1 rectangle = subject.AddMeasurement (0, 2, ShapeType.Rectangle, s_rocNoPoints, rectBounds, null);
            // All three shapes share the 20 by 20 bounds: the ellipse fills them, and the triangle
            // covers the half above the diagonal from (20, 0) to (0, 20).
            NZCActSActivityMeasurement1 ellipse = subject.AddMeasurement (0, 2, ShapeType.Ellipse, s_rocNoPoints, rectBounds, null);
            NZCActSActivityMeasurement1 polygon = subject.AddMeasurement (0, 2, ShapeType.Polygon, lstTriangle.AsReadOnly (), rectBounds, null);

            // Frame 1 changes the bottom right corner, outside the ellipse and the triangle; frame 2 a spot inside all three
            Rectangle rectCorner = new Rectangle (17, 17, 3, 3);
            new NZCActSActivityMeasurementProcessor (new NZCActSActivitySettings1 (), s => { })
                .ProcessMeasurements (subject.Measurements, new[] { Frame (20, 20), Frame (20, 20, rectCorner), Frame (20, 20, rectCorner, new Rectangle (5, 5, 2, 2)) });

            // The rectangle holds 400 pixels. The 9 corner pixels change fully on frame 1, giving
            // 9 / 400 * 100 = 2.25. On frame 2 the corner stays dark and only the 4 spot pixels
            // change, giving 4 / 400 * 100 = 1.0. Rounding to 9 decimals absorbs floating-point
            // error.
            Assert.Equal (new[] { 0, 2.25, 1.0 }, rectangle.ActivityValues.Select (d => Math.Round (d, 9)));
            foreach (NZCActSActivityMeasurement1 measurement in new[] { ellipse, polygon })
            {
                // The corner misses the ellipse, since the nearest centre (17.5, 17.5) gives 0.75
                // squared twice, 1.125 > 1. It misses the triangle too, since 17.5 + 17.5 > 20.
                // The spot lies inside both shapes, which hold fewer than 400 pixels, so its 4
                // pixels give more than 1 %.
                Assert.Equal (0, measurement.ActivityValues[1]);
                Assert.True (measurement.ActivityValues[2] > 1.0);
            }
        }

        /// <summary>
        /// At 10 frames per second a frame lasts 100 ms. In the first case 6 starts a burst at
        /// frame 1, the 3s stay above the offset, 1 ends it after three frames, and 4 is too low to
        /// start another. Merging: neighbouring bursts one empty frame (100 ms) apart join into
        /// frames 0 to 4, while four empty frames (400 ms) keep frame 9 apart. Dropping: the 200 ms
        /// burst at frame 0 is kept at a 200 ms minimum, and the 100 ms one at frame 3 is not.
        /// </summary>
        [Fact]
        public void BurstRules ()
        {
            // Onset and offset hysteresis
            Assert.Equal (new[] { Tuple.Create (1L, 3L) }, Bursts (new double[] { 0, 6, 3, 3, 1, 4, 0 }, 0, 0));

            // A burst that runs to the last frame
            Assert.Equal (new[] { Tuple.Create (2L, 2L) }, Bursts (new double[] { 0, 0, 6, 6 }, 0, 0));
            // A burst on the very last frame alone is kept with length 1.
            Assert.Equal (new[] { Tuple.Create (3L, 1L) }, Bursts (new double[] { 0, 0, 0, 6 }, 0, 0));

            // Bursts closer than the minimum inter-peak interval merged, again until none are
            Assert.Equal (new[] { Tuple.Create (0L, 5L), Tuple.Create (9L, 1L) }, Bursts (new double[] { 6, 0, 6, 0, 6, 0, 0, 0, 0, 6 }, 250, 0));

            // Bursts shorter than the minimum peak duration dropped
            Assert.Equal (new[] { Tuple.Create (0L, 2L) }, Bursts (new double[] { 6, 6, 0, 6, 0 }, 0, 200));
        }

        /// <summary>
        /// The left and right squares are acquired; the third measurement needs frames up to 50 and
        /// stays out of the statistics.
        /// </summary>
        [Fact]
        public void StatisticsOfASubjectOverItsAcquiredMeasurements ()
        {
            NZCActSActivitySubject1 subject = NewSubject ();
            subject.AddMeasurement (0, 3, ShapeType.Rectangle, s_rocNoPoints, new Rectangle (0, 0, 10, 10), null);
            subject.AddMeasurement (0, 3, ShapeType.Rectangle, s_rocNoPoints, new Rectangle (10, 0, 10, 10), null);
            subject.AddMeasurement (0, 50, ShapeType.Rectangle, s_rocNoPoints, new Rectangle (0, 0, 20, 10), null);

            // The left half changes on frames 1 and 3 (two bursts), the right half on frames 1 to 3 (one burst)
            Rectangle rectLeft = new Rectangle (0, 0, 10, 10);
            Rectangle rectRight = new Rectangle (10, 0, 10, 10);
            new NZCActSActivityMeasurementProcessor (new NZCActSActivitySettings1 (), s => { })
                .ProcessMeasurements (subject.Measurements, new[] { Frame (20, 10), Frame (20, 10, rectLeft, rectRight), Frame (20, 10, rectLeft), Frame (20, 10, rectRight) });

            // Burst counts of 2 and 1 give mean 1.5 and sample deviation sqrt(0.5).
            NZCBaseSSimpleStatistics stat = subject.BurstCount;
            Assert.Equal (2, stat.Count);
            Assert.Equal (1.5, stat.Mean, 9);
            Assert.Equal (Math.Sqrt (0.5), stat.StandardDeviation, 9);
            Assert.Equal (1, stat.Minimum);
            Assert.Equal (2, stat.Maximum);
            // The left square is active on 2 of 4 frames, 50 %, and the right on 3 of 4, 75 %, for
            // a mean of 62.5.
            Assert.Equal (62.5, subject.BurstActivityPercentage.Mean, 9);
        }

        [Fact]
        public void MeasurementDataSavedAndLoaded ()
        {
            NZCActSActivitySubject1 subject = NewSubject ();
            subject.Trial.ID = 42;
            NZCActSActivityMeasurement1 measurement = subject.AddMeasurement (0, 3, ShapeType.Rectangle, s_rocNoPoints, new Rectangle (0, 0, 4, 4), null);
            // With the thresholds 5 and 2, the two 6s become one-frame bursts at frames 1 and 3,
            // checked after loading.
            measurement.ActivityValues.AddRange (new double[] { 0, 6, 0, 6 });
            measurement.CalculateResults (5, 2, 0, 0);

            string strFolder = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ());
            Directory.CreateDirectory (strFolder);
            try
            {
                // No data file yet
                Assert.False (subject.Trial.LoadMeasurementData (strFolder));

                // Saving is expected to succeed into the existing folder.
                Assert.True (subject.Trial.SaveMeasurementData (strFolder));
                // Clears the values so the assertions below can only pass if loading puts them
                // back.
                measurement.ResetStateToNotAcquired ();

                Assert.True (subject.Trial.LoadMeasurementData (strFolder));
                Assert.Equal (new double[] { 0, 6, 0, 6 }, measurement.ActivityValues);
                // The bursts are expected back as well, without CalculateResults being called
                // again.
                Assert.Equal (new[] { Tuple.Create (1L, 1L), Tuple.Create (3L, 1L) }, measurement.Bursts);

                // A data file that holds a type the binder does not expect is refused
                NZCActSActivityTrialMeasurementData1 unexpected = new NZCActSActivityTrialMeasurementData1 ();
                // Replaces this measurement's entry in a fresh trial data object with an instance
                // of the unexpected class.
                unexpected.MapMeasurementIDToMeasurementData[measurement.ID] = new UnexpectedMeasurementData ();
                // 42.dat is the trial ID set above followed by NZCTxtStrings.DataFileExtension;
                // overwriting it makes the next load read the unexpected data.
                using (FileStream fStream = new FileStream (Path.Combine (strFolder, "42.dat"), FileMode.Create))
                {
                    new BinaryFormatter ().Serialize (fStream, unexpected);
                }

                Assert.False (subject.Trial.LoadMeasurementData (strFolder));
            }
            finally
            {
                Directory.Delete (strFolder, true);
            }
        }

        /// <summary>
        /// Derives from the measurement data class so it fits the map, while being a type declared
        /// by the tests themselves.
        /// </summary>
        [Serializable]
        private class UnexpectedMeasurementData : NZCActSActivityMeasurementData1
        {
            /// <summary>
            /// Gives the serialized graph an object of a framework type unrelated to measurements.
            /// </summary>
            private object m_objPayload = new FileInfo ("payload");
        }

        private static List<Tuple<long, long>> Bursts (double[] arrActivityValues, int iMinimumInterPeaksInterval, int iMinimumPeakDuration)
        {
            // Starts at frame 0 and spans exactly the values, so burst starts equal value indices;
            // the shape bounds do not matter because no frames are processed.
            NZCActSActivityMeasurement1 measurement = NewSubject ().AddMeasurement (0, arrActivityValues.Length - 1, ShapeType.Rectangle, s_rocNoPoints, Rectangle.Empty, null);
            measurement.ActivityValues.AddRange (arrActivityValues);
            // 5 and 2 are the thresholds used throughout; only the interval and the duration vary.
            measurement.CalculateResults (5, 2, iMinimumInterPeaksInterval, iMinimumPeakDuration);

            return measurement.Bursts;
        }

        // A subject of a trial at 10 frames per second
        private static NZCActSActivitySubject1 NewSubject ()
        {
            // A fresh trial per call restarts subject names and measurement IDs.
            NZCActSActivityTrial1 trial = new NZCActSActivityTrial1 ();
            trial.FrameRate = 10;

            return trial.AddSubjects (1, new List<Tuple<long, string>> ())[0];
        }

        // A white frame with black rectangles
        private static Bitmap Frame (int iWidth, int iHeight, params Rectangle[] arrDark)
        {
            // A new Bitmap of a given size is 32-bit ARGB; clearing it to white makes every pixel
            // that is not darkened identical from frame to frame.
            Bitmap bmpFrame = new Bitmap (iWidth, iHeight);
            using (Graphics g = Graphics.FromImage (bmpFrame))
            {
                g.Clear (Color.White);
                foreach (Rectangle rect in arrDark)
                {
                    // Black against white changes a pixel's grey value by the full 255.
                    g.FillRectangle (Brushes.Black, rect);
                }
            }

            return bmpFrame;
        }

        /// <summary>
        /// Events are recorded synchronously because EventMediator calls listeners inside Send.
        /// Hints are kept in parallel only when a list is given, so index i of both lists refers to
        /// the same event.
        /// </summary>
        private static List<ApplicationEvent> RecordEvents (List<object> lstHints, Action action)
        {
            List<ApplicationEvent> lstEvents = new List<ApplicationEvent> ();
            Action<ApplicationEvent, object> listener = (e, hint) =>
            {
                lstEvents.Add (e);
                if (lstHints != null)
                    lstHints.Add (hint);
            };

            EventMediator.EventSent += listener;
            try
            {
                action ();
            }
            finally
            {
                // Unsubscribes in finally, so a failing assertion inside the action does not leave
                // the listener collecting events of later tests.
                EventMediator.EventSent -= listener;
            }

            return lstEvents;
        }
    }
}
