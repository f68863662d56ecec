namespace IslandDefence
{
    /// <summary>
    /// Occupancy of the map's build cells: which cells hold a building. Cells are indexed x from 0
    /// to width - 1 and z from 0 to length - 1.
    /// </summary>
    public class BuildGrid
    {
        protected bool[,] occupied;

        public BuildGrid(int width, int length)
        {
            occupied = new bool[width, length];
        }

        /// <summary>
        /// Marks the width by length cells starting at (x, z) as taken; cells outside the grid are
        /// ignored.
        /// </summary>
        public void Place(int x, int z, int width, int length)
        {
            SetCells(x, z, width, length, true);
        }

        /// <summary>
        /// Frees the width by length cells starting at (x, z); cells outside the grid are ignored.
        /// </summary>
        public void Remove(int x, int z, int width, int length)
        {
            SetCells(x, z, width, length, false);
        }

        /// <summary>
        /// True when every cell of the width by length block starting at (x, z) is inside the
        /// grid and free.
        /// </summary>
        public bool CanPlace(int x, int z, int width, int length)
        {
            for (int cx = x; cx < x + width; cx++)
            {
                for (int cz = z; cz < z + length; cz++)
                {
                    if (!IsInside(cx, cz) || occupied[cx, cz])
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Frees every cell.
        /// </summary>
        public void Clear()
        {
            System.Array.Clear(occupied, 0, occupied.Length);
        }

        protected bool IsInside(int x, int z)
        {
            return x >= 0 && z >= 0 && x < occupied.GetLength(0) && z < occupied.GetLength(1);
        }

        protected void SetCells(int x, int z, int width, int length, bool value)
        {
            for (int cx = x; cx < x + width; cx++)
            {
                for (int cz = z; cz < z + length; cz++)
                {
                    if (IsInside(cx, cz))
                    {
                        occupied[cx, cz] = value;
                    }
                }
            }
        }
    }
}
