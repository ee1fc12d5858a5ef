using OpenGL4NET;

namespace PeltaNor {
    /// <summary>
    /// Trida reprezentujici objekt v obj formatu 
    /// </summary>
    class OBJObject {

        private SingleObject[] objects;
        private uint[] tex;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="objects">pole s jednotlivymi objekty</param>
        public OBJObject(SingleObject[] objects, uint[] tex) {
            this.objects = objects;
            this.tex = tex;
        }

        /// <summary>
        /// Vykresleni objektu
        /// </summary>
        public void render(uint[] textures) {
            for (int i = 0; i < objects.Length; i++) {
                // tex and objects are parallel arrays from loadOBJFile, so tex[i] is objects[i]'s
                // texture, or 0 when it has none.
                objects[i].render(tex[i]);
            }
        }

        /// <summary>
        /// Znicit objekt
        /// </summary>
        public void destroy() {
            // Frees each object's GPU buffers, which needs the creating GL context to be current.
            for (int i = 0; i < objects.Length; i++) {
                objects[i].destroy();
            }
        }
    }
}
