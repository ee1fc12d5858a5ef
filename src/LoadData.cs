/*
 * Reads assets from disk and turns them into OpenGL-ready data: a byte height map becomes a float
 * grid, an image fills an existing texture name, and a Wavefront .obj file becomes an OBJObject of
 * per-object vertex and index buffers. The .obj parser walks the file line by line. It opens the
 * .mtl library named by mtllib and, at each usemtl, rescans that library for the named material to
 * set a diffuse colour or load a texture. Material state lives in static fields shared by
 * loadOBJFile and the .mtl helpers. An mtllib line must therefore come before the usemtl lines
 * that need it, and two loads must not overlap.
 */
using OpenGL4NET;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace PeltaNor {
    /// <summary>
    /// Trida nacitajici a vytvareji objekty z externich souborů (obj, jpg...) 
    /// </summary>
    class LoadData {

        /// <summary>
        /// Prace s .mtl souborem 
        /// </summary>
        private static FileStream fStreamMTL;
        /// <summary>
        /// Reader over the currently open .mtl file, or null when none is open; setMaterial does
        /// nothing while it is null.
        /// </summary>
        private static StreamReader srMTL;
        /// <summary>
        /// Colour stamped onto every vertex added by face lines; set at each usemtl and possibly
        /// replaced from the .mtl block.
        /// </summary>
        private static Vector3 diffuseColor;
        /// <summary>
        /// Texture name per SingleObject, kept parallel to the objects list: each new object
        /// appends 0 and setMaterial overwrites the last entry.
        /// </summary>
        private static List<uint> tex;

        /// <summary>
        /// Nacteni mapy vysek "mraku" (datovy soubor vzat ze hry Optical Stunt Copters) 
        /// </summary>
        /// <param name="fileName">nazev souboru</param>
        /// <param name="groundSize">velikost zeme</param>
        /// <returns>tabulka 2D pro zem</returns>
        public static float[][] loadGroundHeight(string fileName, int groundSize) {
            Console.WriteLine("-=- Nacitani vyskove mapy \"" + fileName + "\" -=-");

            if (!File.Exists(fileName)) {
                Console.WriteLine("!!! Nelze nalezt vyskovou mapu povrchu !!!\n" +
                    "!!! Program bude ukoncen !!!");
                return null;
            }

            // nacteni souboru
            BinaryReader br = new BinaryReader(File.Open(fileName, FileMode.Open));
            // The try/finally closes the reader, and with it the file, on every return path.
            try {
                // definice pole
                float[][] groundHeight = new float[groundSize][];

                // nacteni jednoltivych hodnot
                for (int i = 0; i < groundSize; i++) {

                    groundHeight[i] = new float[groundSize];
                    for (int j = 0; j < groundSize; j++) {
                        // Bytes are read row by row, groundSize per row, each divided by 10, so
                        // heights range from 0 to 25.5; byte 200 gives 20.0. Bytes after
                        // groundSize² are ignored.
                        groundHeight[i][j] = br.ReadByte() / 10f;
                    }

                }
                
                // vraceni tabulky
                return groundHeight;

            }
            catch (EndOfStreamException) {
                // A file shorter than groundSize² bytes ends reading early and returns null, the
                // same as a missing file, so callers must check before building a Ground.
                Console.WriteLine("!!! Nastala chyba pri cteni mapy povrchu !!!\n" +
                    "!!! Program bude ukoncen !!!");
                return null;
            }
            finally {
                br.Close();
            }
        }

        /// <summary>
        /// Nacteni textury
        /// </summary>
        /// <param name="textures">pole s ID texurami</param>
        /// <param name="position">pozice v poli s textuami</param>
        /// <param name="texturesName">nazev textury</param>
        /// <returns>true/false</returns>
        public static bool loadTexture(uint[] textures, int position, string texturesName) {
            Console.WriteLine("-=- Nacitani textury \"" + texturesName + "\" -=-");

            if (!File.Exists(texturesName)) {
                Console.WriteLine("!!! Nelze nalezt zadanou texturu !!!");
                return false;
            }

            //nacteni textury a prevraceni na spravnou stranu
            Bitmap bitmapa = new Bitmap(texturesName);
            // Rotate180FlipX amounts to a vertical flip, putting the bottom image row first, as
            // OpenGL expects for texture row 0.
            bitmapa.RotateFlip(RotateFlipType.Rotate180FlipX);

            // vytvoreni ctverce pro ulozeni textury
            Rectangle rect = new Rectangle(0, 0, bitmapa.Width, bitmapa.Height);
            // Format24bppRgb stores each pixel as blue, green, red bytes, which is why the upload
            // uses BGR_EXT. Its rows are padded to four bytes, matching OpenGL's default unpack
            // alignment.
            BitmapData bitmapove_data = bitmapa.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            // ziskani adresu textur, -=CO=-!
            gl.BindTexture(gl.TEXTURE_2D, textures[position]);
            gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_MAG_FILTER, gl.LINEAR);
            // Linear minification without mipmaps keeps a single-level texture complete.
            gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_MIN_FILTER, gl.LINEAR);

            gl.TexImage2D(gl.TEXTURE_2D, 0, gl.RGB, bitmapa.Width, bitmapa.Height, 0, gl.BGR_EXT, gl.UNSIGNED_BYTE, bitmapove_data.Scan0);

            // TexImage2D has copied the pixels, so the bitmap can be unlocked and released right
            // away.
            gl.BindTexture(gl.TEXTURE_2D, 0);
            bitmapa.UnlockBits(bitmapove_data);
            bitmapa.Dispose();

            // false is returned only when the file does not exist.
            return true;
        }

        /// <summary>
        /// Nacteni objektu z obj formatu
        /// </summary>
        /// <param name="fileName">nazev obj souboru, ze ktereho se bude nacitat</param>
        /// <param name="enlarge">parametr urcujici zvetseni urciteho objektu</param>
        /// <param name="textures">pole s textury</param>
        /// <returns></returns>
        public static OBJObject loadOBJFile(string fileName, float enlarge, uint[] textures) {
            Console.WriteLine("-=- Nacitani obj souboru \"" + fileName + "\" -=-");

            if (!File.Exists(fileName)) {
                Console.WriteLine("!!! Nelze nalez zadany obj soubor " + fileName + " !!!");
                return null;
            }

            // otevreni obj souboru
            FileStream fStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            StreamReader sr = new StreamReader(fStream, System.Text.Encoding.UTF8, true);

            // obj objekt
            List<SingleObject> objects = new List<SingleObject>();
            // textury pro jednotlive objekty
            tex = new List<uint>();

            // info list (nacitani .obj)
            List<Vector3> vertexOBJ = new List<Vector3>();
            // Normals and texture coordinates are gathered for the whole file and addressed by
            // file-wide indices, while vertexOBJ restarts at each "o" line.
            List<Vector3> vertexN = new List<Vector3>();
            List<Vector3> vertexTex = new List<Vector3>();

            // -1 means no object exists yet; otherwise this indexes both objects and the current
            // entry of tex.
            int objectID = -1;
            int numberOfVertex = 0;
            int numberOfVertexN = 0;
            int numberOfTex = 0;

            // info pro jednotlive objekty
            int i_numberOfVertex = 0;
            // The number of "v" lines read before the current object began; subtracting it turns a
            // file-wide vertex index into an index into vertexOBJ. i_numberOfVertex above is the
            // count of vertices already added to the current object, which is the first index of
            // the next face.
            int i_numberOfNonOptimalVertex = 0;
            // Counts the triangles produced, for the summary printed at the end.
            int numberFaces = 0;

            Random rnd = new Random();

            // definice promene
            string line;
            string[] stringSplitter;
            string[] stringSplitterForDouble;
            Vector3 v, n, t;
            int[][] face;
            // !line!
            while (sr.Peek() > -1) {

                line = sr.ReadLine();
                line = line.Replace("  ", " ");
                string lineForDouble = line.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

                // Keywords are read from the original line; numbers are read from the
                // separator-adjusted copy.
                stringSplitter = line.Split(' ');
                stringSplitterForDouble = lineForDouble.Split(' ');

                // soubor bez radku "o" dostane jeden objekt pro plochy a material pred prvnim "o"
                if (objectID == -1 && (stringSplitter[0] == "f" || stringSplitter[0] == "usemtl")) {
                    objectID++;
                    objects.Add(new SingleObject(enlarge));
                    tex.Add(0);
                }

                switch (stringSplitter[0]) {

                    // jmeno objektu
                    case "o":
                        objectID++;
                        // A new object restarts its own vertex list and face numbering, and
                        // records how many "v" lines came before it.
                        i_numberOfNonOptimalVertex = numberOfVertex;
                        i_numberOfVertex = 0;
                        objects.Add(new SingleObject(enlarge));
                        vertexOBJ = new List<Vector3>();
                        tex.Add(0);
                        break;
                    // vertex
                    case "v":
                        numberOfVertex++;
                        // Fields 1 to 3 after the keyword are used; a line with fewer fields
                        // throws IndexOutOfRangeException.
                        v = new Vector3((float)Convert.ToDouble(stringSplitterForDouble[1]), (float)Convert.ToDouble(stringSplitterForDouble[2]), (float)Convert.ToDouble(stringSplitterForDouble[3]));
                        vertexOBJ.Add(v);
                        break;
                    // normala
                    case "vn":
                        numberOfVertexN++;
                        n = new Vector3((float)Convert.ToDouble(stringSplitterForDouble[1]), (float)Convert.ToDouble(stringSplitterForDouble[2]), (float)Convert.ToDouble(stringSplitterForDouble[3]));
                        vertexN.Add(n);
                        break;
                    // textura
                    case "vt":
                        numberOfTex++;
                        // Only u and v are kept; any third component is ignored.
                        t = new Vector3((float)Convert.ToDouble(stringSplitterForDouble[1]), (float)Convert.ToDouble(stringSplitterForDouble[2]), 0);
                        vertexTex.Add(t);
                        break;

                    // face
                    case "f":
                        // One entry per corner token, each holding vertex, texture and normal
                        // indices made zero-based, or -1 where absent.
                        face = new int[stringSplitterForDouble.Length - 1][];

                        for (int i = 1; i < stringSplitterForDouble.Length; i++) {
                            string[] temp = stringSplitterForDouble[i].Split('/');

                            // poradi rozpoznani: vertex/texture/normala
                            face[i - 1] = new int[3];
                            face[i - 1][0] = -1;
                            face[i - 1][1] = -1;
                            face[i - 1][2] = -1;

                            for (int j = 0; j < temp.Length; j++) {
                                // Empty fields are skipped, so "v//vn" leaves the texture index at
                                // -1 and a plain "v" leaves both others at -1.
                                if (temp[j] != "")
                                    face[i - 1][j] = int.Parse(temp[j]) - 1;
                            }
                        }

                        // pridani vertexu do objektu
                        for (int i = 0; i < face.Length; i++) {
                            // Every corner is appended as a new vertex, even when the same file
                            // vertex appears in several faces. This face's vertices therefore sit
                            // at consecutive indices starting from i_numberOfVertex.
                            if (face[i][0] != -1) {
                                float nx = 0, ny = 0, nz = 0;
                                float xt = 0, yt = 0;

                                if (face[i][1] != -1) {
                                    xt = vertexTex[face[i][1]].x;
                                    yt = vertexTex[face[i][1]].y;
                                }
                                if (face[i][2] != -1) {
                                    nx = vertexN[face[i][2]].x;
                                    ny = vertexN[face[i][2]].y;
                                    nz = vertexN[face[i][2]].z;
                                }
                                // If an earlier object holds 8 vertices, face index 8 (file "9")
                                // maps to vertexOBJ[0]. The current diffuseColor is baked into
                                // each vertex.
                                objects[objectID].addVertex(vertexOBJ[face[i][0] - i_numberOfNonOptimalVertex].x, vertexOBJ[face[i][0] - i_numberOfNonOptimalVertex].y,
                                   vertexOBJ[face[i][0] - i_numberOfNonOptimalVertex].z, nx, ny, nz, diffuseColor.x, diffuseColor.y, diffuseColor.z, xt, yt);
                            }
                        }

                        // pridani polygonu
                        if (face.Length == 2) {
                            // A two-corner line becomes the degenerate triangle (b, b+1, b), and
                            // the base moves past its two vertices.
                            objects[objectID].addFace((uint)i_numberOfVertex, (uint)i_numberOfVertex + 1, (uint)i_numberOfVertex);
                            i_numberOfVertex += 2;
                        }
                        else {
                            // First triangle of the fan; each extra corner adds one more triangle
                            // below.
                            objects[objectID].addFace((uint)i_numberOfVertex, (uint)i_numberOfVertex + 1, (uint)i_numberOfVertex + 2);

                            // kdyz to je ctverec nebo vic rohu, predelat na trojuhelniky
                            for (int k = 3; k < face.Length; k++) {
                                // A polygon is split into (0,1,2), (0,2,3), (0,3,4)...; from base
                                // 10 a quad gives 10,11,12 and 10,12,13, and the base moves by 4.
                                objects[objectID].addFace((uint)i_numberOfVertex, (uint)(i_numberOfVertex + k - 1), (uint)(i_numberOfVertex + k));
                                numberFaces++;
                            }
                            // The base moves past all corners appended for this face, keeping it
                            // equal to the object's vertex count.
                            i_numberOfVertex += face.Length;
                        }
                        // Counts the first triangle; the fan loop counted the rest.
                        numberFaces++;

                        break;

                    // nacteni materialu pro dany objekt 
                    case "usemtl":
                        // A random colour is set first. It stays if the material is "(null)", no
                        // .mtl is open, or the matching block has no Kd or loaded map_Kd.
                        diffuseColor = new Vector3(rnd.Next(255) / 255f, rnd.Next(255) / 255f, rnd.Next(255) / 255f);
                        if (stringSplitter[1] != "(null)")
                            setMaterial(stringSplitter[1], textures);
                        break;

                    // soubor .mtl, zde strasne ulozeny barvy..    
                    case "mtllib":
                        // Only the first name after mtllib is used.
                        openMTLFile(stringSplitter[1]);
                        break;
                    default:
                        break;
                }
            }

            // uzavreni 
            sr.Close();
            // Clearing the .mtl reader here stops a later loadOBJFile without mtllib from reading
            // this file's materials.
            closeMTLFile();

            // vytvoreni ibo a vbo
            for (int i = 0; i < objects.Count; i++) {
                // Buffers are created only once every line is read, because faces keep adding
                // vertices until the end of the file.
                objects[i].createBuffers();
            }

            // vypsani info
            Console.WriteLine("-=- Info o \"" + fileName + "\" -=-");
            Console.WriteLine(" - pocet objektu : " + (objectID + 1));
            Console.WriteLine(" - pocet vertexu : " + numberOfVertex);
            Console.WriteLine(" - pocet normal : " + numberOfVertexN);
            Console.WriteLine(" - pocet texturovacich souradnic : " + numberOfTex);
            Console.WriteLine(" - pocet ploch : " + numberFaces);

            // objects and tex are index-matched, so OBJObject draws object i with texture tex[i];
            // 0 means no texture was loaded.
            return new OBJObject(objects.ToArray(), tex.ToArray());
        }

        #region Prace s .mtl soubory

        /// <summary>
        /// Otevreni .mtl souboru
        /// </summary>
        /// <param name="fileName">nazev souboru</param>
        private static void openMTLFile(string fileName) {
            // patchneme ho s obj objektama
            fileName = "objekty/" + fileName;

            // The name is resolved under "objekty/"; a missing file just returns and leaves srMTL
            // as it was.
            Console.WriteLine("-=- Otevreni mtl souboru \"" + fileName + "\" -=-");

            if (!File.Exists(fileName)) {
                Console.WriteLine("!!! Nelze nalez zadany mtl soubor " + fileName + " !!!");
                return;
            }

            fStreamMTL = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            srMTL = new StreamReader(fStreamMTL, System.Text.Encoding.UTF8, true);
        }

        /// <summary>
        /// Nacteni nastaveni materialu z .mtl souboru
        /// </summary>
        /// <param name="material"></param>
        /// <param name="textures"></param>
        private static void setMaterial(string material, uint[] textures) {
            // pokud je nacteny soubor .mtl
            if (srMTL != null) {
                // Each lookup rewinds to the start of the file and wraps it in a fresh reader,
                // because the old reader's buffer holds data from the previous scan position.
                fStreamMTL.Seek(0, SeekOrigin.Begin);
                srMTL = new StreamReader(fStreamMTL, System.Text.Encoding.UTF8, true);
                // start marks that the requested block has been entered; finish is set at the next
                // newmtl and ends the scan.
                bool start = false;
                bool finish = false;

                // !line!
                while (srMTL.Peek() > -1) {
                    string line = srMTL.ReadLine();
                    line = line.Replace("  ", " ");
                    string lineForDouble = line.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

                    string[] stringSplitter = line.Split(' ');
                    string[] stringSplitterForDouble = lineForDouble.Split(' ');

                    switch (stringSplitter[0]) {

                        case "newmtl":
                            if (stringSplitter[1] == material) {
                                start = true;
                            }
                            else if (start)
                                finish = true;
                            break;

                        case "Kd":
                            if (start) {
                                // Kd replaces the colour; if it follows map_Kd in the same block,
                                // it also overrides the white set there.
                                diffuseColor = new Vector3((float)Convert.ToDouble(stringSplitterForDouble[1]), (float)Convert.ToDouble(stringSplitterForDouble[2]), (float)Convert.ToDouble(stringSplitterForDouble[3]));
                            }

                            break;
                        // ulozeni posledniho ID textury pro objekt
                        case "map_Kd":
                            if (start) {
                                // Texture paths are resolved under "textury/".
                                stringSplitter[1] = "textury/" + stringSplitter[1];
                                uint[] textures_ = new uint[1];
                                // A new texture name is generated for each map_Kd met, even when
                                // loading then fails.
                                gl.GenTextures(1, textures_);
                                if (loadTexture(textures_, 0, stringSplitter[1])) {
                                    // On success the current object's tex entry gets the texture
                                    // and the colour becomes white, so MODULATE shows the texture
                                    // unchanged. With several usemtl lines in one object, the last
                                    // loaded texture applies to the whole object.
                                    tex[tex.Count - 1] = textures_[0];
                                    diffuseColor = new Vector3(1, 1, 1);
                                }
                            }
                            break;

                        default:
                            break;
                    }
                    if (finish)
                        break;
                }
            }
        }

        /// <summary>
        /// Uzavreni .mtl souboru
        /// </summary>
        private static void closeMTLFile() {
            if (srMTL != null)
                srMTL.Close();
            // Reset to null so setMaterial stays inactive until the next mtllib.
            srMTL = null;
        }
        #endregion
    }
}
