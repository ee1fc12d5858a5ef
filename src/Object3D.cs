/*
 * Collects triangle-mesh vertices and indices in lists, then uploads them as static OpenGL vertex
 * and index buffers and draws them with fixed-function client-side arrays. The order of calls must
 * be addVertex and addFace, then createBuffers, then render as often as needed, and destroy last.
 * render reads index.Length, so calling it before createBuffers throws a NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenGL4NET;
using System.Runtime.InteropServices;

namespace PeltaNor
{
    class Object3D
    {
        /// <summary>
        /// OpenGL buffer names filled in by createBuffers; zero means no buffer has been generated
        /// yet.
        /// </summary>
        uint vboData = 0, iboData = 0;
        List<PositionNormalColorTexCoor> listVertex;
        PositionNormalColorTexCoor[] vertex;
        List<uint> listIndex;
        uint[] index;
        /// <summary>
        /// Integer factor applied to each coordinate in addVertex, e.g. enlarge 10 turns x = 0.5
        /// into 5.0.
        /// </summary>
        int enlarge;

        public Object3D(int enlarge)
        {
            this.enlarge = enlarge;
            listVertex = new List<PositionNormalColorTexCoor>();
            listIndex = new List<uint>();
        }

        /// <summary>
        /// Pack = 1 keeps the fields back to back, so position, normal, color and texture
        /// coordinates start at byte offsets 0, 12, 24 and 36. This assumes Vector3 holds three
        /// floats, which the pointer offsets in render rely on.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct PositionNormalColorTexCoor
        {
            public Vector3 position;
            public Vector3 normal;
            public Vector3 color;
            public float texCoorX;
            public float texCoorY;

            public PositionNormalColorTexCoor(float x, float y, float z, float nx, float ny, float nz, float r, float g, float b, float texCoorX, float texCoorY)
            {
                position = new Vector3(x, y, z);
                normal = new Vector3(nx, ny, nz);
                color = new Vector3(r, g, b);
                this.texCoorX = texCoorX;
                this.texCoorY = texCoorY;
            }

            /// <summary>
            /// Used as the stride for every attribute pointer and to size the vertex upload.
            /// </summary>
            public static int SizeInBytes
            {
                get { return Marshal.SizeOf(typeof(PositionNormalColorTexCoor)); }
            }
        }

        /// <summary>
        /// Normals and texture coordinates are stored as zero.
        /// </summary>
        public void addVertex(float x, float y, float z, float r, float g, float b)
        {
            listVertex.Add(new PositionNormalColorTexCoor(enlarge * x, enlarge * y, enlarge * z, 0, 0, 0, r, g, b, 0, 0));
        }

        /// <summary>
        /// The indices refer to vertices by the zero-based order in which addVertex added them, and
        /// they are not checked against the vertex count.
        /// </summary>
        public void addFace(uint p1, uint p2, uint p3)
        {
            listIndex.Add(p1);
            listIndex.Add(p2);
            listIndex.Add(p3);
        }

        public void createBuffers()
        {
            //vrcholy
            vertex = listVertex.ToArray();
            // The arrays are snapshots, so vertices or faces added after this call are not
            // uploaded.
            index = listIndex.ToArray();

            vboData = gl.GenBuffer();
            gl.BindBuffer(gl.ARRAY_BUFFER, vboData);
            // Upload vertex data.
            gl.BufferData(gl.ARRAY_BUFFER, (vertex.Length * PositionNormalColorTexCoor.SizeInBytes), vertex, gl.STATIC_DRAW);
            gl.BindBuffer(gl.ARRAY_BUFFER, 0);

            iboData = gl.GenBuffer();
            gl.BindBuffer(gl.ELEMENT_ARRAY_BUFFER, iboData);
            // Upload index data.
            gl.BufferData(gl.ELEMENT_ARRAY_BUFFER, (index.Length * sizeof(uint)), index, gl.STATIC_DRAW);
            gl.BindBuffer(gl.ELEMENT_ARRAY_BUFFER, 0);
            gl.BindBuffer(gl.ARRAY_BUFFER, 0);

        }

        public void render(Window window)
        {
            gl.ActiveTexture(gl.TEXTURE0);
            gl.Enable(gl.TEXTURE_2D);
            gl.BindTexture(gl.TEXTURE_2D, 0);
            gl.TexEnvf(gl.TEXTURE_ENV, gl.TEXTURE_ENV_MODE, gl.MODULATE);

            // ================ NORMAL RENDERING ================ 
            // Bind the buffer and the index buffer.
            gl.BindBuffer(gl.ARRAY_BUFFER, vboData);
            gl.BindBuffer(gl.ELEMENT_ARRAY_BUFFER, iboData);

            gl.ClientActiveTexture(gl.TEXTURE0);
            gl.EnableClientState(gl.TEXTURE_COORD_ARRAY);
            // Skips position, normal and color (three 12-byte Vector3 values) to reach the texture
            // coordinates at offset 36.
            gl.TexCoordPointer(2, gl.FLOAT, PositionNormalColorTexCoor.SizeInBytes, IntPtr.Zero + 4 * 3 + 4 * 3 + 4 * 3);

            gl.EnableClientState(gl.COLOR_ARRAY);
            gl.ColorPointer(3, gl.FLOAT, PositionNormalColorTexCoor.SizeInBytes, IntPtr.Zero + 4 * 3 + 4 * 3);

            gl.EnableClientState(gl.NORMAL_ARRAY);
            gl.NormalPointer(gl.FLOAT, PositionNormalColorTexCoor.SizeInBytes, IntPtr.Zero + 4 * 3);

            gl.EnableClientState(gl.VERTEX_ARRAY);
            gl.VertexPointer(3, gl.FLOAT, PositionNormalColorTexCoor.SizeInBytes, IntPtr.Zero);

            // The count is the number of indices, which is always a multiple of three because
            // addFace adds them in groups of three.
            gl.DrawElements(gl.TRIANGLES, index.Length, gl.UNSIGNED_INT, IntPtr.Zero);

            gl.DisableClientState(gl.VERTEX_ARRAY);
            gl.DisableClientState(gl.NORMAL_ARRAY);
            gl.DisableClientState(gl.COLOR_ARRAY);
            gl.DisableClientState(gl.TEXTURE_COORD_ARRAY);

            // Bind the 0 (null) index buffer (stops rendering from index buffers).
            gl.BindBuffer(gl.ARRAY_BUFFER, 0);
            // Unbinding both buffers keeps later client-array drawing from reading this object's
            // buffers.
            gl.BindBuffer(gl.ELEMENT_ARRAY_BUFFER, 0);

            //Texturing
            gl.BindTexture(gl.TEXTURE_2D, 0);
            gl.ActiveTexture(gl.TEXTURE0);
            gl.Disable(gl.TEXTURE_2D);
            gl.BindTexture(gl.TEXTURE_2D, 0);
        }

        /// <summary>
        /// The buffers can only be deleted while the context that created them is current.
        /// </summary>
        public void destroy()
        {
            gl.DeleteBuffer(vboData);
            gl.DeleteBuffer(iboData);
        }
    }
}
