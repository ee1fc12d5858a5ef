using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using OpenGL4NET;

namespace PeltaNor
{
    /**
     * Planeta - texturovany kruhovy disk.
     */
    internal class Planet
    {

        //--------------------------------------------------------------------------
        // Konstanty.
        //--------------------------------------------------------------------------
        
        
        
        /**
         * Definice vlastnosti pro zubek - vrchol - s pozic, normlou a textur.
         */
        [StructLayout(LayoutKind.Sequential)]
        struct PositionNormalTexCoor
        {
            public Vector3 position;
            public Vector3 normal;
            public float texCoorX, texCoorY;

            public PositionNormalTexCoor(float x, float y, float z, float nx, float ny, float nz, 
                                        float texCoorX, float texCoorY){
                position = new Vector3(x, y, z);
                normal = new Vector3(nx, ny, nz);
                this.texCoorX = texCoorX;
                this.texCoorY = texCoorY;
            }

            public static int SizeInBytes { get { return Marshal.SizeOf(typeof(PositionNormalTexCoor)); } }
        }
        
        /**
         * Polomr kruhov desky planety.
         */
        private float radius;

        /**
         * Pocet dilku kruhu.
         */
        private int divisions = 32;

        
        /**
         * VBO data.
         */
        private uint vboData;
        /**
         * IBO data.
         */
        private uint iboData;
        /**
         * Poet trojhelnk.
         */
        private int triCount;

        /**
         * Zubky - vrcholy.
         */
        private PositionNormalTexCoor[] vertex;
        /**
         * Indexy vrcholu trojuhelniku.
         */
        private uint[] index;



        /**
         * Actu pozice zubku na osy X.
         */
        private float posX;
        /**
         * Actu pozice zubku na osy Y.
         */
        private float posY;


        //--------------------------------------------------------------------------
        // Metody.
        //-------------------------------------------------------------------------- 

        /**
         * Konstruktor.
         */
        public Planet(float radius)
        {
            // Inicializace data.
            this.radius = radius;
            // Holds one vertex per division plus the center vertex stored last.
            vertex = new PositionNormalTexCoor[divisions + 1];

            createCyrcle();
            prepareVBOIBO();
        }

        /**
         * Metoda, kter vypotvat pohyb zubk a nastav  do pslunho pole.
         */
        private void createCyrcle()
        {
            // Kruh je deovno na 4 tvrtiny.
            double phi = ((360.0 / divisions) * Math.PI / 180);

            // Vpotu pozic zubk a vloen do pslunho pole.
            for (int i = 0; i < (divisions / 4); ++i){
                // Pozice na kruznici.
                posX = (float)(radius * Math.Cos(i * phi));
                posY = (float)(radius * Math.Sin(i * phi));

                // PRVN PTINA:
                // Zubek s polohami, normlami a texturami.
                vertex[i] =  new PositionNormalTexCoor(posX, posY, 0.0f, 0.0f, 0.0f, 0.0f, (radius + posX) / (2 * radius), (radius + posY) / (2 * radius));
              
                
                // DRH PTINA:
                vertex[i + (divisions / 4)] = new PositionNormalTexCoor(-posY, posX, 0.0f, 0.0f, 0.0f, 0.0f,
                                                            (radius - posY) / (2 * radius), (radius + posX) / (2 * radius));

                // TET PTINA:
                vertex[i + (divisions / 2)] = new PositionNormalTexCoor(-posX, -posY, 0.0f, 0.0f, 0.0f, 0.0f,
                                                             (radius - posX) / (2 * radius), (radius - posY) / (2 * radius));

                // TVRT PTINA:
                vertex[i + (3 * divisions) / 4] = new PositionNormalTexCoor(posY, -posX, 0.0f, 0.0f, 0.0f, 0.0f,
                                                                 (radius + posY) / (2 * radius), (radius - posX) / (2 * radius));
            }

            // Uloen stedovho zubku na psluhm poli.
            vertex[vertex.Length - 1] = new PositionNormalTexCoor(0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.5f, 0.5f);

            // Vypot potu indexu.
            triCount = 3 * divisions;
            // Vekovho pole pro ukldn indexu trojhelnk.
            index = new uint[triCount];

            // Psluh indexace a vektor.
            int o = 0;
            for (uint i = 0; i < vertex.Length - 1; ++i) {
                index[o++] = i;
                // The last rim vertex links back to vertex 0 to close the fan.
                if (i != (vertex.Length - 2)) {
                    index[o++] = (i + 1);
                }
                else{
                    index[o++] = 0;
                }
                index[o++] = (uint)(vertex.Length - 1);
            }
        }

