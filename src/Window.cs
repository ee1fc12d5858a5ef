using System;
using System.Drawing;
using System.Windows.Forms;
using OpenGL4NET;

namespace PeltaNor
{
    /**
     * Okno.
     */
    internal class Window : Form
    {
        //--------------------------------------------------------------------------
        // Konstanty.
        //--------------------------------------------------------------------------

        /**
         * Pocet ticks v jedne sekunde.
         */
        private const float secInTicks = TimeSpan.TicksPerSecond;

        /**
         * Jestli bude program spusten ve fullscreenu nebo ne.
         */
        private bool fullScreen = true;
        /**
         * Pocet polí texture u rozmer hernho polohu.
         */
        private int fieldSize = 128;
        /**
         * Název souboru s informacemi o hernm poli.
         */
        private String fieldsFileName = "mapa128x128.raw";
        /**
         * vhled kamery.
         */
        private float camAngleOfView = 45.0f;

        /**
         * Vzdlenost minimlnho vhledu kamery.
         */
        private float camNear = 0.5f;

        /**
         * Vzdlenost maximlnho vhledu kamery.
         */
        private float camFar = 500.0f;

        /**
         * Polomr drhho slunce klapa.
         */
        private float cl4p_tpR = 100;



        /**
         * Nastaven svtla v noci (ambient).
         */
        private float[] LightAmbient1 = { 0.5f, 0.5f, 0.5f, 1.0f };
        /**
          * Nastaven svtla v noci (difuze).
          */
        private float[] LightDiffuse1 = { 1.0f, 1.0f, 1.0f, 1.0f };

        /**
         * Promnn pro FPS kontrolu = Frame per Second.
         */
        private int fps = 0;
        
        //--------------------------------------------------------------------------
        // Promnn ovldn/chování programu.
        //--------------------------------------------------------------------------

        /**
         * Hled do oknka.
         */
        RenderingContext rendContext;
        
        /**
         * Mme chodit nebo ne.
         */
        private bool walk = true;

        /**
         * Rychlost chze.
         */
        private float walkSpeed = 3.0f;

        /**
         * pozice stedu okna na osy X.
         */
        private int mouseCenterX;
        /**
         * pozice stedu okna na osy Y.
         */
        private int mouseCenterY;

        /**
         * Krok jednoho pohybu objektem.
         */
        private float step = 1.0f;

        //--------------------------------------------------------------------------
        // Promnn sceny.
        //--------------------------------------------------------------------------

        /**
         * Textury.
         */
        private uint[] textures;

        /**
         * Vka terenu.
         */
        private float[][] groundHeight;

        /**
         * Rozmr terenu.
         */
        private int groundSize;

        /**
         * Pozn slunce.
         */
        private float sunAngle = 270;

        /**
         * Polomr oblohy.
         */
        private float sunR = 300;

        /**
         * Kolik sekund se sunce toe kolem planety.
         */
        private float sunCirculationTime = 120;


        /**
         * Planeta.
         */
        private Ground ground;

        /**
         * Slunce.
         */
        private Planet sun;
        /**
         * Msc.
         */
        private Planet moon;

        /**
         * Objekt - Bender.
         */
        private OBJObject bender;
        /**
         * Objekt - Steve.
         */
        private OBJObject steve;
        /**
         * Objekt - Pan.
         */
        private OBJObject pan;
        /**
         * Objekt - Zombie.
         */
        private OBJObject zombie;
        /**
         * Objekt - Drh slunce (klapa).
         */
        private OBJObject cl4p_tp;

        /**
         * Pozice klapy na osy X.
         */
        private float cl4p_tpX;
        /**
         * Pozice klapy na osy Z.
         */
        private float cl4p_tpZ;



        /**
         * Svtlost slunce.
         */
        private float light;
        /**
         * Okol svtlo.
         */
        private float amb;
        /**
         * Prmin svtlo.
         */
        private float dif;

        /**
         * Poloha svtla = zdroj - slunce.
         */
        private float[] LightPosition1;




        /**
         * Casovac.
         */
        private OpenGL4NET.Time time;

        /**
         * Actu doba.
         */
        private long actualTime;

        /**
         * Pedchoz doba, pro vpot procesorovho asu, co uplynul od minul.
         */
        private long previousTime;

