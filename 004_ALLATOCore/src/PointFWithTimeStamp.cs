/*
 * Pairs a PointF position P with an integer stamp T and an IsTimerStroke flag, which the
 * constructor defaults to false.
 */
using System.Drawing;
using ALLATO.Common;

namespace ALLATO.Core {
    public struct PointFWithTimeStamp {
        public PointF P;
        public int T;
        public bool IsTimerStroke;

        public PointFWithTimeStamp(PointF argP, int argT, bool argIsTimerStroke = false) {
            this.P = argP;
            this.T = argT;
            this.IsTimerStroke = argIsTimerStroke;
        }
    }
}
