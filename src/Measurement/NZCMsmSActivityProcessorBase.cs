/*
 * Reads the frames of a video once and converts each to grey values. Every measurement whose frame
 * range covers a frame gets one activity value for it: the mean grey change inside its shape since
 * the previous frame. The shape pixel indices are computed once, from the first frame's size, and
 * reading stops after the last StopFrame of all measurements. Then each measurement with a value
 * for every frame is marked Acquired and handed to the derived class's
 * CalculateResultsForMeasurement; the others are only logged.
 */
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Base.Service.DataClasses_1;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace Melbelor.ZAF.Measurement.Service
{
    /// <summary>
    /// Turns the frames of a video into one activity value a frame inside the shape of each measurement
    /// </summary>
    public abstract class NZCMsmSActivityProcessorBase
    {
        /// <summary>
        /// Called unconditionally for progress lines, so it must not be null.
        /// </summary>
        private DebugLogFunction m_dlf;

        public NZCMsmSActivityProcessorBase (DebugLogFunction dlf)
        {
            m_dlf = dlf;
        }

        /// <summary>
        /// Called only for measurements that got a value for every frame, after their status is set
        /// to Acquired.
        /// </summary>
        protected abstract void CalculateResultsForMeasurement (NZCBaseSActivityMeasurementBase1 measurement);

        /// <summary>
        /// Reads the frames once, in order, the first being frame 0
        /// </summary>
        public void ProcessMeasurements (IEnumerable<NZCBaseSActivityMeasurementBase1> measurements,
                                         IEnumerable<Bitmap> frames)
        {
            // Copied so the measurements are enumerated once and their positions match the shape
            // pixel lists built below.
            List<NZCBaseSActivityMeasurementBase1> lstMeasurements = measurements.ToList ();
            m_dlf ("Processing " + lstMeasurements.Count.ToString () + " measurement(s)");

            int iLastFrame = -1;
            foreach (NZCBaseSActivityMeasurementBase1 measurement in lstMeasurements)
            {
                // Clears the values of an earlier run so new values are not appended to them; for
                // the activity measurement base this needs the data to be loaded.
                measurement.ResetStateToNotAcquired ();
                // With no measurements, iLastFrame stays -1 and the loop below stops after reading
                // one frame.
                iLastFrame = Math.Max (iLastFrame, measurement.StopFrame);
            }

            // Go over the frames until the last one a measurement needs
            List<List<int>> lstShapePixels = null;
            double[] arrPreviousGreyValues = null;
            int iFrame = 0;
            foreach (Bitmap bmpFrame in frames)
            {
                // Grey values are computed for every frame, including those before a measurement's
                // StartFrame, because its first value is the change from the frame before: a
                // measurement starting at frame 1 compares frame 1 with frame 0.
                double[] arrGreyValues = GetGreyValues (bmpFrame);
                if (lstShapePixels == null)
                {
                    // Built once from the first frame's size, so every frame must have that size
                    // for the pixel indices to match.
                    lstShapePixels = lstMeasurements.Select (m => GetShapePixels (m, bmpFrame.Width, bmpFrame.Height)).ToList ();
                }

                for (int i = 0; i < lstMeasurements.Count; i++)
                {
                    // Both ends are inclusive, so a measurement gets one value per frame it
                    // covers.
                    if (iFrame >= lstMeasurements[i].StartFrame && iFrame <= lstMeasurements[i].StopFrame)
                    {
                        lstMeasurements[i].ActivityValues.Add (CalculateActivity (lstShapePixels[i], arrPreviousGreyValues, arrGreyValues));
                    }
                }

                arrPreviousGreyValues = arrGreyValues;
                iFrame++;
                // Stops once the last needed frame is in, so a lazy frame source loads no further
                // frames; at this point iFrame is the number of frames read.
                if (iFrame > iLastFrame)
                    break;
            }

            // Calculate the results of the measurements whose frames were all seen
            foreach (NZCBaseSActivityMeasurementBase1 measurement in lstMeasurements)
            {
                // The two are equal only if the video reached StopFrame: a measurement over frames
                // 0 to 9 on a six-frame video gets 6 of 10 values and stays NotAcquired.
                if (measurement.ActivityValues.Count == measurement.DurationInFrames)
                {
                    measurement.AcquisitionStatus = MeasurementAcquisitionStatus.Acquired;
                    CalculateResultsForMeasurement (measurement);
                    m_dlf ("Measurement " + measurement.Name + " acquired: " + measurement.ActivityValues.Count.ToString () + " activity values");
                }
                else
                {
                    m_dlf ("Measurement " + measurement.Name + " not acquired: it stops at frame " + measurement.StopFrame.ToString () +
                           ", the video has " + iFrame.ToString () + " frame(s)");
                }
            }
        }

        /// <summary>
        /// Mean absolute change of the grey values of the shape's pixels since the previous frame, in percent of 255
        /// </summary>
        private static double CalculateActivity (List<int> lstPixels, double[] arrPreviousGreyValues, double[] arrGreyValues)
        {
            // Frame 0 has no previous frame, so its activity is 0.
            if (arrPreviousGreyValues == null)
                return 0;

            double dSum = 0;
            foreach (int iPixel in lstPixels)
            {
                dSum += Math.Abs (arrGreyValues[iPixel] - arrPreviousGreyValues[iPixel]);
            }

            // Scales the mean change to percent of 255: 50 of 100 pixels going from 255 to 0 sum
            // to 12750, and 12750 / 100 / 255 * 100 gives 50. A shape with no pixels gives 0 / 0,
            // which is NaN.
            return dSum / lstPixels.Count / 255.0 * 100.0;
        }

        /// <summary>
        /// Grey value ((R + G + B) / 3) of each pixel, row by row
        /// </summary>
        private static double[] GetGreyValues (Bitmap bmpFrame)
        {
            Rectangle rectFrame = new Rectangle (0, 0, bmpFrame.Width, bmpFrame.Height);
            // Locking in Format32bppArgb converts any source format to one 32-bit ARGB int per
            // pixel, so the copy below can read ints whatever the file held.
            BitmapData bmpData = bmpFrame.LockBits (rectFrame, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            // A row occupies Stride bytes, which is Stride / 4 ints and may be more than the
            // width; the whole locked block is copied.
            int[] arrPixels = new int[bmpData.Stride / 4 * bmpData.Height];
            Marshal.Copy (bmpData.Scan0, arrPixels, 0, arrPixels.Length);
            // Unlocks right after the copy, since the rest works on the managed array only.
            bmpFrame.UnlockBits (bmpData);

            double[] arrGreyValues = new double[rectFrame.Width * rectFrame.Height];
            for (int y = 0; y < rectFrame.Height; y++)
            {
                for (int x = 0; x < rectFrame.Width; x++)
                {
                    // Rows are stepped by Stride / 4 in the source but by Width in the result,
                    // which drops any row padding.
                    Color color = Color.FromArgb (arrPixels[y * bmpData.Stride / 4 + x]);
                    // White gives 255, black 0 and pure red 85; the alpha byte is ignored.
                    arrGreyValues[y * rectFrame.Width + x] = (color.R + color.G + color.B) / 3.0;
                }
            }

            return arrGreyValues;
        }

        /// <summary>
        /// Indices of the frame's pixels whose centre lies inside the measurement's shape
        /// </summary>
        private static List<int> GetShapePixels (NZCBaseSMeasurementBase1 measurement, int iWidth, int iHeight)
        {
            List<int> lstPixels = new List<int> ();
            for (int y = 0; y < iHeight; y++)
            {
                for (int x = 0; x < iWidth; x++)
                {
                    // A pixel counts when its centre is inside: pixel 17 has its centre at 17.5.
                    if (IsInsideShape (measurement, x + 0.5, y + 0.5))
                    {
                        // Row-major indices in the frame's width, the same layout GetGreyValues
                        // uses.
                        lstPixels.Add (y * iWidth + x);
                    }
                }
            }

            return lstPixels;
        }

        private static bool IsInsideShape (NZCBaseSMeasurementBase1 measurement, double dX, double dY)
        {
            Rectangle rectBounds = measurement.ShapeBounds;
            switch (measurement.ShapeType)
            {
                case ShapeType.Rectangle:
                    // Left and top are inside, right and bottom outside, so bounds (17, 17, 3, 3)
                    // hold the pixels with centres 17.5 to 19.5, that is, columns and rows 17 to
                    // 19.
                    return dX >= rectBounds.Left && dX < rectBounds.Right && dY >= rectBounds.Top && dY < rectBounds.Bottom;
                case ShapeType.Ellipse:
                    // Maps the bounds onto a unit circle around their centre; a zero width or
                    // height makes the division give infinity or NaN, so no pixel is inside.
                    double dNormX = (dX - rectBounds.Left - rectBounds.Width / 2.0) / (rectBounds.Width / 2.0);
                    double dNormY = (dY - rectBounds.Top - rectBounds.Height / 2.0) / (rectBounds.Height / 2.0);
                    return dNormX * dNormX + dNormY * dNormY <= 1.0;
                default:
                    // Polygon: inside when a ray to the right crosses its edges an odd number of times
                    bool bInside = false;
                    List<Point> lstPoints = measurement.ShapePoints;
                    // j trails i, starting at the last point, so the last edge closes the polygon
                    // back to the first point; with no points the loop does not run and nothing is
                    // inside.
                    for (int i = 0, j = lstPoints.Count - 1; i < lstPoints.Count; j = i++)
                    {
                        // An edge counts when one end lies above the line at dY and the other does
                        // not, and the line meets the edge to the right of dX. Because dY is a
                        // pixel centre ending in .5 and the points are integers, dY never equals a
                        // vertex's Y, and a counted edge never has a zero denominator.
                        if ((lstPoints[i].Y > dY) != (lstPoints[j].Y > dY) &&
                            dX < lstPoints[j].X + (dY - lstPoints[j].Y) * (lstPoints[i].X - lstPoints[j].X) / (double)(lstPoints[i].Y - lstPoints[j].Y))
                        {
                            bInside = !bInside;
                        }
                    }

                    return bInside;
            }
        }
    }
}
