/*
 * Checks the mesh Ground builds from a 4 by 4 height grid indexed [z][x]: its index count, vertex
 * positions and normals, read through Scene's reflection helpers.
 */
using System;
using Xunit;

namespace PeltaNor.Tests
{
    public class GroundTests
    {
        private static float[][] Heights(Func<int, int, float> height)
        {
            float[][] heights = new float[4][];
            for (int z = 0; z < 4; z++)
            {
                heights[z] = new float[4];
                for (int x = 0; x < 4; x++)
                    heights[z][x] = height(x, z);
            }
            return heights;
        }

        [Fact]
        public void GridHasTwoTrianglesACellAndNormalsFromItsNeighbours()
        {
            Scene.MakeContext();
            Ground flat = new Ground(Heights((x, z) => 3f));

            // A 4 by 4 grid has 3 by 3 cells, each two triangles of three indices: 6 * 3 * 3 = 54.
            Assert.Equal(6 * 3 * 3, ((uint[])Scene.Get(flat, "index")).Length);
            Array vertices = (Array)Scene.Get(flat, "vertex");
            // Vertex z * 4 + x with x = 2, z = 1 stands at (4, 3, 2): x and z are twice the grid
            // index, y is the height.
            Scene.Equal(4f, 3f, 2f, Scene.Vec(vertices, 1 * 4 + 2, "position"));
            for (int z = 0; z < 4; z++)
            {
                for (int x = 0; x < 4; x++)
                {
                    // Only the four grid corners are expected to get a zero normal; the other edge
                    // vertices point straight up like the inner ones.
                    bool corner = (x == 0 || x == 3) && (z == 0 || z == 3);
                    Scene.Equal(0f, corner ? 0f : 1f, 0f, Scene.Vec(vertices, z * 4 + x, "normal"));
                }
            }

            // Rising 2 a step along x, on vertices 2 apart: a 45° slope, inside and on the edges.
            Array slope = (Array)Scene.Get(new Ground(Heights((x, z) => 2 * x)), "vertex");
            float half = (float)Math.Sqrt(0.5);
            foreach (int i in new[] { 1 * 4 + 1, 0 * 4 + 1, 3 * 4 + 2, 2 * 4 + 0, 1 * 4 + 3 })
                Scene.Equal(-half, half, 0f, Scene.Vec(slope, i, "normal"));
        }
    }
}
