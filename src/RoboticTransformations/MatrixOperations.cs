/*
 * Builds the three axis rotation matrices, multiplies matrices of matching shape and inverts a 3×3
 * matrix. A point turns when its rotation matrix is multiplied onto it as a 3×1 column. The result
 * of Multiply depends on the order of its arguments.
 */
using System;

namespace LORREVEX.RoboticTransformations
{
    /// <summary>
    /// Matrices as double[rows, columns]; rotation angles in radians.
    /// </summary>
    public static class MatrixOperations
    {
        /// <summary>
        /// For example, at alpha = π/2, Multiply(R, column (0,1,0)) gives (0,0,1), so y turns
        /// toward z.
        /// </summary>
        public static double[,] GetRotationMatrixX(double alpha)
        {
            return new double[3, 3] { { 1, 0, 0 }, { 0, Math.Cos(alpha), -Math.Sin(alpha) }, { 0, Math.Sin(alpha), Math.Cos(alpha) } };
        }

        public static double[,] GetRotationMatrixY(double beta)
        {
            // Here the sine sits top-right, so at beta = π/2 the column (0,0,1) becomes (1,0,0).
            return new double[3, 3] { { Math.Cos(beta), 0, Math.Sin(beta) }, { 0, 1, 0 }, { -Math.Sin(beta), 0, Math.Cos(beta) } };
        }

        public static double[,] GetRotationMatrixZ(double gamma)
        {
            return new double[3, 3] { { Math.Cos(gamma), -Math.Sin(gamma), 0 }, { Math.Sin(gamma), Math.Cos(gamma), 0 }, { 0, 0, 1 } };
        }

        public static double[,] Multiply(double[,] a, double[,] b)
        {
            // Only the inner sizes must agree; a 2×3 times a 3×1 gives a 2×1.
            if (a.GetLength(1) != b.GetLength(0)) throw new ArgumentException("The columns of the first matrix must match the rows of the second.");
            // The new array starts at zero, so the += below sums the products directly.
            double[,] result = new double[a.GetLength(0), b.GetLength(1)];
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < b.GetLength(1); j++)
                    for (int k = 0; k < a.GetLength(1); k++)
                        result[i, j] += a[i, k] * b[k, j];
            return result;
        }

        /// <summary>
        /// The adjugate divided by the determinant.
        /// </summary>
        public static double[,] GetInverseThreeByThreeMatrix(double[,] m)
        {
            double det = m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1])
                - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0])
                + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
            // Only an exact zero is refused; a nearly singular matrix divides by a tiny det and
            // gives very large entries.
            if (det == 0) throw new ArgumentException("The matrix can't be inverted.");

            double[,] inverse = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // Cofactor of m[j, i], which transposes the cofactors into the adjugate.
                    int r1 = (j + 1) % 3, r2 = (j + 2) % 3, c1 = (i + 1) % 3, c2 = (i + 2) % 3;
                    // The cyclic indices give each cofactor its sign without a (−1)^(i+j) factor.
                    // For example, i=0, j=1 gives rows 2 and 0 and columns 1 and 2, so m21·m02 −
                    // m22·m01, the signed cofactor of m[1,0].
                    inverse[i, j] = (m[r1, c1] * m[r2, c2] - m[r1, c2] * m[r2, c1]) / det;
                }
            }
            return inverse;
        }
    }
}
