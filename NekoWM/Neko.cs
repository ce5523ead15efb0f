/*
 * A desktop pet window that chases the mouse pointer and, once it reaches it, plays idle
 * animations. Loading reads size, theme and run speed from Configuration and turns the theme's
 * .ico files into client-sized frame arrays keyed by sequence name. Three timers share state.
 * cursortimer (50 ms) measures angle, distance and compass direction from the window's
 * bottom-center to the pointer, and switches back to chasing when the pointer is far.
 * animationtimer advances frames and moves the window. idletimer (1000 ms) picks a random idle
 * sequence every few seconds after arrival. OnPaint draws the current frame, thisIcon, through an
 * off-screen buffer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Globalization;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Resources;
using ApplicationConfiguration;

namespace NekoWM {
    public partial class Neko : Form {
        /// <summary>
        /// Number of idletimer ticks (1000 ms each) the cat stays on one idle state before
        /// idletimer_Tick chooses a new idle sequence.
        /// </summary>
        private   const int MAX_IDLE_SECONDS = 5;
        private const int SLEEP = 10;
        /// <summary>
        /// Location of the running assembly; its directory is the root for the nekoimages theme
        /// folders and for NekoWMSettings.exe.
        /// </summary>
        private string startuppath = Assembly.GetExecutingAssembly().Location;

        private Configuration config = new Configuration();

        private List<string> autosequence = new List<string>();
        /// <summary>
        /// Frame arrays keyed by sequence name. animationtimer_Tick selects idle sequences by their
        /// position in key order, so the insertion order in InitializeGraphics fixes which number
        /// means which sequence.
        /// </summary>
        private Dictionary<string, Bitmap[]> sequences = new Dictionary<string, Bitmap[]>();
        private string ThemeName = string.Empty;

               
        /// <summary>
        /// Last pointer position read by cursortimer_Tick; on arrival the window's bottom-center is
        /// placed on it.
        /// </summary>
        private Point fingerPt = new Point();
        private Point dpiXY = new Point();
     
        /// <summary>
        /// Index of the next frame within ico. It is not reset when ico switches to a shorter
        /// array, and animationtimer_Tick handles that case.
        /// </summary>
        private int iterator = 0;
        
        /// <summary>
        /// Sequence currently being played; thisIcon is the single frame from it (or
        /// ico_alert/ico_idle) that OnPaint draws.
        /// </summary>
        private Bitmap [] ico=new Bitmap[0];
        private Bitmap thisIcon = null;


       private Bitmap ico_alert = null;
        private Bitmap ico_idle = null;
        private Random r = new Random();
        /// <summary>
        /// 0 means chase the pointer using the direction's run sequence; any other value is an
        /// index into the key order of sequences. cursortimer_Tick sets 0 and idletimer_Tick only
        /// sets 8 to 16.
        /// </summary>
        private int behavior = 0;
        private int idlecounter = 0;
        private int sleepcounter = 0;
        /// <summary>
        /// Added to counter twice per chase tick; its sign flips so that counter swings between
        /// minspeed and maxspeed. Read from the RunSpeed setting.
        /// </summary>
        private double runspeed = 0.5;
        /// <summary>
        /// Angle in radians, 0 to about 6.28, from the window's bottom-center to the pointer, with
        /// screen Y growing downward.
        /// </summary>
        private double angle=0;
        private double distance = 0;

        private string direction = string.Empty;
        /// <summary>
        /// Current step length in pixels along angle during the chase; set back to zero on arrival.
        /// </summary>
        private double counter=0;
        /// <summary>
        /// Scratch 32x32 canvas reused by every IconFileToBitmap call.
        /// </summary>
        Bitmap bmpIco = new Bitmap(32, 32);

     

        /// <summary>
        /// Bounds for counter. minspeed starts at 0 and becomes 20 once counter has reached
        /// maxspeed, so later steps swing between about 20 and 30 pixels.
        /// </summary>
        private int minspeed = 0;
        private int maxspeed = 30;
        private Graphics g;
        Bitmap bmpIconFinal;
       Icon icon;
        /// <summary>
        /// Off-screen buffer sized to the client area, created on the first paint.
        /// </summary>
        private Bitmap _backBuff;

       /// <summary>
       /// Events are wired after InitializeComponent because the timers it creates must exist
       /// before their Tick handlers can be attached.
       /// </summary>
       public Neko() {
            InitializeComponent();
            InitializeControlEvents();
      }

        /// <summary>
        /// Draws the icon onto the black-cleared 32x32 bmpIco, then scales it into a new bitmap of
        /// the current client size. Because ClientSize is read here, InitializeGraphics sets Size
        /// before loading frames. Each call returns a new bitmap, so loading the same file twice
        /// yields two separate objects.
        /// </summary>
        Bitmap IconFileToBitmap(string iconfile) {

            // Only the most recent Icon is kept; earlier ones have already been drawn into their
            // bitmaps.
            if (icon != null) icon.Dispose();
            icon = new Icon(new FileStream(iconfile, FileMode.Open, FileAccess.Read, FileShare.Read));

            using (Graphics g = Graphics.FromImage(bmpIco)) {
            g.Clear(Color.Black);
            if (icon != null) {
                g.DrawIcon(icon, 0, 0);
            }
            }

            bmpIconFinal = new Bitmap(this.ClientSize.Width, this.ClientSize.Height);
            using (Graphics g2 = Graphics.FromImage(bmpIconFinal)) {
            ImageAttributes iatt = new ImageAttributes();
            // The color key drops black icon pixels while drawing. Because the target is also
            // cleared to black, the frame ends up on a black backdrop that matches the BackColor
            // set in InitializeControls.
            iatt.SetColorKey(Color.Black, Color.Black);
            g2.Clear(Color.Black);
           
            g2.DrawImage(bmpIco, new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height), 0, 0, 32, 32, GraphicsUnit.Pixel, iatt);
            }
            return bmpIconFinal;
        }

        /// <summary>
        /// Scales the configured size by DPI and loads every theme frame, falling back to Default
        /// on any failure. Neko_Load calls it before InitializeControls so the size is final before
        /// the window is centered.
        /// </summary>
        private void InitializeGraphics() {
            g = this.CreateGraphics();
            // DPI comes from a temporary Graphics that is disposed right after.
            dpiXY.X = (int)g.DpiX;
            dpiXY.Y = (int)g.DpiY;
            g.Dispose();

            Size s = new Size(int.Parse(config.AppSettings["Width"]), int.Parse(config.AppSettings["Height"]));
            // Width and Height settings are in 96-DPI units; e.g. Width 32 at 144 DPI gives
            // 32*144/96 = 48 pixels.
            this.Size = new Size((s.Width * dpiXY.X) / 96, (s.Height * dpiXY.Y) / 96);

            FileInfo fi = new FileInfo(startuppath);
            string path = fi.Directory.FullName;


            ThemeName = config.AppSettings["Theme"];


            // Tries the configured theme first. After a failure it retries with Default, and it
            // stops if Default itself fails.
            bool ready = false;
            while (!ready) {
                try {
                    // Clearing first matters on a retry: sequences added before the failed load
                    // would otherwise make Add throw on duplicate keys.
                    sequences.Clear();
                    ico_alert = IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_1.ico"));
                    ico_idle = IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_29.ico"));

                    // Run sequences come first, in the order N, NE, E, SE, S, SW, W, NW (indices 0
                    // to 7). They are looked up by name as direction + "run".
                    sequences.Add("Nrun", new Bitmap[] { IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_3.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_2.ico"))
                                        });

                    sequences.Add("NErun", new Bitmap[] { IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_5.ico")),
                                                                                    IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_4.ico"))
                                        });




                    sequences.Add("Erun", new Bitmap[] { IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_7.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_6.ico")) 
                                        });

                    sequences.Add("SErun", new Bitmap[] { IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_8.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_9.ico")) 
                                        });


                    sequences.Add("Srun", new Bitmap[] { IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_11.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_10.ico")) 
                                        });

                    sequences.Add("SWrun", new Bitmap[] { IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_12.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_13.ico")) 
                                        });


                    sequences.Add("Wrun", new Bitmap[] { IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_15.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_14.ico")) 
                                        });

                    sequences.Add("NWrun", new Bitmap[] { IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_17.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_16.ico")) 
                                        });





                    // From here, insertion order gives the idle indices: 8 Sscratch, 9 Nscratch,
                    // 10 Wscratch, 11 Escratch, 12 lick, 13 yawn, 14 kamot, 15 sleep, 16
                    // preparetosleep.
                    sequences.Add("Sscratch", new Bitmap[] { IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_24.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_25.ico")) 
                                        });

                    sequences.Add("Nscratch", new Bitmap[] { IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_18.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_19.ico")) 
                                        });

                    sequences.Add("Wscratch", new Bitmap[] { IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_22.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_23.ico")) 
                                        });


                    sequences.Add("Escratch", new Bitmap[] { IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_20.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_21.ico")) 
                                        });



                    sequences.Add("lick", new Bitmap[] { IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_29.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_26.ico")) 
                                        });



                    sequences.Add("yawn", new Bitmap[] { IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_29.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_30.ico")) 
                                        });

                    sequences.Add("kamot", new Bitmap[] { IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_27.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_28.ico")) 
                                        });


                    sequences.Add("sleep", new Bitmap[] { IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_31.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_32.ico")) 
                                        });





                    // Twenty frames; at the 700 ms idle interval one pass takes 14 seconds.
                    sequences.Add("preparetosleep", new Bitmap[] { IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_27.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_28.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_27.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_28.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_27.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_28.ico")),
                                                                                   IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_30.ico")),
                                                                                   IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_30.ico")),
                                                                                   IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_30.ico")),
                                                                                   IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_30.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_31.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_32.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_31.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_32.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_31.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_32.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_31.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_32.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_31.ico")),
                                                                               IconFileToBitmap(Path.Combine(path, "nekoimages\\" + ThemeName + "\\Icon_32.ico"))
                                        });


                    ready = true;
                }
                catch (Exception) {
                    // A failure with Default leaves ready false and exits the loop. Any other
                    // theme is replaced by Default, both in memory and in the saved configuration,
                    // and the loop tries again.
                    if (ThemeName == "Default") {
                        ready = false;
                        break;
                    }
                    MessageBox.Show("There's a problem loading the theme " + ThemeName + ". Neko will use the Default theme");
                    ThemeName = "Default";
                    config.AppSettings["Theme"] = "Default";
                    config.Update();
                    ready = false;
                }
            }

            // With no usable frames the settings program is launched so a theme can be chosen, and
            // the application is told to exit.
            if (!ready) {
                MessageBox.Show("There's a problem loading the Default theme.");
                Neko_Click(this, null);
                Application.Exit();
            }
            // The first frame shown is the alert image.
            thisIcon = ico_alert;
            this.Invalidate();
        }

       

        /// <summary>
        /// Switches animationtimer from the designer's 500 ms to 100 ms for chasing and reads the
        /// run speed. It then centers the window on the primary working area and moves the pointer
        /// to a random spot, so the cat starts out running.
        /// </summary>
        private void InitializeControls() {
            animationtimer.Interval = 100;
            // A fixed format makes RunSpeed parse with "." as the decimal separator whatever the
            // user's culture; e.g. "0.5" gives 0.5.
            NumberFormatInfo n = new NumberFormatInfo();
            n.NumberDecimalSeparator = ".";
            n.NumberGroupSeparator = ",";
            n.NumberGroupSizes = new int[] { 3 };
            runspeed = Convert.ToDouble(config.AppSettings["RunSpeed"], n);
           this.BackColor = Color.FromArgb(0, 0, 0);
            // e.g. a 1920x1040 working area and a 48x48 window give (936, 496).
            Point p = new Point(
                 (Screen.PrimaryScreen.WorkingArea.Width - this.Size.Width) / 2,
                  (Screen.PrimaryScreen.WorkingArea.Height - this.Size.Height) / 2);
            Program.WinPos(this.Handle, p, this.ClientSize);
            MakeRandomCursorPos();
        }

        /// <summary>
        /// Wires the form and timer handlers; idletimer is only enabled later, on arrival.
        /// </summary>
        private void InitializeControlEvents() {
            this.Load += new EventHandler(Neko_Load);
            this.Click += new EventHandler(Neko_Click);
            this.DoubleClick += new EventHandler(Neko_DoubleClick);
            cursortimer.Tick += new EventHandler(cursortimer_Tick);
            animationtimer.Tick += new EventHandler(animationtimer_Tick);
            idletimer.Tick += new EventHandler(idletimer_Tick);
        }

        /// <summary>
        /// Double-clicking the cat ends the application.
        /// </summary>
        private void Neko_DoubleClick(object sender, EventArgs e) {
            Application.Exit();
        }

        /// <summary>
        /// Picks a random point in the primary working area and passes it to Program.SetCursorPos.
        /// r.Next(n) returns 0 to n-1. An X of 0 becomes the window width, and a Y at or above the
        /// working area's top becomes twice the window height.
        /// </summary>
        private void MakeRandomCursorPos() {
            r = new Random();
            Point p1 = new Point(r.Next(Screen.PrimaryScreen.WorkingArea.Width), r.Next(Screen.PrimaryScreen.WorkingArea.Height));
            if (p1.X <= 0) p1.X = this.ClientSize.Width ;
            if (p1.X > Screen.PrimaryScreen.WorkingArea.Width) p1.X = p1.X-this.ClientSize.Width ;
            if (p1.Y <= Screen.PrimaryScreen.WorkingArea.Top) p1.Y = this.ClientSize.Height * 2;
            if (p1.Y > Screen.PrimaryScreen.WorkingArea.Width) p1.Y = p1.Y-this.ClientSize.Width ;

            Program.SetCursorPos(p1.X, p1.Y);
        }

        /// <summary>
        /// Stores the process id under WindowHandle, then loads graphics before placing the window.
        /// It then passes the handle to Program.MakeTransparent and starts cursortimer and
        /// animationtimer.
        /// </summary>
        private void Neko_Load(object sender, EventArgs e) {
          config.AppSettings["WindowHandle"] = Process.GetCurrentProcess().Id.ToString();
      config.Update();
            InitializeGraphics();
            InitializeControls();
            this.Invalidate();
            Program.MakeTransparent(this.Handle);
            cursortimer.Enabled = true;
            animationtimer.Enabled = true;
        }
        /// <summary>
        /// Starts NekoWMSettings.exe from the program's directory through the shell. It is also
        /// called when no theme can be loaded.
        /// </summary>
        private void Neko_Click(object sender, EventArgs e) {
            FileInfo fi = new FileInfo(startuppath);
            string path = fi.Directory.FullName;

            ProcessStartInfo si = new ProcessStartInfo();
            si.FileName = Path.Combine(path, "NekoWMSettings.exe");
            si.UseShellExecute = true;

            Process.Start(si);
        }

        /// <summary>
        /// Runs each second after arrival. When idlecounter reaches MAX_IDLE_SECONDS it chooses a
        /// random idle sequence and restarts the animation from that sequence's first frame.
        /// </summary>
        private void idletimer_Tick(object sender, EventArgs e) {
            if (idlecounter == MAX_IDLE_SECONDS) {
                r = new Random();
                // r.Next(17) gives 0 to 16; values up to 8 are shifted by 8, so behavior ends in 8
                // to 16 (Sscratch to preparetosleep). E.g. 3 becomes 11, Escratch.
                behavior = r.Next(sequences.Count);
                if (behavior <= 8) behavior += 8;
                idlecounter = 0;
                iterator = 0;
                animationtimer.Enabled = true;
            }
            // The increment comes after the check, so once idlecounter is back at 0 the next pick
            // happens on the fifth following tick.
            idlecounter++;
        }

        /// <summary>
        /// Advances one frame of the current sequence. In chase mode it also moves the window one
        /// step toward the pointer. Once the pointer is within a third of the window height, it
        /// stops its own timer and hands over to idletimer.
        /// </summary>
        private void animationtimer_Tick(object sender, EventArgs e) {
            int i = 0;
            // Chase ticks every 100 ms with the direction's run frames; idle sequences tick every
            // 700 ms.
            if (behavior == 0) {
                animationtimer.Interval = 100;
                ico = sequences[direction + "run"];
            } else {
                animationtimer.Interval = 700;
                // Walks the keys in the order they were added to find the one at position
                // behavior.
                foreach (string key in sequences.Keys) {
                    if (i == behavior) {
                        ico = sequences[key];
                        break;
                    }
                    i++;
                }
                // Only behavior values 1 to 8 move the pointer, and from idletimer only 8
                // (Sscratch) reaches this. The jump makes the next cursortimer tick find the
                // pointer far away, so the chase resumes.
                if (behavior >= 1 && behavior <= 8) {
                    MakeRandomCursorPos();
                }
            }
            // Wraps the frame index at the end of the sequence. An index past the end, e.g. 5
            // after switching from the 20-frame preparetosleep to a 2-frame run, is caught below
            // and restarts at frame 0.
            if (iterator == ico.Length) iterator = 0;
            try {
                thisIcon = ico[iterator];
            } catch (Exception) {
                iterator = 0;
                thisIcon = ico[0];
            }
            iterator++;
          
            this.Invalidate();

            // Idle sequences only animate; the window stays where it is.
            if (behavior != 0) {
                 return;
            }

            // The step length ramps up. With runspeed 0.5, counter gains 1 per tick from its two
            // additions and reaches 30. Then runspeed flips sign and minspeed becomes 20, so
            // counter falls below 20, flips again, and keeps swinging between those values.
            if (counter == 0) minspeed = 0;
            if ((counter < minspeed) || (counter >= maxspeed)) {
                runspeed = -1 * runspeed;
                if (counter >= maxspeed) minspeed = 20;
            }
            Point p = new Point();
            // counter is added to once for X and again for Y, so Y uses a step half a runspeed
            // larger. The target is relative to the bottom-center, the same reference point
            // cursortimer_Tick uses.
            p.X = (int)(Location.X + ClientSize.Width / 2 + (counter += runspeed) * Math.Cos(angle));
            p.Y = (int)(Location.Y + ClientSize.Height + (counter += runspeed) * Math.Sin(angle));

            // Arrival happens when the pointer is within ClientSize.Height/3 (integer division,
            // e.g. 16 px for a 48 px window). The cat then shows the idle image, resets its step,
            // puts its bottom-center on the pointer, stops this timer and starts idle counting.
            if ((distance <= this.ClientSize.Height / 3)) {
                thisIcon = ico_idle;


                this.Invalidate();
                counter = 0;
                p = fingerPt;
                animationtimer.Enabled = false;


                idletimer.Enabled = true;
                idlecounter = 0;
                // Calling the handler directly counts this moment as the first idle tick.
                idletimer_Tick(this, null);
            }
            // Converts the bottom-center target to a top-left corner; e.g. a 48x48 window with
            // target (500, 300) gives (476, 252).
            p.X -= this.ClientSize.Width / 2;
            p.Y -= this.ClientSize.Height;

            Program.WinPos(this.Handle, p, this.ClientSize);
        }

        /// <summary>
        /// Every 50 ms reads the pointer and recomputes angle, distance and direction from the
        /// window's bottom-center. Whenever the pointer is far enough away, it switches back to
        /// chasing.
        /// </summary>
        private void cursortimer_Tick(object sender, EventArgs e) {
            Program.GetCursorPos(out fingerPt);

            angle = Angle(Location.X + Width / 2, Location.Y + Height, fingerPt.X, fingerPt.Y);
            distance = GetDistance(Location.X + Width / 2, Location.Y + Height, fingerPt.X, fingerPt.Y);
            direction = GetDirection(angle);
            if (distance >= (this.ClientSize.Height / 3)) {
                // When waking from arrival it resets the counters and shows the alert image.
                // DoEvents lets that paint happen, then the thread blocks for 500 ms before the
                // chase resumes.
                if (!(animationtimer.Enabled)) {
                    iterator = 0;
                    sleepcounter = 0;
                    idlecounter = 0;
                    thisIcon = ico_alert;
                    this.Invalidate();
                    Application.DoEvents();
                    Thread.Sleep(500);
                    animationtimer.Enabled = true;
                }
               
                // A far pointer cancels an idle sequence even while animationtimer is still
                // running.
                behavior = 0;
                // If idle counting was on, the alert shows for another 500 ms before idletimer
                // stops. Coming out of arrival, both blocks run, giving about a one-second pause.
                if (idletimer.Enabled) {
                    iterator = 0;
                    thisIcon = ico_alert;
                    this.Invalidate();
                    Application.DoEvents();
                    Thread.Sleep(500);
                    idletimer.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Left empty to skip the default erase; Redraw covers the whole client area itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e) {
        }

        protected override void OnPaint(PaintEventArgs e) {
            Redraw(e.Graphics, thisIcon);

        }

        /// <summary>
        /// Builds the frame in _backBuff, cleared to BackColor and scaled to the client area, then
        /// copies it to the screen in one draw. _backBuff keeps the client size it had at the first
        /// paint.
        /// </summary>
        void Redraw(Graphics g, Bitmap ico) {
            if (this._backBuff == null) this._backBuff = new Bitmap(this.ClientSize.Width, this.ClientSize.Height);
            using (Graphics gg = Graphics.FromImage(_backBuff)) {
            gg.Clear(BackColor);
              gg.DrawImage(ico, new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height), new Rectangle(0, 0, ico.Width, ico.Height), GraphicsUnit.Pixel);
            }
            g.DrawImage(this._backBuff, 0, 0);
        }

        #region direction functions
        /// <summary>
        /// Maps an angle in radians to one of eight compass names using 17 slices of 0.39 radians
        /// each (2π rounded to 6.28, divided by 16, then rounded). Screen Y grows downward, so π/2
        /// is S. A value on a boundary takes the lower slice, and no match returns an empty string.
        /// </summary>
        string GetDirection(double radian) {
            string dir = string.Empty;
            // There are seventeen entries because the loop starts at 0, 0.39, ... up to about
            // 6.24, all below 6.28. Slices 0, 15 and 16 are E, so E covers both sides of 0.
            string[] directions = "E,SE,SE,S,S,SW,SW,W,W,NW,NW,N,N,NE,NE,E,E".Split(new char[] { ',' });
            double end = 2 * Math.PI;
            end = Math.Round(end, 2);
            double unitRatio = Math.Round(end / 16, 2);
            int i = 0;
            

            // e.g. a radian of 2.36 falls in the slice starting at 2.34 (i = 6), giving SW.
            for (double start = 0; start < end; start += unitRatio) {
                if (radian >= start && radian <= start + unitRatio) {
                    dir = directions[i];
                    break;
                }
                i++;
            }
            return dir;
        }


        /// <summary>
        /// Straight-line distance in pixels between the two points.
        /// </summary>
        private double GetDistance(int x1, int y1, int x2, int y2) {
            Point vector = new Point(x2 - x1, y2 - y1);
            return Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y);
        }

        /// <summary>
        /// Returns the angle of the vector from (px1, py1) to (px2, py2), in the range 0 to 2π with
        /// Y downward, rounded to two decimals. Axis-aligned cases are handled directly so the Atan
        /// branch never divides by zero, and two equal points give 0.
        /// </summary>
        private double Angle(double px1, double py1, double px2, double py2) {
            double pxRes = px2 - px1;
            double pyRes = py2 - py1;
            double angle = 0.0;

            // Calculate the angle
            if (pxRes == 0.0) {
                if (pyRes == 0.0)
                    angle = 0.0;
                else if (pyRes > 0.0)
                    angle = Math.PI / 2.0;
                else
                    angle = Math.PI * 3.0 / 2.0;
            } else if (pyRes == 0.0) {
                if (pxRes > 0.0)
                    angle = 0.0;
                else
                    angle = Math.PI;
            } else {
                // Atan returns values between -π/2 and π/2. A negative X adds π, and a positive X
                // with a negative Y adds 2π. E.g. dx = -10 and dy = 10: Atan(-1) = -0.785, and
                // adding π gives 2.36.
                if (pxRes < 0.0)
                    angle = Math.Atan(pyRes / pxRes) + Math.PI;
                else if (pyRes < 0.0)
                    angle = Math.Atan(pyRes / pxRes) + (2 * Math.PI);
                else
                    angle = Math.Atan(pyRes / pxRes);
            }
            // Rounded to two decimals, the same precision as GetDirection's slice boundaries.
            angle = Math.Round(angle, 2);
            return angle;
        }



        #endregion




    }
}
