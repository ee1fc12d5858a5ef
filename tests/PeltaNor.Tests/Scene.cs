using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using OpenGL4NET;
using Xunit;

// A GL context is current only on the thread that made it, and Windows Forms wants one thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeltaNor.Tests
{
    /// <summary>
    /// Working directory, culture, GL context and private state, as the tests need them.
    /// </summary>
    static class Scene
    {
        /// <summary>
        /// Enters a new temporary working directory laid out as the program expects.
        /// </summary>
        public static void EnterTemp()
        {
            string dir = Path.Combine(Path.GetTempPath(), "peltanor-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "objekty"));
            Directory.CreateDirectory(Path.Combine(dir, "textury"));
            Enter(dir);
        }

        /// <summary>
        /// The decimal-comma culture the program was written for; a test may set another after it.
        /// </summary>
        private static void Enter(string dir)
        {
            Directory.SetCurrentDirectory(dir);
            Thread.CurrentThread.CurrentCulture = new CultureInfo("cs-CZ");
        }

        /// <summary>
        /// A window started on the data shipped beside the program.
        /// </summary>
        public static Window StartShipped()
        {
            Enter(AppDomain.CurrentDomain.BaseDirectory);
            Window window = new Window();
            Assert.True(window.init());
            return window;
        }

        /// <summary>
        /// A GL context current on this thread, on a window of its own.
        /// </summary>
        public static void MakeContext()
        {
            RenderingContext.CreateContext(new Form(), new RenderingContextSetting());
        }

        private static FieldInfo Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        }

        public static object Get(object o, string name)
        {
            return Field(o, name).GetValue(o);
        }

        public static float F(object o, string name)
        {
            return (float)Get(o, name);
        }

        public static void Set(object o, string name, object value)
        {
            Field(o, name).SetValue(o, value);
        }

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
        }

        public static void KeyDown(Window window, Keys key)
        {
            Call(window, "OnKeyDown", new KeyEventArgs(key));
        }

        public static void KeyUp(Window window, Keys key)
        {
            Call(window, "OnKeyUp", new KeyEventArgs(key));
        }

        /// <summary>
        /// Field of a vertex struct that the program keeps private.
        /// </summary>
        public static Vector3 Vec(Array vertices, int i, string name)
        {
            return (Vector3)Get(vertices.GetValue(i), name);
        }

        public static void Equal(float x, float y, float z, Vector3 v)
        {
            Assert.Equal(x, v.x, 4);
            Assert.Equal(y, v.y, 4);
            Assert.Equal(z, v.z, 4);
        }

        // GL state read back to see what the program set.
        [DllImport("libGL.so.1")] public static extern void glGetTexImage(uint target, int level, uint format, uint type, byte[] pixels);
        [DllImport("libGL.so.1")] public static extern void glGetFloatv(uint pname, float[] values);
        [DllImport("libGL.so.1")] public static extern bool glIsBuffer(uint buffer);
    }
}
