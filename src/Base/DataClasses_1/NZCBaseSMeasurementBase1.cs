/*
 * Holds what every measurement has: an ID, a name, an inclusive frame range, a shape given by its
 * type, polygon points and bounds, a thumbnail and an acquisition status. A new measurement starts
 * NotAcquired with no shape points. It keeps a reference to the subject it belongs to, through
 * which derived classes reach the trial.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Melbelor.ZAF.Base.Service.DataClasses_1
{
    [Serializable]
    public class NZCBaseSMeasurementBase1
    {
        /// <summary>
        /// Protected so derived measurements can read the trial's frame rate through the subject.
        /// </summary>
        protected NZCBaseSSubjectBase1 m_subject;
        private long m_lID;
        private string m_strName;
        /// <summary>
        /// StartFrame and StopFrame are both inclusive, counting frames from 0 in the order the
        /// processor reads them.
        /// </summary>
        private int m_iStartFrame;
        private int m_iStopFrame;
        private ShapeType m_eShapeType;
        /// <summary>
        /// Read only for polygon shapes; rectangles and ellipses use the bounds.
        /// </summary>
        private List<Point> m_lstShapePoints;
        /// <summary>
        /// For a rectangle this is the shape itself, with its right and bottom edges outside; for
        /// an ellipse it is the box the ellipse fills.
        /// </summary>
        private Rectangle m_rectShapeBounds;
        private Bitmap m_bmpThumbnail;
        private MeasurementAcquisitionStatus m_eAcquisitionStatus;

        public NZCBaseSMeasurementBase1 (long lID, NZCBaseSSubjectBase1 subject)
        {
            m_lID = lID;
            m_subject = subject;
            m_lstShapePoints = new List<Point> ();
            m_eAcquisitionStatus = MeasurementAcquisitionStatus.NotAcquired;
        }

        public long ID
        {
            get
            {
                return m_lID;
            }
        }

        public string Name
        {
            get
            {
                return m_strName;
            }
            set
            {
                m_strName = value;
            }
        }

        public int StartFrame
        {
            get
            {
                return m_iStartFrame;
            }
            set
            {
                m_iStartFrame = value;
            }
        }

        public int StopFrame
        {
            get
            {
                return m_iStopFrame;
            }
            set
            {
                m_iStopFrame = value;
            }
        }

        public ShapeType ShapeType
        {
            get
            {
                return m_eShapeType;
            }
            set
            {
                m_eShapeType = value;
            }
        }

        /// <summary>
        /// Has no setter, so callers change the points by filling the returned list.
        /// </summary>
        public List<Point> ShapePoints
        {
            get
            {
                return m_lstShapePoints;
            }
        }

        public Rectangle ShapeBounds
        {
            get
            {
                return m_rectShapeBounds;
            }
            set
            {
                m_rectShapeBounds = value;
            }
        }

        public Bitmap Thumbnail
        {
            get
            {
                return m_bmpThumbnail;
            }
            set
            {
                m_bmpThumbnail = value;
            }
        }

        public MeasurementAcquisitionStatus AcquisitionStatus
        {
            get
            {
                return m_eAcquisitionStatus;
            }
            set
            {
                m_eAcquisitionStatus = value;
            }
        }

        /// <summary>
        /// Derived classes extend this to drop their data and then call it.
        /// </summary>
        public virtual void ResetStateToNotAcquired ()
        {
            m_eAcquisitionStatus = MeasurementAcquisitionStatus.NotAcquired;
        }
    }
}
