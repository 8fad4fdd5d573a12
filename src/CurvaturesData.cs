/*
 * Serializable container of corners, each holding an entry value, opening and tightening flags and
 * a curvature series. Both constructors start with empty arrays, not null.
 */
namespace Codriver {
    public class CurvaturesData {
        public class CornerItem {
            public double Entry;
            public bool IsOpening;
            public bool IsTightening;
            public bool IsOpeningTightening;
            public bool IsGood;
            public double[] Curvatures;

            public CornerItem() {
                Curvatures = new double[0];
            }
        }

        public CornerItem[] Corners;

        public CurvaturesData() {
            Corners = new CornerItem[0];
        }
    }
}
