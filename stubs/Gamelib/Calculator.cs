// Stand-in for the Gamelib engine layer's maths helpers, written from the calls in src/.
using System;
using Microsoft.Xna.Framework;

namespace Gamelib
{
    public static class Calculator
    {
        public const float TWOPI = MathHelper.TwoPi;

        /// <summary>
        /// Unit vector pointing at the given angle.
        /// </summary>
        public static Vector2 RadToV2(float pRadians)
        {
            return new Vector2((float)Math.Cos(pRadians), (float)Math.Sin(pRadians));
        }

        /// <summary>
        /// Row-major index of the cell under a position, in a grid of pColumns cells of pCellSize.
        /// </summary>
        public static int PosToIndex(Vector2 pPosition, int pColumns, int pCellSize = 32)
        {
            return (int)Math.Floor(pPosition.Y / pCellSize) * pColumns + (int)Math.Floor(pPosition.X / pCellSize);
        }

        /// <summary>
        /// Column and row of a row-major index.
        /// </summary>
        public static Vector2 IndexToPos(int pIndex, int pColumns)
        {
            return new Vector2(pIndex % pColumns, pIndex / pColumns);
        }
    }
}
