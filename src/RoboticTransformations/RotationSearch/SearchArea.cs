/*
 * Holds the bounds and step of one angle's scan; the search loop walks up from Start by StepSize
 * and includes Stop.
 */
namespace LORREVEX.RoboticTransformations.RotationSearch
{
    public class SearchArea
    {
        public double Start { get; }
        public double Stop { get; }
        public double StepSize { get; }

        public SearchArea(double start, double stop, double stepSize)
        {
            Start = start;
            Stop = stop;
            StepSize = stepSize;
        }
    }
}