        /**
         * Cas posledniho vypisu FPS.
         */
        private long timeBeforSec;

        /**
         * Rozdl bvajch casov (derivace).
         */
        private long timeAmongTicks;

        /**
         * Rozdl mezi actulnm casem a v sekundch.
         */
        private float timeAmongSec;


        /**
         * Pohyb doprava.
         */
        private bool right;
        /**
         * Pohyb dozleva.
         */
        private bool left;
        /**
         * Pohyb dopedu.
         */
        private bool forward;
        /**
         * Pohyb dozadu.
         */
        private bool backward;
        /**
         * Pohyb nahoru.
         */
        private bool up;
        /**
         * Pohyb dol.
         */
        private bool down;


        /**
         * Invertovana osa Y mysi.
         */
        private bool invertedMouse;
        
        /**
         * Vykreslovat plochy vyplnene (jinak dratovy model).
         */
        private bool showFaces;


        /**
         * Rotace slunce.
         */
        private float angleSec;

        /**
         * Azimut v radianech.
         */
        private double azimuthRad;
        /**
         * Elevace v radianech.
         */
        private double zenithRad;


        /**
         * otoen do ryze azimuthu.
         */
        private float azimuth = 0.0f;
        /**
         * otoen do ryze elevace.
         */
        private float zenith = 0.0f;

        /**
         * otoen do ryze azimuthu w se syronizuje s frames.
         */
        private float azimuth_onTime = 0.0f;
        /**
         * otoen do ryze elevace w se syronizuje s frames.
         */
        private float zenith_onTime = 0.0f;


        /**
         * Pozice stedu svta.
         */
        private float center;
        
        /**
         * Pozice aktulnho pozorovatele, potom i oka na ose X.
         */
        private float posX;
        /**
         * Pozice aktulnho pozorovatele, potom i oka na ose Y.
         */
        private float posY;
        /**
         * Pozice aktulnho pozorovatele, potom i oka na ose Z.
         */
        private float posZ;

        /**
         * Pozice aktulnho pozorovatele, potom i oka na ose X w se syronizuje s frames.
         */
        private float posX_onTime = 0.0f;
        /**
         * Pozice aktulnho pozorovatele, potom i oka na ose Y w se syronizuje s frames.
         */
        private float posY_onTime = 0.0f;
        /**
         * Pozice aktulnho pozorovatele, potom i oka na ose Z w se syronizuje s frames.
         */
        private float posZ_onTime = 0.0f;

        /**
         * Vyska oci postavy nad povrchem.
         */
        private float charactersHeight = 1.85f;
        

        /**
         * Prevod stupnu na radiany.
         */
        private double rad = Math.PI / 180;
        /**
         * Polovina pi.
         */
        private double pi2 = Math.PI / 2;

        //--------------------------------------------------------------------------
        // Metody.
        //--------------------------------------------------------------------------

        /**
         * Vstupni bod programu.
         */
        private static void Main(String[] args)
        {
            Window window = new Window();

            if (!window.init())
            {
                window.destroy();
            }
            else
            {
                // The window is shown and activated only after init succeeded; a failed init still
                // calls destroy so any objects created before the failure release their GL
                // buffers.
                window.Show();
                window.Activate();

                // Hand-rolled game loop: render draws one frame, then DoEvents pumps input
                // messages; the loop ends once Close (Escape) disposes the form.
                while (window.Created)
                {
                    window.render();
                    Application.DoEvents();
                }

                window.destroy();
            }
        }

        /**
         * Nstroj pro udren textur.
         */
        public uint[] getTextures()
        {
            return textures;
        }


