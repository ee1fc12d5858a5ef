/*
 * Builds a textured terrain mesh from a square height map and draws it through OpenGL vertex and
 * index buffers. The constructor runs a fixed pipeline. Heights become a grid of vertices two
 * units apart, and each grid cell becomes two triangles in an index array. Per-vertex normals come
 * from neighbouring heights, and both arrays are uploaded once as static buffers. After that only
 * the buffer names and triCount are used: render binds them with a caller-supplied texture for
 * each draw, and destroy releases them. A current OpenGL context is needed from construction until
 * destroy.
 */
using OpenGL4NET;
using System;
using System.Runtime.InteropServices;

namespace PeltaNor {
    /// <summary>
    /// Trida reprezentujici zem nebo-li teren
    /// </summary>
    class Ground {
        
        /// <summary>
        /// reference na okno
        /// </summary>
        private Window window;

        /// <summary>
        /// Veci pro vykres pres VBO
        /// </summary>
        struct PositionNormalTexCoor {
            /// <summary>
            /// The render pointers assume this order with three-float vectors: position at byte 0,
            /// normal at 12, texture coordinates at 24.
            /// </summary>
            public Vector3 position, normal;
            public float texCoorX, texCoorY;
            public PositionNormalTexCoor(float x, float y, float z, float nx, float ny, float nz, float texCoorX, float texCoorY) {
                position = new Vector3(x, y, z);
                normal = new Vector3(nx, ny, nz);
                this.texCoorX = texCoorX;
                this.texCoorY = texCoorY;
            }
            /// <summary>
            /// Used as the stride between consecutive vertices, both for the upload size and in
            /// every pointer call in render.
            /// </summary>
            public static int SizeInBytes {
                get { return Marshal.SizeOf(typeof(PositionNormalTexCoor)); }
            }
        }

        /// <summary>
        /// OpenGL buffer names filled by prepareVBOIBO and used afterwards by render and destroy.
        /// </summary>
        private uint vboData;
        private uint iboData;

        /// <summary>
        /// Edge length of the square grid, taken from the number of height-map rows.
        /// </summary>
        uint size;
        private float[][] groundHeight;
        /// <summary>
        /// Number of entries in index, which is also the count handed to DrawElements.
        /// </summary>
        private int triCount;
        private PositionNormalTexCoor[] vertex;
        private uint[] index;

        /// <summary>
        /// Per-vertex texture coordinates, recomputed inside copyGroundsHeightToVertex and only
        /// meaningful during that loop.
        /// </summary>
        private float texX, texZ;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="groundHeight">vyskova mapa</param>
        public Ground(float[][] groundHeight) {
            // nastaveni
            this.groundHeight = groundHeight;
            // groundHeight must be non-null and square: size comes from the row count alone, yet
            // every row is read at columns 0 to size-1.
            size = (uint)groundHeight.Length;

            // vytvorim vertexy pro ukladani patch souboru
            vertex = new PositionNormalTexCoor[size * size];

            // kopirovat z souboru do vertexu
            copyGroundsHeightToVertex();

            // vytvorit indexovou mapu trojuhelniku
            createTriangleWeb();

            // spocitat normaly 
            spoctiNormaly();

            // napnout to do ibo a vbo
            prepareVBOIBO();
        }

        /// <summary>
        /// Kopirovani vysek z groundHeight do vertexu
        /// </summary>
        private void copyGroundsHeightToVertex() {

            for (int z = 0; z < size; z++) {
                // Texture coordinates run from 0 to (size-1)/size; with size 256 the last row gets
                // 255/256 ≈ 0.996.
                texZ = z / (float)size;		// prevod pro texturu
                for (int x = 0; x < size; x++) {
                    texX = x / (float)size;

                    // Vertices are stored row-major with z as the row, so grid point (x, z) sits
                    // at z*size + x. x and z are doubled, so neighbours are two world units apart
                    // while the height is used as is. Normals start at zero and are filled in
                    // later.
                    vertex[z * size + x] = new PositionNormalTexCoor(2 * x, groundHeight[z][x], 2 * z, 0, 0, 0, texX, texZ);
                }
            }
        }

