// Stand-in for OpenGL4NET, which no package registry serves. It holds only the members that
// PeltaNor calls and hands each of them on to the system's OpenGL (Mesa's libGL.so.1) and to
// GLX on the X11 window that Mono's Windows Forms gives a control.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace OpenGL4NET
{
    /// <summary>Vector of three floats, laid out as it is uploaded inside vertex structs.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 Cross(ref Vector3 a, ref Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        /// <summary>Scales the vector to length 1 in place.</summary>
        public void Normalize()
        {
            float length = (float)Math.Sqrt(x * x + y * y + z * z);
            x /= length;
            y /= length;
            z /= length;
        }
    }

    public static class Matrix
    {
        /// <summary>Perspective projection, column-major as LoadMatrixf takes it.</summary>
        public static float[] Perspective(float fovY, float aspect, float near, float far)
        {
            float f = (float)(1.0 / Math.Tan(fovY * Math.PI / 360.0));
            return new float[] {
                f / aspect, 0, 0, 0,
                0, f, 0, 0,
                0, 0, (far + near) / (near - far), -1,
                0, 0, 2 * far * near / (near - far), 0 };
        }
    }

    /// <summary>Timer object; PeltaNor only constructs it and reads time from DateTime.</summary>
    public class Time
    {
    }

    public class RenderingContextSetting
    {
        /// <summary>Number of samples per pixel; 0 asks for no multisampling.</summary>
        public int multisample;
    }

    /// <summary>GLX context made current on a control's X11 window.</summary>
    public class RenderingContext
    {
        private const string X11 = "libX11.so.6";
        private const string GL = "libGL.so.1";

        [DllImport(X11)] private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport(X11)] private static extern int XDefaultScreen(IntPtr display);
        [DllImport(GL)] private static extern IntPtr glXChooseVisual(IntPtr display, int screen, int[] attributes);
        [DllImport(GL)] private static extern IntPtr glXCreateContext(IntPtr display, IntPtr visual, IntPtr share, bool direct);
        [DllImport(GL)] private static extern bool glXMakeCurrent(IntPtr display, IntPtr drawable, IntPtr context);
        [DllImport(GL)] private static extern void glXSwapBuffers(IntPtr display, IntPtr drawable);

        private IntPtr display, window;

        public static RenderingContext CreateContext(Control control, RenderingContextSetting setting)
        {
            RenderingContext rc = new RenderingContext();
            rc.window = control.Handle;
            rc.display = XOpenDisplay(IntPtr.Zero);
            if (rc.display == IntPtr.Zero)
                throw new Exception("Cannot open the X display");
            // GLX_RGBA, GLX_DOUBLEBUFFER, GLX_DEPTH_SIZE 24, GLX_SAMPLE_BUFFERS, GLX_SAMPLES
            int[] attributes = setting.multisample > 0
                ? new int[] { 4, 5, 12, 24, 100000, 1, 100001, setting.multisample, 0 }
                : new int[] { 4, 5, 12, 24, 0 };
            IntPtr visual = glXChooseVisual(rc.display, XDefaultScreen(rc.display), attributes);
            if (visual == IntPtr.Zero)
                throw new Exception("No GLX visual fits the rendering context setting");
            IntPtr context = glXCreateContext(rc.display, visual, IntPtr.Zero, true);
            if (context == IntPtr.Zero || !glXMakeCurrent(rc.display, rc.window, context))
                throw new Exception("Cannot make the OpenGL context current");
            return rc;
        }

        public void SwapBuffers()
        {
            glXSwapBuffers(display, window);
        }
    }

    /// <summary>The OpenGL constants and functions PeltaNor calls, with the values of GL's headers.</summary>
    public static class gl
    {
        private const string GL = "libGL.so.1";

        public const uint TRIANGLES = 0x0004;
        public const uint DEPTH_BUFFER_BIT = 0x0100;
        public const uint LEQUAL = 0x0203;
        public const uint FRONT_AND_BACK = 0x0408;
        public const uint LIGHTING = 0x0B50;
        public const uint COLOR_MATERIAL = 0x0B57;
        public const uint DEPTH_TEST = 0x0B71;
        public const uint TEXTURE_2D = 0x0DE1;
        public const uint AMBIENT = 0x1200;
        public const uint DIFFUSE = 0x1201;
        public const uint POSITION = 0x1203;
        public const uint CONSTANT_ATTENUATION = 0x1207;
        public const uint LINEAR_ATTENUATION = 0x1208;
        public const uint QUADRATIC_ATTENUATION = 0x1209;
        public const uint UNSIGNED_BYTE = 0x1401;
        public const uint UNSIGNED_INT = 0x1405;
        public const uint FLOAT = 0x1406;
        public const uint PROJECTION = 0x1701;
        public const uint RGB = 0x1907;
        public const uint LINE = 0x1B01;
        public const uint FILL = 0x1B02;
        public const uint SMOOTH = 0x1D01;
        public const uint MODULATE = 0x2100;
        public const uint TEXTURE_ENV_MODE = 0x2200;
        public const uint TEXTURE_ENV = 0x2300;
        public const uint LINEAR = 0x2601;
        public const uint TEXTURE_MAG_FILTER = 0x2800;
        public const uint TEXTURE_MIN_FILTER = 0x2801;
        public const uint COLOR_BUFFER_BIT = 0x4000;
        public const uint LIGHT1 = 0x4001;
        public const uint VERTEX_ARRAY = 0x8074;
        public const uint NORMAL_ARRAY = 0x8075;
        public const uint COLOR_ARRAY = 0x8076;
        public const uint TEXTURE_COORD_ARRAY = 0x8078;
        public const uint BGR_EXT = 0x80E0;
        public const uint TEXTURE0 = 0x84C0;
        public const uint ARRAY_BUFFER = 0x8892;
        public const uint ELEMENT_ARRAY_BUFFER = 0x8893;
        public const uint STATIC_DRAW = 0x88E4;

        [DllImport(GL, EntryPoint = "glActiveTexture")] public static extern void ActiveTexture(uint texture);
        [DllImport(GL, EntryPoint = "glBindBuffer")] public static extern void BindBuffer(uint target, uint buffer);
        [DllImport(GL, EntryPoint = "glBindTexture")] public static extern void BindTexture(uint target, uint texture);
        [DllImport(GL, EntryPoint = "glClear")] public static extern void Clear(uint mask);
        [DllImport(GL, EntryPoint = "glClearColor")] public static extern void ClearColor(float red, float green, float blue, float alpha);
        [DllImport(GL, EntryPoint = "glClientActiveTexture")] public static extern void ClientActiveTexture(uint texture);
        [DllImport(GL, EntryPoint = "glColorPointer")] public static extern void ColorPointer(int size, uint type, int stride, IntPtr pointer);
        [DllImport(GL, EntryPoint = "glDepthFunc")] public static extern void DepthFunc(uint func);
        [DllImport(GL, EntryPoint = "glDisable")] public static extern void Disable(uint cap);
        [DllImport(GL, EntryPoint = "glDisableClientState")] public static extern void DisableClientState(uint array);
        [DllImport(GL, EntryPoint = "glDrawElements")] public static extern void DrawElements(uint mode, int count, uint type, IntPtr indices);
        [DllImport(GL, EntryPoint = "glEnable")] public static extern void Enable(uint cap);
        [DllImport(GL, EntryPoint = "glEnableClientState")] public static extern void EnableClientState(uint array);
        [DllImport(GL, EntryPoint = "glGenTextures")] public static extern void GenTextures(int n, uint[] textures);
        [DllImport(GL, EntryPoint = "glLightf")] public static extern void Lightf(uint light, uint pname, float param);
        [DllImport(GL, EntryPoint = "glLightfv")] public static extern void Lightfv(uint light, uint pname, float[] parameters);
        [DllImport(GL, EntryPoint = "glLoadIdentity")] public static extern void LoadIdentity();
        [DllImport(GL, EntryPoint = "glLoadMatrixf")] public static extern void LoadMatrixf(float[] matrix);
        [DllImport(GL, EntryPoint = "glMatrixMode")] public static extern void MatrixMode(uint mode);
        [DllImport(GL, EntryPoint = "glNormalPointer")] public static extern void NormalPointer(uint type, int stride, IntPtr pointer);
        [DllImport(GL, EntryPoint = "glPolygonMode")] public static extern void PolygonMode(uint face, uint mode);
        [DllImport(GL, EntryPoint = "glPopMatrix")] public static extern void PopMatrix();
        [DllImport(GL, EntryPoint = "glPushMatrix")] public static extern void PushMatrix();
        [DllImport(GL, EntryPoint = "glRotatef")] public static extern void Rotatef(float angle, float x, float y, float z);
        [DllImport(GL, EntryPoint = "glShadeModel")] public static extern void ShadeModel(uint mode);
        [DllImport(GL, EntryPoint = "glTexCoordPointer")] public static extern void TexCoordPointer(int size, uint type, int stride, IntPtr pointer);
        [DllImport(GL, EntryPoint = "glTexEnvf")] public static extern void TexEnvf(uint target, uint pname, float param);
        [DllImport(GL, EntryPoint = "glTexImage2D")] public static extern void TexImage2D(uint target, int level, uint internalFormat, int width, int height, int border, uint format, uint type, IntPtr pixels);
        [DllImport(GL, EntryPoint = "glTexParameteri")] public static extern void TexParameteri(uint target, uint pname, uint param);
        [DllImport(GL, EntryPoint = "glTranslatef")] public static extern void Translatef(float x, float y, float z);
        [DllImport(GL, EntryPoint = "glVertexPointer")] public static extern void VertexPointer(int size, uint type, int stride, IntPtr pointer);

        [DllImport(GL)] private static extern void glClearDepth(double depth);
        [DllImport(GL)] private static extern void glGenBuffers(int n, out uint buffer);
        [DllImport(GL)] private static extern void glDeleteBuffers(int n, ref uint buffer);
        [DllImport(GL)] private static extern void glBufferData(uint target, IntPtr size, IntPtr data, uint usage);

        public static void ClearDepth(float depth)
        {
            glClearDepth(depth);
        }

        /// <summary>Makes one buffer name.</summary>
        public static uint GenBuffer()
        {
            uint buffer;
            glGenBuffers(1, out buffer);
            return buffer;
        }

        /// <summary>Deletes one buffer name.</summary>
        public static void DeleteBuffer(uint buffer)
        {
            glDeleteBuffers(1, ref buffer);
        }

        /// <summary>Uploads size bytes of an array of blittable values, pinned while GL copies it.</summary>
        public static void BufferData<T>(uint target, int size, T[] data, uint usage) where T : struct
        {
            GCHandle pinned = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                glBufferData(target, (IntPtr)size, pinned.AddrOfPinnedObject(), usage);
            }
            finally
            {
                pinned.Free();
            }
        }
    }
}
