/*
 * Wraps an IC_CorrespondencePoint holding an id and an x,y position, and raises PropertyChanged
 * only when one of these actually changes. CorrespondingPointCollection listens to that event to
 * follow id changes and to forward edits. ToIC_CorrespondingPoint hands back the wrapped value for
 * the ImgCore side.
 */
using System.ComponentModel;
using System.Drawing;

namespace ALLATO.Core.Correspondence
{
    public class CorrespondingPoint
    {
        public const string CorrespondingPointPositionProperty = "CorrespondingPointPosition";
        public const string CorrespondingPointIdProperty = "CorrespondingPointId";
        #region Private members

        private ImgCore.IC_CorrespondencePoint correspondingPoint;

        #endregion //Private members

        #region properties

        public double X { get { return correspondingPoint.x; } }
        public double Y { get { return correspondingPoint.y; } }

        #endregion properties

        #region public methods

        /// <summary>
        /// Both coordinates are compared exactly and updated together, so one call raises a single
        /// position notification, and setting the same values raises none.
        /// </summary>
        public void SetPosition(double x, double y)
        {
            if (X != x || Y != y)
            {
                correspondingPoint.x = x;
                correspondingPoint.y = y;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(CorrespondingPointPositionProperty));
            }
        }

        public int Id 
        { 
            get { return correspondingPoint.id; }
            // Raises the id notification only on a real change; the collection reads it to move
            // its last-used id cursor.
            set 
            { 
                if(correspondingPoint.id != value)
                {
                    correspondingPoint.id = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs(CorrespondingPointIdProperty));
                }
            }
        }

        #endregion //public methods

        #region PropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructor

        public CorrespondingPoint(int id, double x, double y)
        {
            this.correspondingPoint.id = id;
            this.correspondingPoint.x = x;
            this.correspondingPoint.y = y;
        }

        /// <summary>
        /// The copy gets the same id and position, but subscribers to the source's PropertyChanged
        /// are not carried over.
        /// </summary>
        public CorrespondingPoint(CorrespondingPoint correspondingPoint)
            : this(correspondingPoint.Id, correspondingPoint.X, correspondingPoint.Y)
        { }

        #endregion Constructor

        public ImgCore.IC_CorrespondencePoint ToIC_CorrespondingPoint()
        {
            return correspondingPoint;
        }

        /// <summary>
        /// Narrows both doubles to float, so large or very precise coordinates can lose precision.
        /// </summary>
        public PointF ToPointF()
        {
            return new PointF((float)correspondingPoint.x, (float)correspondingPoint.y);
        }
    }
}