        /// <summary>
        /// Vytvoreni web trojuhleniku
        /// </summary>
        private void createTriangleWeb() {
            // nastaveni poctu a dokazani
            triCount = 3 * ((int)size - 1) * ((int)size - 1) * 2;
            // Each of the (size-1)² cells contributes two triangles of three indices; a 4×4 grid
            // gives 3·3·3·2 = 54 entries, and a size of 1 gives an empty array.
            index = new uint[triCount];

            // link :)
            int k = 0;

            // i walks grid rows (z) and j walks columns (x); a cell's corners are i*size+j, the
            // point to its right, and the same pair one row further on.
            for (uint i = 0; i < (size - 1); i++) {
                for (uint j = 0; j < (size - 1); j++) {
                    // First triangle: top-left, bottom-left, top-right. For size 4 and the cell at
                    // i=0, j=0 this yields 0, 4, 1.
                    index[k++] = i * size + j;
                    index[k++] = (i + 1) * size + j;
                    index[k++] = (i * size) + j + 1;

                    // Second triangle shares the diagonal edge: top-right, bottom-left,
                    // bottom-right, giving 1, 4, 5 in the same example with the same winding.
                    index[k++] = (i * size) + j + 1;
                    index[k++] = (i + 1) * size + j;
                    index[k++] = (i + 1) * size + j + 1;
                }
            }
        }

        /// <summary>
        /// Spocitani normalu
        /// </summary>
        private void countNormals() {
            Vector3 v, v1, n;

            // spocitat normaly
            for (int i = 0; i < index.Length; i += 3) {
                v = vertex[index[i + 1]].position - vertex[index[i]].position;
                v1 = vertex[index[i + 2]].position - vertex[index[i]].position;
                n = Vector3.Cross(ref v, ref v1);
                n.Normalize();

                vertex[index[i]].normal = vertex[index[i]].normal + n;
                vertex[index[i + 1]].normal = vertex[index[i + 1]].normal + n;
                vertex[index[i + 2]].normal = vertex[index[i + 2]].normal + n;
            }

            // normalizace
            for (int i = 0; i < vertex.Length; i++) {
                vertex[i].normal.Normalize();
            }
        }

