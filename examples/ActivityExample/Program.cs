/*
 * Drives activity processing end to end on a folder of PNG and BMP files, read one at a time as
 * the frames of a video. The arguments give the folder, the frame rate and up to four optional
 * settings. A trial with two subjects is built, each with one measurement over every frame: a
 * rectangle on the left half and an ellipse filling the right half. All measurements go through
 * the processor in one pass, and the per-measurement results and per-subject statistics are
 * printed. The measurement data is then saved to a temporary folder, loaded back and printed again
 * before the folder is deleted, and every application event sent meanwhile is printed as it
 * happens.
 */
using Melbelor.ZAF.Activity.Service;
using Melbelor.ZAF.Activity.Service.DataClasses_1;
using Melbelor.ZAF.Base.Service;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Melbelor.ZAF.Activity.Example
{
    /// <summary>
    /// Runs the Activity library on frames read from image files, which stand in for the video decoder
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Returns 1 after printing the usage when the arguments are rejected, and 0 after a full
        /// run. Numbers are parsed with the invariant culture, so decimals take a point, as in
        /// 12.5; text that does not parse makes Double.Parse or Int32.Parse throw a
        /// FormatException.
        /// </summary>
        public static int Main (string[] args)
        {
            List<string> lstFrameFiles = new List<string> ();
            // Accepts the folder and the frame rate plus at most four optional settings; any other
            // count, or a folder that does not exist, leaves the list empty.
            if (args.Length >= 2 && args.Length <= 6 && Directory.Exists (args[0]))
            {
                // The ordinal sort fixes the frame order by character codes, so frame10.png comes
                // before frame2.png, while zero-padded names such as frame002.png keep the numeric
                // order. Only .png and .bmp endings are taken, in any letter case.
                lstFrameFiles = Directory.GetFiles (args[0])
                    .Where (f => f.EndsWith (".png", StringComparison.OrdinalIgnoreCase) || f.EndsWith (".bmp", StringComparison.OrdinalIgnoreCase))
                    .OrderBy (f => f, StringComparer.Ordinal)
                    .ToList ();
            }

            // Covers both rejected arguments and a folder without any usable frame file.
            if (lstFrameFiles.Count == 0)
            {
                Console.Error.WriteLine ("usage: ActivityExample FRAMES_FOLDER FRAME_RATE [ONSET_THRESHOLD [OFFSET_THRESHOLD [MIN_INTER_PEAK_INTERVAL_MS [MIN_PEAK_DURATION_MS]]]]");
                return 1;
            }

            // Starts from the settings' defaults; each optional argument replaces one of them in
            // usage order, so a later setting can only be given together with all those before it.
            NZCActSActivitySettings1 settings = new NZCActSActivitySettings1 ();
            if (args.Length > 2)
                settings.ActivityOnsetThreshold = Double.Parse (args[2], CultureInfo.InvariantCulture);
            if (args.Length > 3)
                settings.ActivityOffsetThreshold = Double.Parse (args[3], CultureInfo.InvariantCulture);
            if (args.Length > 4)
                settings.MinimimumInterPeaksInterval = Int32.Parse (args[4], CultureInfo.InvariantCulture);
            if (args.Length > 5)
                settings.MinimumPeakDuration = Int32.Parse (args[5], CultureInfo.InvariantCulture);

            // EventMediator calls listeners directly inside Send, so each event line is printed at
            // the moment the trial or a subject sends it, between the other output.
            EventMediator.EventSent += (applicationEvent, hint) => Console.WriteLine ("Event: " + applicationEvent.ToString ());

            NZCActSActivityTrial1 trial = new NZCActSActivityTrial1 ();
            // The measurements read this rate through their subject whenever they convert frames
            // to time; for example, 25 frames per second gives FrameDurationInMilliseconds 1000 /
            // 25 = 40.
            trial.FrameRate = Double.Parse (args[1], CultureInfo.InvariantCulture);
            // Adds two subjects and pairs variable ID 1 with the value "example"; the returned
            // list is indexed below to give each subject its shape.
            List<NZCActSActivitySubject1> lstSubjects = trial.AddSubjects (2, new List<Tuple<long, string>> { Tuple.Create (1L, "example") });

            // A rectangle over the left half of the frame, an ellipse in the right half
            using (Bitmap bmpFirst = new Bitmap (lstFrameFiles[0]))
            {
                // The left rectangle takes Width / 2 columns and the right one the rest, so an odd
                // width loses no column: a width of 641 gives 320 columns from 0 and 321 columns
                // from 320.
                Rectangle rectLeft = new Rectangle (0, 0, bmpFirst.Width / 2, bmpFirst.Height);
                Rectangle rectRight = new Rectangle (bmpFirst.Width / 2, 0, bmpFirst.Width - bmpFirst.Width / 2, bmpFirst.Height);
                List<Point> lstNoPoints = new List<Point> ();
                // Each measurement covers frame 0 through the last frame file, and the shape
                // points stay empty because only polygons read them. The thumbnail is a new bitmap
                // cut from the first frame at the shape's bounds, so it stays usable after
                // bmpFirst is disposed at the end of the using block.
                lstSubjects[0].AddMeasurement (0, lstFrameFiles.Count - 1, ShapeType.Rectangle, lstNoPoints.AsReadOnly (), rectLeft, bmpFirst.Clone (rectLeft, bmpFirst.PixelFormat));
                lstSubjects[1].AddMeasurement (0, lstFrameFiles.Count - 1, ShapeType.Ellipse, lstNoPoints.AsReadOnly (), rectRight, bmpFirst.Clone (rectRight, bmpFirst.PixelFormat));
            }

            // Console.WriteLine fits the DebugLogFunction delegate, so the processor's progress
            // lines go to standard output.
            NZCActSActivityMeasurementProcessor processor = new NZCActSActivityMeasurementProcessor (settings, Console.WriteLine);
            // The measurements of both subjects are flattened into one sequence so the frames are
            // read in a single pass; LoadFrames opens each file only when the processor asks for
            // the next frame.
            processor.ProcessMeasurements (trial.Subjects.SelectMany (s => s.Measurements), LoadFrames (lstFrameFiles));

            foreach (NZCActSActivitySubject1 subject in trial.Subjects)
            {
                foreach (NZCActSActivityMeasurement1 measurement in subject.Measurements)
                {
                    // A measurement whose frames were not all seen is expected to stay
                    // NotAcquired, as the test of a too long measurement in this document checks.
                    Console.WriteLine (subject.Name + " " + measurement.Name + " (" + measurement.ShapeType.ToString () + "): " + measurement.AcquisitionStatus.ToString ());
                    Console.WriteLine ("  Bursts (start frame, frames): " + FormatBursts (measurement.Bursts));
                    // Format turns a NaN result into the text NaN.
                    Console.WriteLine ("  Burst count: " + measurement.BurstCount.ToString () + ", per minute: " + Format (measurement.BurstCountPerMinute));
                    Console.WriteLine ("  Burst activity: " + Format (measurement.BurstActivityPercentage) + " %, inactivity: " + Format (measurement.InactivityPercentage) + " %");
                    Console.WriteLine ("  Total burst duration: " + Format (measurement.TotalBurstDurationInSeconds) + " s, mean: " + Format (measurement.MeanBurstDurationInSeconds) +
                                       " s, total inactivity: " + Format (measurement.TotalInactivityDurationInSeconds) + " s");
                }

                // Per the statistics test in this document, measurements that were not acquired
                // are left out of these statistics.
                Console.WriteLine (subject.Name + " statistics (count, mean, standard deviation, minimum, maximum):");
                PrintStatistics ("Burst count", subject.BurstCount);
                PrintStatistics ("Burst count per minute", subject.BurstCountPerMinute);
                PrintStatistics ("Burst activity %", subject.BurstActivityPercentage);
                PrintStatistics ("Inactivity %", subject.InactivityPercentage);
                PrintStatistics ("Total burst duration s", subject.TotalBurstDurationInSeconds);
                PrintStatistics ("Mean burst duration s", subject.MeanBurstDurationInSeconds);
                PrintStatistics ("Total inactivity duration s", subject.TotalInactivityDurationInSeconds);
            }

            // Save the measurement data into a new temporary folder and load it back
            string strDataFolder = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ());
            // A random file name under the temporary path gives a fresh folder, which the finally
            // block below removes together with everything saved in it.
            Directory.CreateDirectory (strDataFolder);
            try
            {
                // Both calls report success as a bool, printed as True or False; the tests in this
                // document expect the load to return False when there is no data file or when it
                // holds an unexpected type.
                Console.WriteLine ("Saved to " + strDataFolder + ": " + trial.SaveMeasurementData (strDataFolder).ToString ());
                Console.WriteLine ("Loaded: " + trial.LoadMeasurementData (strDataFolder).ToString ());
                // Printing the bursts again shows whether the loaded data gives the same bursts as
                // the processed data printed above.
                foreach (NZCActSActivitySubject1 subject in trial.Subjects)
                {
                    foreach (NZCActSActivityMeasurement1 measurement in subject.Measurements)
                    {
                        Console.WriteLine (subject.Name + " " + measurement.Name + " bursts as loaded: " + FormatBursts (measurement.Bursts));
                    }
                }
            }
            finally
            {
                // Runs even when saving or loading throws, and the recursive flag removes the
                // saved files together with the folder.
                Directory.Delete (strDataFolder, true);
            }

            return 0;
        }

        // Each frame is read when the processor asks for it
        private static IEnumerable<Bitmap> LoadFrames (List<string> lstFrameFiles)
        {
            // Iterates lazily: a file is opened only when the consumer moves on to the next frame,
            // so at most one frame bitmap is alive at a time.
            foreach (string strFrameFile in lstFrameFiles)
            {
                using (Bitmap bmpFrame = new Bitmap (strFrameFile))
                {
                    // The bitmap is disposed when the consumer asks for the next frame or stops
                    // early, for example when the processor breaks after the last needed frame, so
                    // it must not be kept past its own iteration.
                    yield return bmpFrame;
                }
            }
        }

        private static string FormatBursts (List<Tuple<long, long>> lstBursts)
        {
            // Writes each burst as (start frame, length in frames), separated by spaces; an empty
            // list gives an empty string.
            return String.Join (" ", lstBursts.Select (b => "(" + b.Item1.ToString () + ", " + b.Item2.ToString () + ")"));
        }

        private static string Format (double dValue)
        {
            // Gives up to three decimals without trailing zeros, using the invariant decimal
            // point: 1/6 gives 0.167 and 240.0 gives 240.
            return dValue.ToString ("0.###", CultureInfo.InvariantCulture);
        }

        private static void PrintStatistics (string strName, NZCBaseSSimpleStatistics stat)
        {
            // Prints count, mean, standard deviation, minimum and maximum in that order; the
            // statistics give NaN where too few values are present, and Format prints those as
            // NaN.
            Console.WriteLine ("  " + strName + ": " + stat.Count.ToString () + ", " + Format (stat.Mean) + ", " + Format (stat.StandardDeviation) + ", " +
                               Format (stat.Minimum) + ", " + Format (stat.Maximum));
        }
    }
}
