/*
 * Finds rotation angles that aim a unit X vector from a vehicle position at a virtual image point,
 * using a coarse-to-fine grid search over two angles, and caches the last answer. GetAngles runs
 * five passes, and each pass narrows the window around the best B and C found so far. All passes
 * share one SearchResult whose Epsilon only shrinks. A stays at its default of zero throughout.
 */
using System.Linq;

namespace LORREVEX.RoboticTransformations.RotationSearch
{
    public class RotationSearch
    {
        private SearchResult lastSearchResult;
        private Point3D lastVehiclePosition;
        private Point3D lastVirtualImage;
        private string lastTool;

        public double[] GetAngles(Point3D vehiclePosition, Point3D virtualImage, string currentTool, out double smallestDistance)
        {
            // The cache is used only when the tool matches and both points equal the last ones.
            // The stored result already holds the shifted B, so it is returned as is.
            if (lastTool == currentTool && lastVehiclePosition != null && lastVirtualImage != null && vehiclePosition.IsEqual(lastVehiclePosition) && virtualImage.IsEqual(lastVirtualImage))
            {
                smallestDistance = lastSearchResult.Epsilon;
                return lastSearchResult.ToArray();
            }

            SearchResult searchResult = new SearchResult();
            // The first pass scans -90..90 in 5 degree steps, 37 values per angle. Later passes
            // narrow to ±5 at step 1, then ±1 at step 0.1, then ±0.1 at step 0.01, and finally B
            // ±0.1 and C ±0.01 at step 0.001.
            search(vehiclePosition, virtualImage, new SearchArea(-90, 90, 5), new SearchArea(-90, 90, 5), ref searchResult);
            search(vehiclePosition, virtualImage, new SearchArea(searchResult.B - 5, searchResult.B + 5, 1), new SearchArea(searchResult.C - 5, searchResult.C + 5, 1), ref searchResult);
            search(vehiclePosition, virtualImage, new SearchArea(searchResult.B - 1, searchResult.B + 1, 0.1), new SearchArea(searchResult.C - 1, searchResult.C + 1, 0.1), ref searchResult);
            search(vehiclePosition, virtualImage, new SearchArea(searchResult.B - 0.1, searchResult.B + 0.1, 0.01), new SearchArea(searchResult.C - 0.1, searchResult.C + 0.1, 0.01), ref searchResult);
            search(vehiclePosition, virtualImage, new SearchArea(searchResult.B - 0.1, searchResult.B + 0.1, 0.001), new SearchArea( searchResult.C - 0.01, searchResult.C + 0.01, 0.001), ref searchResult);
            // For example, a best B of 12 becomes -78 when the image lies at a smaller X than the
            // vehicle, and 102 otherwise.
            searchResult.B = virtualImage.X < vehiclePosition.X ? searchResult.B - 90 : searchResult.B + 90; //normalization problem because of throwng point into one global space
            lastSearchResult = searchResult;
            lastVehiclePosition = vehiclePosition.ClonePoint3D();
            lastVirtualImage = virtualImage.ClonePoint3D();
            smallestDistance = searchResult.Epsilon;
            lastTool = currentTool;
            return new double[] { searchResult.A, searchResult.B, searchResult.C };
        }

        private static void search(Point3D vehiclePosition, Point3D virtualImage, SearchArea bArea, SearchArea cArea, ref SearchResult searchResult)
        {
            for (double b = bArea.Start; b <= bArea.Stop; b += bArea.StepSize)
            {
                for (double c = cArea.Start; c <= cArea.Stop; c += cArea.StepSize)
                {
                    Point3D result = new Point3D(1, 0, 0);
                    result = SystemTransformations.RotatePoint(result, searchResult.A, b, c);
                    Point3D newCameraPosition = Point3D.PointAddition(result, vehiclePosition);

                    VectorLine transformationVector = VectorLine.GetVectorLine(vehiclePosition, newCameraPosition);

                    // Distance is measured to the whole line, not a ray, so opposite aiming
                    // directions score the same.
                    double calcDistance = VectorOperations.CalculateSmallestDistance(virtualImage, transformationVector);


                    // Equal distances still replace the best, so ties go to the later candidate in
                    // loop order.
                    if (calcDistance > searchResult.Epsilon)
                    {
                        continue;
                    }


                    searchResult.Epsilon = calcDistance;
                    searchResult.B = b;
                    searchResult.C = c;
                }
            }
        }
    }
}
