/*
 * Carries three angles A, B, C and the distance Epsilon of the best candidate so far. Epsilon
 * starts at Double.MaxValue, so the first finite distance always replaces it.
 */
using System;
using System.Linq;

namespace LORREVEX.RoboticTransformations.RotationSearch
{
    public class SearchResult
    {
        public double A { get; set; }
        public double B { get; set; }
        public double C { get; set; }
        public double Epsilon { get; set; }

        public SearchResult()
        {
            A = B = C = 0;
            Epsilon = Double.MaxValue;
        }

        public SearchResult(double a, double b, double c)
        {
            A = a;
            B = b;
            C = c;
            Epsilon = Double.MaxValue;
        }

        public double[] ToArray()
        {
            return new double[] { A, B, C };
        }

        /// <summary>
        /// Compares only the angles, not Epsilon, with an absolute tolerance per angle; a
        /// difference exactly equal to the tolerance still counts as equal.
        /// </summary>
        public bool IsEqual(SearchResult searchResult, double epsilon = 0.0001)
        {
            double[] angles = ToArray();
            double[] otherAngles = searchResult.ToArray();
            for (int i = 0; i < 3; i++)
            {
                if(Math.Abs(angles[i] - otherAngles[i]) > epsilon)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
