/*
 * Checks LoadData's readers against small files written into a fresh temporary directory: a raw
 * height map, a BMP texture read back from GL, and Wavefront OBJ models with MTL materials. The
 * texture and model tests make a GL context first, since loading uploads to GL. Private fields of
 * the loaded objects are read through Scene's reflection helpers.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Threading;
using OpenGL4NET;
using Xunit;

namespace PeltaNor.Tests
{
    public class LoadDataTests
    {
        [Fact]
        public void HeightMapIsByteOverTenByRowAndColumnAndNullWhenMissingOrShort()
        {
            Scene.EnterTemp();
            File.WriteAllBytes("h.raw", new byte[] { 0, 1, 2, 10, 20, 30, 100, 200, 255 });

            // Bytes are taken row by row and divided by 10: heights[1][2] is byte 1 * 3 + 2, which
            // is 30, giving 3.0, and heights[2][2] is 255, giving 25.5.
            float[][] heights = LoadData.loadGroundHeight("h.raw", 3);

            Assert.Equal(0.1f, heights[0][1], 4);
            Assert.Equal(3.0f, heights[1][2], 4);
            Assert.Equal(10.0f, heights[2][0], 4);
            Assert.Equal(25.5f, heights[2][2], 4);
            Assert.Null(LoadData.loadGroundHeight("missing.raw", 3));
            // Size 4 needs 16 bytes and the file has 9, so the result is null rather than a partly
            // filled map.
            Assert.Null(LoadData.loadGroundHeight("h.raw", 4));
        }

        [Fact]
        public void TextureIsUploadedBottomRowFirstAsRgbAndMissingFileIsFalse()
        {
            Scene.EnterTemp();
            Scene.MakeContext();
            // Top pixel red, bottom blue, so the readback shows which image row GL got first.
            using (Bitmap image = new Bitmap(1, 2))
            {
                image.SetPixel(0, 0, Color.Red);
                image.SetPixel(0, 1, Color.Blue);
                image.Save("textury/t.bmp", ImageFormat.Bmp);
            }
            uint[] textures = new uint[1];
            // loadTexture uploads into the name at the given index of this array, so the name is
            // made here first.
            gl.GenTextures(1, textures);

            Assert.True(LoadData.loadTexture(textures, 0, "textury/t.bmp"));
            // Rows of one RGB pixel, 4-byte aligned: GL's row 0 is the image's bottom row.
            byte[] pixels = new byte[8];
            gl.BindTexture(gl.TEXTURE_2D, textures[0]);
            Scene.glGetTexImage(gl.TEXTURE_2D, 0, gl.RGB, gl.UNSIGNED_BYTE, pixels);
            Assert.Equal(new byte[] { 0, 0, 255, 255, 0, 0 }, new[] { pixels[0], pixels[1], pixels[2], pixels[4], pixels[5], pixels[6] });

            Assert.False(LoadData.loadTexture(textures, 0, "textury/missing.bmp"));
        }

        [Fact]
        public void ObjObjectsGetTheirFacesColoursAndTexturesAndMissingFileIsNull()
        {
            Scene.EnterTemp();
            Scene.MakeContext();
            // The pixels don't matter; map_Kd t.bmp in the material needs only the file, which the
            // loader finds under textury.
            using (Bitmap image = new Bitmap(2, 2))
            {
                image.Save("textury/t.bmp", ImageFormat.Bmp);
            }
            // mtllib m.mtl is found beside the model in objekty.
            File.WriteAllText("objekty/m.mtl", "newmtl red\nKd 0.5 0.25 1.0\nnewmtl textured\nKd 0.1 0.1 0.1\nmap_Kd t.bmp\n");
            File.WriteAllText("objekty/two.obj", "mtllib m.mtl\no first\nv 0.5 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nvt 0.25 0.75\nvn 0 0 1\n" +
                "usemtl red\nf 1/1/1 2/1/1 3/1/1 4/1/1\nf 1 2\no second\nv 2 0 0\nv 3 0 0\nv 3 1 0\nusemtl textured\nf 5 6 7\n");

            // Scale 2 doubles positions: v 0.5 0 0 becomes (1, 0, 0) and v 2 0 0 becomes (4, 0,
            // 0).
            OBJObject model = LoadData.loadOBJFile("objekty/two.obj", 2f, new uint[3]);

            object[] objects = (object[])Scene.Get(model, "objects");
            uint[] tex = (uint[])Scene.Get(model, "tex");
            Assert.Equal(2, objects.Length);

            // A quad gives two triangles, a two-corner face one; every corner is its own vertex.
            Assert.Equal(new uint[] { 0, 1, 2, 0, 2, 3, 4, 5, 4 }, (uint[])Scene.Get(objects[0], "index"));
            Array first = (Array)Scene.Get(objects[0], "vertex");
            Assert.Equal(6, first.Length);
            Scene.Equal(1f, 0f, 0f, Scene.Vec(first, 0, "position"));
            Scene.Equal(0f, 0f, 1f, Scene.Vec(first, 0, "normal"));
            // Vertex 5 comes from the two-corner face and still gets the Kd of usemtl red.
            Scene.Equal(0.5f, 0.25f, 1f, Scene.Vec(first, 5, "color"));
            // The vt value 0.75 is kept as it is, not turned into 1 - 0.75.
            Assert.Equal(0.75f, Scene.F(first.GetValue(0), "texCoorY"), 4);
            // Material red has no map_Kd, so its entry stays 0.
            Assert.Equal(0u, tex[0]);

            // The second object's faces count from the file's own vertices; map_Kd makes it white.
            Assert.Equal(new uint[] { 0, 1, 2 }, (uint[])Scene.Get(objects[1], "index"));
            Array second = (Array)Scene.Get(objects[1], "vertex");
            Scene.Equal(4f, 0f, 0f, Scene.Vec(second, 0, "position"));
            Scene.Equal(1f, 1f, 1f, Scene.Vec(second, 2, "color"));
            Assert.NotEqual(0u, tex[1]);

            Assert.Null(LoadData.loadOBJFile("objekty/missing.obj", 1f, new uint[3]));
        }

        [Fact]
        public void ObjWithoutObjectLinesSplitsPolygonsAndReadsDotDecimalsInADotCulture()
        {
            Scene.EnterTemp();
            Scene.MakeContext();
            // EnterTemp set cs-CZ, whose decimal separator is a comma; this test switches to a dot
            // culture, so v 1.5 must be read as 1.5.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            File.WriteAllText("objekty/m.mtl", "newmtl half\nKd 0.5 0.25 1.0\n");
            File.WriteAllText("objekty/plain.obj", "mtllib m.mtl\nv 1.5 0 0\nv 2 0 0\nv 2 1 0\nv 1 1 0\nv 1 0.5 0\n" +
                "usemtl half\nf 1 2 3 4 5\nf 1 2 3\n");

            OBJObject model = LoadData.loadOBJFile("objekty/plain.obj", 1f, new uint[3]);

            object[] objects = (object[])Scene.Get(model, "objects");
            // With no o line, every face goes into one object.
            Assert.Single(objects);
            // A pentagon gives three triangles, and the next face starts after its five corners.
            Assert.Equal(new uint[] { 0, 1, 2, 0, 2, 3, 0, 3, 4, 5, 6, 7 }, (uint[])Scene.Get(objects[0], "index"));
            Array vertices = (Array)Scene.Get(objects[0], "vertex");
            Scene.Equal(1.5f, 0f, 0f, Scene.Vec(vertices, 0, "position"));
            // Vertex 7 is the last corner of the second face, still under usemtl half.
            Scene.Equal(0.5f, 0.25f, 1f, Scene.Vec(vertices, 7, "color"));
        }
    }
}