        /**
         * Velk/rmcov pole pro optimalizaci kreslen (zde zubky).
         */
        private void prepareVBOIBO()
        {
            // VBO data.
            vboData = gl.GenBuffer();
            gl.BindBuffer(gl.ARRAY_BUFFER, vboData);
            gl.BufferData(gl.ARRAY_BUFFER, vertex.Length * PositionNormalTexCoor.SizeInBytes, vertex, gl.STATIC_DRAW);
            gl.BindBuffer(gl.ARRAY_BUFFER, 0);

            // IBO data.
            iboData = gl.GenBuffer();
            gl.BindBuffer(gl.ELEMENT_ARRAY_BUFFER, iboData);
            // 4 bytes per index, matching the UNSIGNED_INT type used in DrawElements.
            gl.BufferData(gl.ELEMENT_ARRAY_BUFFER, index.Length * 4, index, gl.STATIC_DRAW);
            gl.BindBuffer(gl.ELEMENT_ARRAY_BUFFER, 0);

            // Vypnut pole.
            gl.BindBuffer(gl.ARRAY_BUFFER, 0);
        }

        /**
         * Vykreslen objektu.
         */
        public void render(uint texture)
        {
            // nastaven pouit texury
            gl.ActiveTexture(gl.TEXTURE0);
            gl.Enable(gl.TEXTURE_2D);
            gl.BindTexture(gl.TEXTURE_2D, texture);
            gl.TexEnvf(gl.TEXTURE_ENV, gl.TEXTURE_ENV_MODE, gl.MODULATE);

            // pouit VBO
            gl.BindBuffer(gl.ARRAY_BUFFER, vboData);
            // pouit IBO
            gl.BindBuffer(gl.ELEMENT_ARRAY_BUFFER, iboData);

            // texturovac koordinty: 2D, float, rozestup velikost vrcholu, Offset 24
            gl.ClientActiveTexture(gl.TEXTURE0);
            gl.EnableClientState(gl.TEXTURE_COORD_ARRAY);
            // Offsets 24, 12 and 0 must follow the field order of PositionNormalTexCoor.
            gl.TexCoordPointer(2, gl.FLOAT, PositionNormalTexCoor.SizeInBytes, (IntPtr)(6 * 4));

            // zapnut pole normlovch vektor, normly jsou float 3,
            // rozestup velikost vrcholu, Offset 12 bajt
            gl.EnableClientState(gl.NORMAL_ARRAY);
            gl.NormalPointer(gl.FLOAT, PositionNormalTexCoor.SizeInBytes, (IntPtr)(3 * 4));

            // zapnut pole vrchol, vrcholy jsou float 3,
            // rozestup velikost vrcholu, Offset 0 bajt
            gl.EnableClientState(gl.VERTEX_ARRAY);
            gl.VertexPointer(3, gl.FLOAT, PositionNormalTexCoor.SizeInBytes, (IntPtr)0);

            // vykreslen!
            gl.DrawElements(gl.TRIANGLES, triCount, gl.UNSIGNED_INT, (IntPtr)0);

            // vyanut pouitch polo
            gl.DisableClientState(gl.VERTEX_ARRAY);
            gl.DisableClientState(gl.NORMAL_ARRAY);
            gl.DisableClientState(gl.TEXTURE_COORD_ARRAY);

            // zruen 'redbook states'
            gl.BindBuffer(gl.ARRAY_BUFFER, 0);
            gl.BindBuffer(gl.ELEMENT_ARRAY_BUFFER, 0);
            gl.BindTexture(gl.TEXTURE_2D, 0);
            gl.ActiveTexture(gl.TEXTURE0);
            gl.Disable(gl.TEXTURE_2D);
            gl.BindTexture(gl.TEXTURE_2D, 0);
        }

        /**
         * Smaze vbo a ibo po prci.
         */
        public void destroy()
        {
            gl.DeleteBuffer(vboData);
            gl.DeleteBuffer(iboData);
        }
    }
}
