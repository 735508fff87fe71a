/*
 * Holds one camera, interval and totals triple that is set once by the constructor and read back
 * through getters.
 */
namespace PritaNix.Motion
{
        public class MotionStats
        {
            private readonly int camera;
            private readonly int interval;
            private readonly int totals;

            public MotionStats(int thecamera, int theinterval, int thetotals)
            {
                camera = thecamera;
                interval = theinterval;
                totals = thetotals;
            }
        
            public int Camera
            {
                get { return camera; }
            }
            public int Interval
            {
                get { return interval; }
            }
            public int Totals
            {
                get { return totals; }
            }

    /// <summary>
    /// Interval is left out of the text form: camera 2 with totals 15 prints "2, 15".
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0}, {1}", camera, totals);
    }
    }
}
