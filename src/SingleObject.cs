/*
 * Holds one mesh part of a loaded .obj model. The loader appends vertices and triangle indices,
 * createBuffers uploads both as static OpenGL buffers, and render draws them with one texture
 * modulated by the per-vertex colour. Calls must run in that order, and destroy releases the
 * buffers.
 */
using OpenGL4NET;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PeltaNor {
    /// <summary>
    /// Trida reprezentujici jeden objekt v obj formatu
    /// </summary>
    class SingleObject {

        struct PositionNormalColorTexCoor {
            /// <summary>
            /// Interleaved layout read by render, with three-float vectors: position at byte 0,
            /// normal at 12, colour at 24, texture coordinates at 36.
            /// </summary>
            public Vector3 position, normal, color;
            public float texCoorX, texCoorY;
            public PositionNormalColorTexCoor(float x, float y, float z, float nx, float ny, float nz, float r, float g, float b, float texCoorX, float texCoorY) {
                position = new Vector3(x, y, z);
                normal = new Vector3(nx, ny, nz);
                color = new Vector3(r, g, b);
                this.texCoorX = texCoorX;
                this.texCoorY = texCoorY;
            }
            public static int SizeInBytes {
                get { return Marshal.SizeOf(typeof(PositionNormalColorTexCoor)); }
            }
        }
        private uint vboData;
        private uint iboData;
        private List<PositionNormalColorTexCoor> listVertex;
        private PositionNormalColorTexCoor[] vertex;
        private List<uint> listIndex;
        private uint[] index;
        
        /// <summary>
        /// Scale applied in addVertex to positions only; normals keep their length.
        /// </summary>
        private float enlarge;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public SingleObject(float enlarge) {
            this.enlarge = enlarge;
            listVertex = new List<PositionNormalColorTexCoor>();
            listIndex = new List<uint>();
        }

        /// <summary>
        /// Pridani vertexu
        /// </summary>
        public void addVertex(float x, float y, float z, float nx, float ny, float nz, float r, float g, float b, float texCoorX, float texCoorY) {
            // With enlarge 2, (1, 0.5, 0) is stored as (2, 1, 0).
            listVertex.Add(new PositionNormalColorTexCoor(enlarge*x, enlarge*y, enlarge*z, nx, ny, nz, r, g, b, texCoorX, texCoorY));
        }

        /// <summary>
        /// Pridani polygonu
        /// </summary>
        public void addFace(uint p1, uint p2, uint p3) {
            // Indices refer to this object's own vertex order counting from 0, so vertices must be
            // added before the faces that use them.
            listIndex.Add(p1);
            listIndex.Add(p2);
            listIndex.Add(p3);
        }

        /// <summary>
        /// Vytvorit buffery
        /// </summary>
        public void createBuffers() {
            // prevedu vertex a index do pole
            vertex = listVertex.ToArray();
            // The lists are copied to arrays once; vertices or faces added afterwards are not
            // uploaded.
            index = listIndex.ToArray();

            // vbo buffer
            vboData = gl.GenBuffer();
            gl.BindBuffer(gl.ARRAY_BUFFER, vboData);
            gl.BufferData(gl.ARRAY_BUFFER, vertex.Length * PositionNormalColorTexCoor.SizeInBytes, vertex, gl.STATIC_DRAW);
            gl.BindBuffer(gl.ARRAY_BUFFER, 0);

            // ibo buffer
            iboData = gl.GenBuffer();
            gl.BindBuffer(gl.ELEMENT_ARRAY_BUFFER, iboData);
            // 4 bytes per uint index, matching UNSIGNED_INT in render.
            gl.BufferData(gl.ELEMENT_ARRAY_BUFFER, index.Length * 4, index, gl.STATIC_DRAW);
            gl.BindBuffer(gl.ELEMENT_ARRAY_BUFFER, 0);

            gl.BindBuffer(gl.ARRAY_BUFFER, 0);
        }   

        /// <summary>
        /// Vykresleni objektu
        /// </summary>
        public void render(uint texture) {
            gl.ActiveTexture(gl.TEXTURE0);
            gl.Enable(gl.TEXTURE_2D);
            gl.BindTexture(gl.TEXTURE_2D, texture);
            // The texture colour is multiplied by the vertex colour; materials with a loaded
            // texture use white, so the texture shows unchanged.
            gl.TexEnvf(gl.TEXTURE_ENV, gl.TEXTURE_ENV_MODE, gl.MODULATE);

            // nabindovani zdroju jako vbo a ibo
            gl.BindBuffer(gl.ARRAY_BUFFER, vboData);
            gl.BindBuffer(gl.ELEMENT_ARRAY_BUFFER, iboData);

            //VBO
            gl.ClientActiveTexture(gl.TEXTURE0);
            gl.EnableClientState(gl.TEXTURE_COORD_ARRAY);
            // The stride is the struct size, so each pointer steps from one interleaved vertex to
            // the next.
            gl.TexCoordPointer(2, gl.FLOAT, PositionNormalColorTexCoor.SizeInBytes, (IntPtr)36);
            gl.EnableClientState(gl.COLOR_ARRAY);
            gl.ColorPointer(3, gl.FLOAT, PositionNormalColorTexCoor.SizeInBytes, (IntPtr)24);
            gl.EnableClientState(gl.NORMAL_ARRAY);
            gl.NormalPointer(gl.FLOAT, PositionNormalColorTexCoor.SizeInBytes, (IntPtr)12);
            gl.EnableClientState(gl.VERTEX_ARRAY);
            gl.VertexPointer(3, gl.FLOAT, PositionNormalColorTexCoor.SizeInBytes, (IntPtr)0);

            // vykresleni
            gl.DrawElements(gl.TRIANGLES, index.Length, gl.UNSIGNED_INT, (IntPtr)0);

            // zavreni a odbindovani
            gl.DisableClientState(gl.VERTEX_ARRAY);
            gl.DisableClientState(gl.NORMAL_ARRAY);
            gl.DisableClientState(gl.COLOR_ARRAY);
            gl.DisableClientState(gl.TEXTURE_COORD_ARRAY);
            
            // Bindings are reset so later drawing from client memory is not read from these
            // buffers.
            gl.BindBuffer(gl.ARRAY_BUFFER, 0);
            gl.BindBuffer(gl.ELEMENT_ARRAY_BUFFER, 0);
            gl.BindTexture(gl.TEXTURE_2D, 0);

            // vypnuti textur
            gl.ActiveTexture(gl.TEXTURE0);
            gl.Disable(gl.TEXTURE_2D);

            gl.BindTexture(gl.TEXTURE_2D, 0);
        }

        /// <summary>
        /// Smazani buffery (vbo,ibo)
        /// </summary>
        public void destroy() {
            // Frees the GPU buffers; the vertex and index arrays stay in memory.
            gl.DeleteBuffer(vboData);
            gl.DeleteBuffer(iboData);
        }
    }
}
