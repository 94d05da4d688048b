using System.Collections.Generic;
using System.Drawing;

namespace UIUtilities.Editors.Models
{
    /// <summary>
    /// Compares signatures stroke by stroke and point by point.
    /// </summary>
    public class SignatureEqualityComparer : IEqualityComparer<List<List<PointF>>>
    {
        private SignatureEqualityComparer()
        {
        }

        public static SignatureEqualityComparer Instance { get; } = new SignatureEqualityComparer();

        public bool Equals(List<List<PointF>> x, List<List<PointF>> y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null || x.Count != y.Count)
                return false;

            for (var i = 0; i < x.Count; i++)
            {
                var lineX = x[i];
                var lineY = y[i];
                if (ReferenceEquals(lineX, lineY))
                    continue;
                if (lineX == null || lineY == null || lineX.Count != lineY.Count)
                    return false;

                for (var j = 0; j < lineX.Count; j++)
                {
                    if (!lineX[j].Equals(lineY[j]))
                        return false;
                }
            }

            return true;
        }

        public int GetHashCode(List<List<PointF>> lines)
        {
            if (lines == null)
                return 0;

            unchecked
            {
                var hash = 17;
                foreach (var line in lines)
                {
                    hash = hash * 31 + (line?.Count ?? -1);
                    if (line == null)
                        continue;
                    foreach (var point in line)
                        hash = hash * 31 + point.GetHashCode();
                }
                return hash;
            }
        }
    }
}