        /// <summary>
        /// Spocitani normalu v novej verzi :)
        /// </summary>
        private void spoctiNormaly() {
            // Per-vertex normals from the four axis neighbours: +z (v1), +x (v2), -z (v3), -x
            // (v4), each taken as an edge from the vertex itself. Heights come straight from
            // groundHeight with the same doubled x and z spacing as copyGroundsHeightToVertex, so
            // positions in the vertex array are not read.
            Vector3 v1, vBase, v2, v3, v4, v12, v23, v34, v41, vFinalNorm;

            // !az_do_konce!
            for (int j = 0; j < size; j++) {
                for (int i = 0; i < size; i++) {

                    // The vertex itself; every edge vector below starts here.
                    vBase = new Vector3(2 * i, groundHeight[j][i], 2 * j);

                    // nejsem hranicni vertex !#MOZNA#!
                    if (j != 0 && i != 0 && j != (size - 1) && i != (size - 1)) {

                        // On flat ground each cross product, e.g. (0,0,2)×(2,0,0), is (0,4,0); the
                        // sum (0,16,0) normalises to (0,1,0), pointing up.
                        v1 = new Vector3(2 * i, groundHeight[j + 1][i], 2 * (j + 1));
                        v2 = new Vector3(2 * (i + 1), groundHeight[j][i + 1], 2 * j);
                        v3 = new Vector3(2 * i, groundHeight[j - 1][i], 2 * (j - 1));
                        v4 = new Vector3(2 * (i - 1), groundHeight[j][i - 1], 2 * j);

                        // Edges from the centre to each neighbour, named by the neighbour they
                        // reach.
                        v12 = v1 - vBase;
                        v23 = v2 - vBase;
                        v34 = v3 - vBase;
                        v41 = v4 - vBase;

                        // Crossing each edge with the next one around the ring gives the normal of
                        // one quarter-face; summing before normalising weights each quarter by its
                        // area.
                        vFinalNorm = Vector3.Cross(ref v12, ref v23) + Vector3.Cross(ref v23, ref v34) + Vector3.Cross(ref v34, ref v41) + Vector3.Cross(ref v41, ref v12);
                        vFinalNorm.Normalize();
                        vertex[j * size + i].normal = new Vector3(vFinalNorm.x, vFinalNorm.y, vFinalNorm.z);

                        // Interior vertices are done; what follows handles the border, where at
                        // least one neighbour lies outside the grid.
                        continue;
                    }

                    // zaciname hranicnimi vertexy
                    if ((i > 0 && i < size - 1)) {      // kontrolujeme, jestli nasi x jsou mezi 0 a max.

                        // mame radek vertexu 0
                        if (j == 0) {

                            // The ring for the first row is +z, +x, -x, closing back on +z.
                            v1 = new Vector3(2 * i, groundHeight[j + 1][i], 2 * (j + 1));
                            v2 = new Vector3(2 * (i + 1), groundHeight[j][i + 1], 2 * j);
                            v4 = new Vector3(2 * (i - 1), groundHeight[j][i - 1], 2 * j);

                            v12 = v1 - vBase;
                            v23 = v2 - vBase;
                            v41 = v4 - vBase;

                            // Row 0 has no -z neighbour. On flat ground v23×v41 is zero, so the
                            // sum (0,8,0) still normalises to up.
                            vFinalNorm = Vector3.Cross(ref v12, ref v23) + Vector3.Cross(ref v23, ref v41) + Vector3.Cross(ref v41, ref v12);
                            vFinalNorm.Normalize();
                            vertex[j * size + i].normal = new Vector3(vFinalNorm.x, vFinalNorm.y, vFinalNorm.z);
                        }

                        // mame radek vertexu size-1
                        if (j == size - 1) {

                            // Last row: the +z neighbour is missing, so the ring is +x, -z, -x. On
                            // flat ground the first two crosses each give (0,4,0) and the last,
                            // between opposite edges, gives zero.
                            v2 = new Vector3(2 * (i + 1), groundHeight[j][i + 1], 2 * j);
                            v3 = new Vector3(2 * i, groundHeight[j - 1][i], 2 * (j - 1));
                            v4 = new Vector3(2 * (i - 1), groundHeight[j][i - 1], 2 * j);

                            v23 = v2 - vBase;
                            v34 = v3 - vBase;
                            v41 = v4 - vBase;

                            vFinalNorm = Vector3.Cross(ref v23, ref v34) + Vector3.Cross(ref v34, ref v41) + Vector3.Cross(ref v41, ref v23);
                            vFinalNorm.Normalize();
                            vertex[j * size + i].normal = new Vector3(vFinalNorm.x, vFinalNorm.y, vFinalNorm.z);
                        }

                        // Only first-row and last-row vertices reach this block, because interior
                        // vertices left the loop earlier.
                        continue;
                    }

                    // zaciname hranicnimi vertexy
                    if ((j > 0 && j < size - 1)) {      // kontrolujeme, jestli nasi z jsou mezi 0 a max.

                        // mame sloupec vertexu 0
                        if (i == 0) {

                            // First column: the -x neighbour is missing, so the ring is +z, +x,
                            // -z. On flat ground the crosses give (0,4,0), (0,4,0) and zero for
                            // the opposite pair, so the normal points up.
                            v1 = new Vector3(2 * i, groundHeight[j + 1][i], 2 * (j + 1));
                            v2 = new Vector3(2 * (i + 1), groundHeight[j][i + 1], 2 * j);
                            v3 = new Vector3(2 * i, groundHeight[j - 1][i], 2 * (j - 1));

                            v12 = v1 - vBase;
                            v23 = v2 - vBase;
                            v34 = v3 - vBase;

                            vFinalNorm = Vector3.Cross(ref v12, ref v23) + Vector3.Cross(ref v23, ref v34) + Vector3.Cross(ref v34, ref v12);
                            vFinalNorm.Normalize();
                            vertex[j * size + i].normal = new Vector3(vFinalNorm.x, vFinalNorm.y, vFinalNorm.z);
                        }

                        // mame sloupec vertexu size-1
                        if (i == size - 1) {

                            // Last column: the +x neighbour is missing, so the ring is +z, -z, -x.
                            v1 = new Vector3(2 * i, groundHeight[j + 1][i], 2 * (j + 1));
                            v3 = new Vector3(2 * i, groundHeight[j - 1][i], 2 * (j - 1));
                            v4 = new Vector3(2 * (i - 1), groundHeight[j][i - 1], 2 * j);

                            v12 = v1 - vBase;
                            v34 = v3 - vBase;
                            v41 = v4 - vBase;

                            // On flat ground v12×v34 is zero because the edges are opposite, and
                            // the other two crosses give (0,4,0) each.
                            vFinalNorm = Vector3.Cross(ref v12, ref v34) + Vector3.Cross(ref v34, ref v41) + Vector3.Cross(ref v41, ref v12);
                            vFinalNorm.Normalize();
                            vertex[j * size + i].normal = new Vector3(vFinalNorm.x, vFinalNorm.y, vFinalNorm.z);
                        }
                        // Only the four grid corners fall past this point, and they get a zero
                        // normal.
                        continue;
                    }

                    // jsme v nejhranicnejchnejsich pixelech :P
                    vertex[j * size + i].normal = new Vector3(0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Vylozeni do vbo a ibo
        /// </summary>
        private void prepareVBOIBO() {
            // zalozeni vbo
            vboData = gl.GenBuffer();
            // The VBO is bound only for the upload and unbound straight after, so later code
            // starts from buffer 0.
            gl.BindBuffer(gl.ARRAY_BUFFER, vboData);

            // kopirovani vertexu
            gl.BufferData(gl.ARRAY_BUFFER, vertex.Length * PositionNormalTexCoor.SizeInBytes, vertex, gl.STATIC_DRAW);
            gl.BindBuffer(gl.ARRAY_BUFFER, 0);

            // zalozeni iba data
            iboData = gl.GenBuffer();
            gl.BindBuffer(gl.ELEMENT_ARRAY_BUFFER, iboData);
            // Indices are uint, so the byte size is the entry count times 4, matching UNSIGNED_INT
            // in render.
            gl.BufferData(gl.ELEMENT_ARRAY_BUFFER, index.Length * 4, index, gl.STATIC_DRAW);
            gl.BindBuffer(gl.ELEMENT_ARRAY_BUFFER, 0);

            // odbindovani zdroje vbo
            gl.BindBuffer(gl.ARRAY_BUFFER, 0);
        }

        /// <summary>
        /// Vykresleni terenu
        /// </summary>
        public void render(uint texture) {

            // MODULATE multiplies the texture colour by the incoming fragment colour, so lighting
            // still shades the textured terrain.
            gl.ActiveTexture(gl.TEXTURE0);
            gl.Enable(gl.TEXTURE_2D);
            gl.BindTexture(gl.TEXTURE_2D, texture);
            gl.TexEnvf(gl.TEXTURE_ENV, gl.TEXTURE_ENV_MODE, gl.MODULATE);

            // bind a ibo
            gl.BindBuffer(gl.ARRAY_BUFFER, vboData);
            gl.BindBuffer(gl.ELEMENT_ARRAY_BUFFER, iboData);

            // VBO
            gl.ClientActiveTexture(gl.TEXTURE0);
            gl.EnableClientState(gl.TEXTURE_COORD_ARRAY);
            // Offsets 24, 12 and 0, with the struct size as stride, pick each attribute out of the
            // interleaved vertex.
            gl.TexCoordPointer(2, gl.FLOAT, PositionNormalTexCoor.SizeInBytes, (IntPtr)24);
            gl.EnableClientState(gl.NORMAL_ARRAY);
            gl.NormalPointer(gl.FLOAT, PositionNormalTexCoor.SizeInBytes, (IntPtr)12);
            gl.EnableClientState(gl.VERTEX_ARRAY);
            gl.VertexPointer(3, gl.FLOAT, PositionNormalTexCoor.SizeInBytes, (IntPtr)0);

            // vykresleni
            gl.DrawElements(gl.TRIANGLES, triCount, gl.UNSIGNED_INT, (IntPtr)0);

            // zavreni a odbindovani
            gl.DisableClientState(gl.VERTEX_ARRAY);
            gl.DisableClientState(gl.NORMAL_ARRAY);
            gl.DisableClientState(gl.TEXTURE_COORD_ARRAY);

            // Bindings and client states are reset so later drawing from client memory is not read
            // from this VBO, and texturing is turned off for the next draw.
            gl.BindBuffer(gl.ARRAY_BUFFER, 0);
            gl.BindBuffer(gl.ELEMENT_ARRAY_BUFFER, 0);
            gl.BindTexture(gl.TEXTURE_2D, 0);

            // vypnuti textur
            gl.ActiveTexture(gl.TEXTURE0);
            gl.Disable(gl.TEXTURE_2D);

            gl.BindTexture(gl.TEXTURE_2D, 0);
        }

        /// <summary>
        /// Smazani terenu
        /// </summary>
        public void destroy() {
            // Releases the GPU buffers; after this the stored names no longer refer to live
            // buffers, so render has nothing valid to draw.
            gl.DeleteBuffer(vboData);
            gl.DeleteBuffer(iboData);
        }
    }
}
