/*
 * Drives Window through its public init, render, OnTime, Pohyb and destroy methods, and reaches
 * its key handlers, mouse method and private state by reflection. Together the tests check
 * start-up, the sun's cycle, walking and flying over the ground, turning the view, and shutdown.
 * Each test starts either on the shipped data in the program's directory or on a generated 128 by
 * 128 height map whose byte at column x, row z is x + 2z, capped at 255. Positions are negated
 * world coordinates, so posX -3 stands over world x 3.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace PeltaNor.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// A window on a height map whose byte is column + 2 * row, with no textures or models.
        /// </summary>
        private static Window StartOnRelief()
        {
            Scene.EnterTemp();
            byte[] map = new byte[128 * 128];
            for (int z = 0; z < 128; z++)
                for (int x = 0; x < 128; x++)
                    map[z * 128 + x] = (byte)Math.Min(255, x + 2 * z);
            // init reads the height map from this file in the working directory, and returns false
            // without it, as the first test shows.
            File.WriteAllBytes("mapa128x128.raw", map);
            Window window = new Window();
            Assert.True(window.init());
            return window;
        }

        /// <summary>
        /// posY is left alone here: walking sets it from the ground.
        /// </summary>
        private static void Place(Window window, float x, float z)
        {
            Scene.Set(window, "posX", x);
            Scene.Set(window, "posZ", z);
        }

        [Fact]
        public void StartLoadsTheShippedDataAndDrawsAFrameButNotWithoutHeightMap()
        {
            using (Window window = Scene.StartShipped())
            {
                Assert.NotNull(Scene.Get(window, "cl4p_tp"));
                window.render();
            }
            // A fresh directory with no mapa128x128.raw, so init must return false.
            Scene.EnterTemp();
            using (Window window = new Window())
            {
                Assert.False(window.init());
            }
        }

        [Fact]
        public void SunTurnsWithTimeAndLightAndSkyFollowDayAndNight()
        {
            using (Window window = Scene.StartShipped())
            {
                // 10 s at 360° per 120 s from 359.5° wraps to 29.5°.
                Scene.Set(window, "sunAngle", 359.5f);
                long now = DateTime.Now.Ticks;
                Scene.Set(window, "previousTime", now);
                // A tick is 100 ns, so 100000000 ticks are the 10 s of the comment above.
                Scene.Set(window, "actualTime", now + 100000000L);
                window.OnTime();
                Assert.Equal(29.5f, Scene.F(window, "sunAngle"), 3);

                float[] sky = new float[4];
                Scene.Set(window, "sunAngle", 180f);
                window.render();
                Assert.Equal(new[] { 0.15f, 0.15f, 0.15f, 1f }, (float[])Scene.Get(window, "LightAmbient1"));
                Assert.Equal(0.3f, ((float[])Scene.Get(window, "LightDiffuse1"))[2], 4);
                // At a sun angle of 180° the light is dim, and the GL state read into sky is all
                // zero.
                Scene.glGetFloatv(0x0C22, sky);
                Assert.Equal(new[] { 0f, 0f, 0f, 0f }, sky);

                Scene.Set(window, "sunAngle", 0f);
                Scene.Set(window, "previousTime", DateTime.Now.Ticks);
                window.render();
                Assert.Equal(new[] { 0.5f, 0.5f, 0.5f, 1f }, (float[])Scene.Get(window, "LightAmbient1"));
                Assert.Equal(new[] { 1.5f, 1.5f, 1.5f, 1f }, (float[])Scene.Get(window, "LightDiffuse1"));
                Scene.glGetFloatv(0x0C22, sky);
                // At 0° the light is strongest, with diffuse 1.5 on every channel, and the sky
                // turns blue.
                Assert.Equal(new[] { 0f, 0f, 1f, 0f }, sky);
                // cl4p_tp circles the centre (-128, -128) at radius 100 with the sun.
                Assert.Equal(-128f, Scene.F(window, "cl4p_tpX"), 0);
                Assert.Equal(-28f, Scene.F(window, "cl4p_tpZ"), 0);
            }
        }

        [Fact]
        public void WalkingFollowsTheViewAndTheGroundAndStopsAtEdgesAndTheBlock()
        {
            using (Window window = StartOnRelief())
            {
                // World (3, 5) is column 1.5, row 2.5: bilinear byte 6.5, height 0.65.
                Place(window, -3f, -5f);
                window.Pohyb();
                // posY is the negated eye height: ground 0.65 plus 1.85 above it.
                Assert.Equal(-0.65f - 1.85f, Scene.F(window, "posY"), 4);

                // Azimuth 90 faces along -x.
                Scene.Set(window, "azimuth", 90f);
                Scene.Set(window, "step", 1f);
                Scene.KeyDown(window, Keys.W);
                window.Pohyb();
                Scene.KeyUp(window, Keys.W);
                // With step 1 the move is one unit: posX goes from -3 to -4 and posZ stays.
                Assert.Equal(-4f, Scene.F(window, "posX"), 4);
                Assert.Equal(-5f, Scene.F(window, "posZ"), 4);

                // Forward and left together go half way between them.
                Scene.Set(window, "azimuth", 0f);
                Scene.KeyDown(window, Keys.W);
                Scene.KeyDown(window, Keys.Left);
                window.Pohyb();
                Scene.KeyUp(window, Keys.W);
                Scene.KeyUp(window, Keys.Left);
                // Each axis moves √0.5, so the diagonal move is 1 long, not √2.
                Assert.Equal(-4f + (float)Math.Sqrt(0.5), Scene.F(window, "posX"), 4);
                Assert.Equal(-5f + (float)Math.Sqrt(0.5), Scene.F(window, "posZ"), 4);

                Place(window, 5f, -300f);
                window.Pohyb();
                // Off the map the position is clamped: posX 5 to 0, and posZ -300 to -253.99, just
                // inside world z 254, the last of 128 vertices 2 apart.
                Assert.Equal(0f, Scene.F(window, "posX"));
                Assert.Equal(-253.99f, Scene.F(window, "posZ"), 4);

                // The block where the models stand.
                Place(window, -145.2f, -5f);
                window.Pohyb();
                // A position inside the block is pushed out to its side, here posX -145.2 to
                // -145.5.
                Assert.Equal(-145.5f, Scene.F(window, "posX"));
                Place(window, -120f, -7.7f);
                window.Pohyb();
                // Likewise posZ -7.7 is pushed to -8.
                Assert.Equal(-8f, Scene.F(window, "posZ"));
            }
        }

        [Fact]
        public void SpaceTogglesFlyingWhereNumpadKeysChangeTheHeight()
        {
            using (Window window = StartOnRelief())
            {
                Scene.KeyDown(window, Keys.Space);
                Assert.False((bool)Scene.Get(window, "walk"));
                // Flying uses walkSpeed 30; the second press below sets walking's 3.
                Assert.Equal(30f, Scene.F(window, "walkSpeed"));

                Scene.Set(window, "step", 1f);
                Scene.Set(window, "posY", -10f);
                Scene.KeyDown(window, Keys.Add);
                window.Pohyb();
                Scene.KeyUp(window, Keys.Add);
                // posY is negated, so Add, taking step from it, raises the eye.
                Assert.Equal(-11f, Scene.F(window, "posY"));
                Scene.KeyDown(window, Keys.Subtract);
                Place(window, 5f, -5f);
                window.Pohyb();
                Scene.KeyUp(window, Keys.Subtract);
                Assert.Equal(-10f, Scene.F(window, "posY"));
                // Flying ignores the map's edge: posX 5, which walking clamps to 0, stays 5.
                Assert.Equal(5f, Scene.F(window, "posX"));

                Scene.KeyDown(window, Keys.Space);
                Assert.True((bool)Scene.Get(window, "walk"));
                Assert.Equal(3f, Scene.F(window, "walkSpeed"));
                Scene.KeyDown(window, Keys.Add);
                window.Pohyb();
                // Back on the ground at (0, 5): byte 5.
                Assert.Equal(-0.5f - 1.85f, Scene.F(window, "posY"), 4);
            }
        }

        [Fact]
        public void MouseOffsetTurnsTheViewWithinNinetyDegreesAndTheCursorGoesBack()
        {
            using (Window window = Scene.StartShipped())
            {
                Point centre = new Point((int)Scene.Get(window, "mouseCenterX"), (int)Scene.Get(window, "mouseCenterY"));
                Cursor.Position = new Point(centre.X + 64, centre.Y + 32);
                Scene.Call(window, "mouse");
                // A whole window width of offset would turn the view 360° and a whole height 180°;
                // here the offset is 64 and 32 pixels.
                Assert.Equal(360f * 64 / window.Width, Scene.F(window, "azimuth"), 3);
                Assert.Equal(180f * 32 / window.Height, Scene.F(window, "zenith"), 3);
                // The cursor goes back to the centre, so each call sees only the new offset.
                Assert.Equal(centre, Cursor.Position);

                Scene.Set(window, "zenith", 88f);
                Cursor.Position = new Point(centre.X, centre.Y + 32);
                Scene.Call(window, "mouse");
                // The added angle would pass 90, so zenith stops at 90.
                Assert.Equal(90f, Scene.F(window, "zenith"));

                Scene.KeyDown(window, Keys.U);
                Scene.Set(window, "zenith", 0f);
                Cursor.Position = new Point(centre.X, centre.Y + 32);
                Scene.Call(window, "mouse");
                // After U, the same downward offset lowers zenith instead of raising it.
                Assert.Equal(-180f * 32 / window.Height, Scene.F(window, "zenith"), 3);
            }
        }

        [Fact]
        public void ViewKeysSwitchWireframeReturnToStartAndEscapeClosesAndFreesBuffers()
        {
            // No using block: Escape closes the window, and destroy is then called by hand.
            Window window = Scene.StartShipped();
            Scene.KeyDown(window, Keys.F);
            Assert.False((bool)Scene.Get(window, "showFaces"));
            window.render();
            Scene.KeyDown(window, Keys.F);
            Assert.True((bool)Scene.Get(window, "showFaces"));

            Place(window, -50f, -60f);
            Scene.KeyDown(window, Keys.R);
            Assert.Equal(-128f, Scene.F(window, "posX"));
            Assert.Equal(-128f, Scene.F(window, "posZ"));

            // The buffer name is read now so that it can be checked after destroy.
            uint buffer = (uint)Scene.Get(Scene.Get(window, "ground"), "vboData");
            // Shown so that the window exists before Escape, making Created false a real change.
            window.Show();
            Scene.KeyDown(window, Keys.Escape);
            Assert.False(window.Created);
            window.destroy();
            // destroy has deleted the ground's buffer.
            Assert.False(Scene.glIsBuffer(buffer));
        }

        [Fact]
        public void FpsIsPrintedAfterASecondOfFrames()
        {
            using (Window window = Scene.StartShipped())
            {
                StringWriter output = new StringWriter();
                TextWriter console = Console.Out;
                Console.SetOut(output);
                try
                {
                    window.render();
                    // Output of the first frame is dropped, so only frames of the timed loop can
                    // print a match.
                    output.GetStringBuilder().Clear();
                    Stopwatch clock = Stopwatch.StartNew();
                    // 1100 ms is a little over the second the count needs.
                    while (clock.ElapsedMilliseconds < 1100)
                        window.render();
                }
                finally
                {
                    // Restored in finally, so later tests write to the real console even if render
                    // throws.
                    Console.SetOut(console);
                }
                Assert.Matches(@"FPS = [1-9]", output.ToString());
            }
        }
    }
}