        /**
         * Inicializace OpenGL okna, pozice a kurzroru.
         */
        public bool init()
        {
            // Pokud je vyzadovan fullscreen.
            if (fullScreen)
            {
                // Jasn metody.
                this.ClientSize = new Size(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
                this.CenterToScreen();
                this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                this.TopMost = true;
            }
            else
            {
                // Jinej nastaven, pokud nesta velikost okna a pozice na monitoru.
                this.ClientSize = new System.Drawing.Size(600, 480);
                this.CenterToScreen();
            }

            System.Windows.Forms.Cursor.Hide();

            // Vypot polohy stedu okna.
            mouseCenterX = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / 2;
            mouseCenterY = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height / 2;

            // Vytvoen attributu pro okno.
            RenderingContextSetting rsc;

            try
            {
                // Nastaven okna OpenGl.
                rsc = new RenderingContextSetting();
                rsc.multisample = 0;
                rendContext = RenderingContext.CreateContext(this, rsc);

                // Nahrn dat do OpenGL.
                if ((groundHeight = LoadData.loadGroundHeight(fieldsFileName, fieldSize)) == null)
                {
                    return false;
                }
                // The terrain spans 2 world units per height sample, so n samples give 2n - 2
                // units; with 128 samples the walkable square is 254 units wide.
                groundSize = (groundHeight.Length * 2) - 2;
                ground = new Ground(groundHeight);
                sun = new Planet(40);
                moon = new Planet(20);

                // Nov time objekt.
                time = new Time();

                // Nastaven stedu svta.
                center = -fieldSize;
                // The world runs along negative X and Z, so the start point at -fieldSize (-128)
                // sits roughly in the middle of the 254-unit terrain.
                posX = posZ = center;
                
                // V Pohybu (Metod).
                Pohyb();
                
                // ata false - Pohyb pedmtu bude proti mici - Mistrne
                invertedMouse = false;
                
                // Vyplnene plochy.
                showFaces = true;


                // Vypot rychlosti otoen slunce a msce.
                angleSec = 360 / sunCirculationTime;

                // Jeet vce nastaven.
                gl.ShadeModel(gl.SMOOTH);
                gl.ClearDepth(1.0f);
                gl.Enable(gl.DEPTH_TEST);
                gl.DepthFunc(gl.LEQUAL);
                gl.Enable(gl.COLOR_MATERIAL);

                // Nastaven svtla.
                gl.Lightf(gl.LIGHT1, gl.CONSTANT_ATTENUATION, 0.0f);
                gl.Lightf(gl.LIGHT1, gl.LINEAR_ATTENUATION, 0.05f);
                gl.Lightf(gl.LIGHT1, gl.QUADRATIC_ATTENUATION, 0.005f);
                gl.Enable(gl.LIGHT1);
                gl.Enable(gl.LIGHTING);

                // Nastaven textur.
                textures = new uint[3];
                gl.Enable(OpenGL4NET.gl.TEXTURE_2D);
                gl.GenTextures(textures.Length, textures);
                LoadData.loadTexture(textures, 0, "textury/ground.jpg");
                LoadData.loadTexture(textures, 1, "textury/sun.bmp");
                LoadData.loadTexture(textures, 2, "textury/moon.bmp");

                // Nain objekt.
                bender = LoadData.loadOBJFile("objekty/bender.obj", 0.8f, textures);
                steve = LoadData.loadOBJFile("objekty/steve.obj", 1f, textures);
                pan = LoadData.loadOBJFile("objekty/pan.obj", 2.9f, textures);
                zombie = LoadData.loadOBJFile("objekty/zombie.obj", 1.2f, textures);
                cl4p_tp = LoadData.loadOBJFile("objekty/cl4p_tp.obj", 0.5f, textures);

                cl4p_tpX = center;
                cl4p_tpZ = center;
                
                // Nastaven edchoz doby na actuln.
                previousTime = System.DateTime.Now.Ticks;

                // Nstav pozici kurzoru do stedu okna.
                System.Windows.Forms.Cursor.Position = new Point(mouseCenterX, mouseCenterY);

                return true;
            }
            catch (Exception e)
            {
                // Vypis vyjimky, jestli nkde nco nebo na.
                Console.WriteLine(e.Message);
                return false;
            }
        }

        /**
         * Renderuj!
         */
        public void render()
        {
            // uven o poet celch ticks v aktulnm casu.
            actualTime = System.DateTime.Now.Ticks;

            // Nastaven svtla v ase u se potz prava sunce a noc.
            if (90 < sunAngle && sunAngle < 270)
            {
                // Nastaven polohy slunce.
                LightPosition1 = new float[] { (float)(-center - sunR * Math.Cos((sunAngle + 90) * rad)), - (float)(sunR * Math.Sin((sunAngle + 90) * rad)), -center, 0.0f };
                
                // Nastaven intenzity svtla.
                light = Math.Abs((float)Math.Cos(sunAngle * rad));
                amb = 0.15f * light;
                dif = 0.2f * light;
                LightAmbient1 = new float[] { amb, amb, amb, 1.0f };
                // The extra 0.1 on the blue channel gives the night light a blue tint.
                LightDiffuse1 = new float[] { dif, dif, dif + 0.1f, 1.0f };

                // Nastaven pozad OpenGL (veer).
                gl.ClearColor(0.0f, 0.0f, 0.0f, 0.0f);
            }
            else
            {
                // Stejn jako v est, akor jinde.
                LightPosition1 = new float[] { (float)(-center + sunR * Math.Cos((sunAngle + 90) * rad)), (float)(sunR * Math.Sin((sunAngle + 90) * rad)), -center, 0.0f };
                light = Math.Abs((float)Math.Cos(sunAngle * rad));
                amb = 0.5f * light;
                dif = 1.5f * light;
                LightAmbient1 = new float[] { amb, amb, amb, 1.0f };
                LightDiffuse1 = new float[] { dif, dif, dif, 1.0f };
                
                // Nastaven pozad OpenGL (den).
                gl.ClearColor(0.0f, 0.0f, light, 0.0f);
            }

            // Pomaz OpenGL zmnit.
            gl.Clear(gl.COLOR_BUFFER_BIT | gl.DEPTH_BUFFER_BIT);
            gl.Clear(gl.COLOR_BUFFER_BIT);
            // Nastaven matice projekce.
            gl.MatrixMode(gl.PROJECTION);
            gl.LoadIdentity();
            // The aspect ratio is recomputed every frame from the client size, so a resize takes
            // effect at once; a zero client height would divide by zero.
            gl.LoadMatrixf(Matrix.Perspective(camAngleOfView, (float)this.ClientSize.Width / this.ClientSize.Height, camNear, camFar));


            // Vyplnene plochy nebo dratovy model.
            if (showFaces)
            {
                // Chceme.
                gl.PolygonMode(gl.FRONT_AND_BACK, gl.FILL);
            }
            else
            {
                // Nechceme.
                gl.PolygonMode(OpenGL4NET.gl.FRONT_AND_BACK, OpenGL4NET.gl.LINE);
            }

            // Zmna stavov zporovatele na stavy s synchronizac frames (Metod).
            OnTime();

            // Druh otoen.
            gl.Rotatef(zenith_onTime, 1.0f, 0.0f, 0.0f);
            gl.Rotatef(azimuth_onTime, 0.0f, 1.0f, 0.0f);
            // Pohyb pozornvatele (Metod).
            Pohyb();
            // Nastaven pozice pozorovatele.
            gl.Translatef(posX_onTime, posY_onTime, posZ_onTime);

            // Nastaven svtla.
            gl.Lightfv(gl.LIGHT1, gl.POSITION, LightPosition1);
            gl.Lightfv(gl.LIGHT1, gl.AMBIENT, LightAmbient1);
            gl.Lightfv(gl.LIGHT1, gl.DIFFUSE, LightDiffuse1);
            gl.Enable(gl.LIGHT1);
            gl.Enable(gl.LIGHTING);

            // Vykreslen planety.
            ground.render(textures[0]);


            // Nastaven objekt Bender.
            if (bender != null)
            {
                // Each model is drawn between Push and Pop so its translation does not leak into
                // the next model or the sun and moon.
                gl.PushMatrix();
                gl.Translatef(-center - 15, 20.0f, 5.0f);
                bender.render(textures);
                gl.PopMatrix();
            }

            // Nastaven objekt Steeve.
            if (steve != null)
            {
                gl.PushMatrix();
                gl.Translatef(-center - 5, 19.7f, 5.0f);
                steve.render(textures);
                gl.PopMatrix();
            }

            // Nastaven objekt Pan.
            if (pan != null)
            {
                gl.PushMatrix();
                gl.Translatef(-center + 5, 21.0f, 5.0f);
                pan.render(textures);
                gl.PopMatrix();
            }

            // Nastaven objekt Zoombie.
            if (zombie != null)
            {
                gl.PushMatrix();
                gl.Translatef(-center + 15, 20.1f, 5.0f);
                zombie.render(textures);
                gl.PopMatrix();
            }

            // Nastaven objekt cl4p_tp (drh sunce - klapa).
            if (cl4p_tp != null)
            {
                gl.PushMatrix();
                // The object circles the world center at radius cl4p_tpR, in phase with the sun
                // angle, and stands 4 units above the surface under it.
                cl4p_tpX = (float)(center + cl4p_tpR * Math.Cos((sunAngle + 90) * rad));
                cl4p_tpZ = (float)(center + cl4p_tpR * Math.Sin((sunAngle + 90) * rad));
                gl.Translatef(-cl4p_tpX, 4 + getSurfaceHeight(cl4p_tpX, cl4p_tpZ), -cl4p_tpZ);
                // Turns the object to keep facing along its orbit as the sun angle changes.
                gl.Rotatef(90 - sunAngle, 0f, 1f, 0f);
                cl4p_tp.render(textures);
                gl.PopMatrix();
            }

            // Vypnut svtla.
            gl.Disable(OpenGL4NET.gl.LIGHTING);

            // Centrovn otoen nad slunem a msc.
            gl.Translatef(-center, 0, -center);
            // Sun and moon orbit the world center around the Z axis, sunR away on opposite sides:
            // the moon is reached by moving down 2 * sunR.
            gl.Rotatef(sunAngle, 0, 0, 1);

            // Vykreslen slunce a msc.
            gl.Translatef(0.0f, sunR, 0.0f);
            gl.PushMatrix();
            // The disks lie in the XY plane; this turn makes them face the scene.
            gl.Rotatef(90, 1, 0, 0);
            sun.render(textures[1]);
            gl.PopMatrix();
            gl.Translatef(0.0f, -2 * sunR, 0.0f);
            gl.Rotatef(90, 1, 0, 0);
            moon.render(textures[2]);

            // Swap after all drawing; the mouse is read afterwards so its change shows in the next
            // frame.
            rendContext.SwapBuffers();

            // Kurzor
            mouse();
        }

        /**
         * Zmna stavov zporovatele na stavy s synchronizac frames.
         */
        public void OnTime()
        {
            // Rozdl mezi edchozm a actulnm casem.
            timeAmongTicks = actualTime - previousTime;

            // Vypot asu, co uplynul od kreslen minulho frame.
            timeAmongSec = timeAmongTicks / secInTicks;

            // Nastaven actulnch hodnot pro azimuth a zenith.
            azimuth_onTime = azimuth;
            zenith_onTime = zenith;
            // Nastaven actulnch hodnot pro posX, posY a posZ.
            posX_onTime = posX;
            posY_onTime = posY;
            posZ_onTime = posZ;
            // Nastaven sklonu slunce.
            sunAngle += (timeAmongSec * angleSec);
            // Keeps sunAngle in [0, 360), which the 90..270 night test relies on.
            sunAngle %= 360;
            // Nastaven kroku na actulnho asu.
            step = (timeAmongSec * walkSpeed);

            // Ak, na kontrolu FPS.
            fps++;
            // Vypoten FPS.
            if (actualTime - timeBeforSec > secInTicks)
            {
                Console.Out.WriteLine("FPS = " + fps);
                fps = 0;
                timeBeforSec = actualTime;
            }

            // Nstroj pedchoz doba na actuln.
            previousTime = actualTime;
        }

        /**
         * Prominout posunut zporovatele.
         */
        public void Pohyb()
        {
            // Rozdl azimuthu a zenithu.
            azimuthRad = azimuth * rad;
            zenithRad = zenith * rad;

            // Pohybovat se diagonln.
            if ((forward && left) || (forward && right) || (backward && left) || (backward && right))
            {
                // Jestli se hre me pohybovat doprava a dozadu nebo doleva a dozadu.
                if (forward && left)
                {
                    posX += step * (float)Math.Cos(azimuthRad + pi2 / 2);
                    posZ += step * (float)Math.Sin(azimuthRad + pi2 / 2);
                    posY += step * (float)Math.Sin(zenithRad);
                }

                // Stejn jak est, akor v dozadu a doleva.
                if (forward && right)
                {
                    posX -= step * (float)Math.Cos(azimuthRad - pi2 / 2);
                    posZ -= step * (float)Math.Sin(azimuthRad - pi2 / 2);
                    posY += step * (float)Math.Sin(zenithRad);
                }

                // Stejn jak est.
                if (backward && left)
                {
                    posX += step * (float)Math.Cos(azimuthRad - pi2 / 2);
                    posZ += step * (float)Math.Sin(azimuthRad - pi2 / 2);
                    posY -= step * (float)Math.Sin(zenithRad);
                }

                // Stejn jak est.
                if (backward && right)
                {
                    posX -= step * (float)Math.Cos(azimuthRad + pi2 / 2);
                    posZ -= step * (float)Math.Sin(azimuthRad + pi2 / 2);
                    posY -= step * (float)Math.Sin(zenithRad);
                }
            }
            else
            {
                // Hnout se ke stranm.
                // Dopedu.
                if (forward)
                {
                    // Adding pi/2 turns the azimuth into the facing direction; sin(zenith) adds
                    // vertical travel that only counts while flying, since walking overwrites
                    // posY.
                    posX += step * (float)Math.Cos(azimuthRad + pi2);
                    posZ += step * (float)Math.Sin(azimuthRad + pi2);
                    posY += step * (float)Math.Sin(zenithRad);
                }

                // Dozadu.
                if (backward)
                {
                    posX -= step * (float)Math.Cos(azimuthRad + pi2);
                    posZ -= step * (float)Math.Sin(azimuthRad + pi2);
                    posY -= step * (float)Math.Sin(zenithRad);
                }

                // Doleva.
                if (left)
                {
                    posX += step * (float)Math.Cos(azimuthRad);
                    posZ += step * (float)Math.Sin(azimuthRad);
                }

                // Doprava.
                if (right)
                {
                    posX -= step * (float)Math.Cos(azimuthRad);
                    posZ -= step * (float)Math.Sin(azimuthRad);
                }
            }

            // Nahoru.
            if (up)
            {
                // posY is the negated eye height, so "up" lowers it.
                posY -= step;
            }
            
            // Dol.
            if (down)
            {
                posY += step;
            }


            // Chdze pr poloten.
            if (walk)
            {
                // Jestli jsme ve svt.
                if (posX > 0)
                {
                    posX = 0;
                }
                if (posX < -groundSize + 0.01f)
                {
                    posX = -groundSize + 0.01f;
                }
                if (posZ > 0)
                {
                    posZ = 0;
                }
                if (posZ < -groundSize + 0.01f)
                {
                    posZ = -groundSize + 0.01f;
                }
                
                // Zarazky na ose X.
                if (posZ < -2.5f && posZ > -7.5f)
                {
                    if (posX < -145 && posX > -145.5)
                    {
                        posX = -145.5f;
                    }
                    if (posX < -109.5f && posX > -110)
                    {
                        posX = -109.5f;
                    }
                }
                
                
                // Zarazky na ose Z.
                if (posX < -110 && posX > -145)
                {
                    if (posZ < -7.5 && posZ > -8)
                    {
                        posZ = -8;
                    }
                    if (posZ < -2 && posZ > -2.5f)
                    {
                        posZ = -2;
                    }
                }
                
                // Pohyb ve svt co se tk vky (Metod).
                posY = -getSurfaceHeight(posX, posZ) - charactersHeight;
            }
        }

        
        /**
         * Vypocet vysky povrchu v dane poloze.
         */
        private float getSurfaceHeight(float x, float z)
        {
            // Cell indices of the 2-unit grid square holding the point; x and z are expected to be
            // zero or negative.
            int fieldPosX = getPositionInField(x);
            int fieldPosZ = getPositionInField(z);
            
            float z1x1 = groundHeight[fieldPosZ][fieldPosX];
            float z1x2 = groundHeight[fieldPosZ][fieldPosX + 1];
            float z2x1 = groundHeight[fieldPosZ + 1][fieldPosX];
            float z2x2 = groundHeight[fieldPosZ + 1][fieldPosX + 1];
            
            // px and pz are the offsets inside the cell, in the range 0..2.
            float px = -x - 2 * fieldPosX;
            float pz = -z - 2 * fieldPosZ;
            
            // Bilinear blend of the four corner heights, with weights divided by 4 (the cell
            // area); at px = pz = 1 each corner counts for a quarter.
            float y = z1x1 / 4 * (2 - px) * (2 - pz) + z1x2 / 4 * px * (2 - pz) + z2x1 / 4 * (2 - px) * pz + z2x2 / 4 * px * pz;
            
            return y;
        }
        
        /**
         * Obecn metoda pro dopoten pozic terenu.
         */
        private int getPositionInField(float position)
        {
            // The negated coordinate is truncated and halved to give the grid index, so both 5 and
            // 4 give 2; for non-negative p both branches equal p / 2.
            int p = (int)(-position);
            
            if (p % 2 != 0) {
                p = (p-1)/2;
            }else{
                p /= 2;
            }
            
            return p;
        }


        /**
         * Pohyb kurzorem myi.
         */
        private void mouse()
        {
            float mouseX = System.Windows.Forms.Cursor.Position.X;
            float mouseY = System.Windows.Forms.Cursor.Position.Y;

            // A cursor at 0 on either axis skips the frame's mouse update.
            if (mouseX != 0 && mouseY != 0)
            {
                // A full window width of movement gives one full turn, and a full height gives 180
                // degrees of pitch.
                azimuth += 360 * (mouseX - mouseCenterX) / this.Width;
                azimuth %= 360;
                if (!invertedMouse)
                {
                    zenith += 180 * (mouseY - mouseCenterY) / this.Height;
                }
                else
                {
                    zenith += -180 * (mouseY - mouseCenterY) / this.Height;
                }
                
                // Pitch is clamped to straight up and straight down so the view cannot flip over.
                if (zenith > 90)
                {
                    zenith = 90;
                }
                
                if (zenith < -90)
                {
                    zenith = -90;
                }

                // Recentering makes each frame read only the change since the last frame.
                System.Windows.Forms.Cursor.Position = new Point(mouseCenterX, mouseCenterY);
            }
        }

        /**
         * Zmna hodnot v bloku pokud se zmnil stav klvesy.
         */
        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                        case Keys.Escape: Close();
                            break;
                        case Keys.A:
                        case Keys.Left: left = true;
                            break;
                        case Keys.D:
                        case Keys.Right: right = true;
                            break;
                        case Keys.W: forward = true;
                            break;
                        case Keys.S: backward = true;
                            break;
                        case Keys.Add: up = true;
                            break;
                        case Keys.Subtract: down = true;
                            break;
                        case Keys.Space:
                            // Space toggles walking and flying; flying is ten times faster and
                            // skips the clamping and the ground height.
                            walk = !walk;
                            if (!walk)
                            {
                                walkSpeed = 30;
                            }
                            else
                            {
                                walkSpeed = 3;
                            }
                            break;
                        case Keys.F: showFaces = !showFaces;
                            break;
                        case Keys.U: invertedMouse = !invertedMouse;
                            break;
                        // R returns to the start point; in walk mode the height is fixed on the
                        // next Pohyb call.
                        case Keys.R: posX = posZ = center;
                            break;
            }
        }

        /**
         * Zmna hodnot v bloku pokud se klvesa odpustila (keyUp).
         */
        protected override void OnKeyUp(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                        case Keys.Left:
                        case Keys.A: left = false;
                            break;
                        case Keys.Right:
                        case Keys.D: right = false;
                            break;
                        case Keys.W: forward = false;
                            break;
                        case Keys.S: backward = false;
                            break;
                        case Keys.Add: up = false;
                            break;
                        case Keys.Subtract: down = false;
                            break;
            }
        }

        /**
         * Vyan vech objekt a ploch.
         */
        public void destroy()
        {
            if (ground != null)
            {
                ground.destroy();
            }
            if (sun != null)
            {
                sun.destroy();
            }
            if(moon != null){
                moon.destroy();
            }
            if (bender != null)
            {
                bender.destroy();
            }
            if (steve != null)
            {
                steve.destroy();
            }
            if (pan != null)
            {
                pan.destroy();
            }
            if (zombie != null)
            {
                zombie.destroy();
            }
            if (cl4p_tp != null)
            {
                cl4p_tp.destroy();
            }
        }
    }
}
