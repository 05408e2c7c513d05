/*
 * Runs a tile puzzle in a Windows Forms window: a Board holds a grid of integer tile codes read
 * from numbered level files, and the Marbles form paints each code as the image with that index. A
 * first click selects a non-gap cell. A second click on another cell swaps the two tiles when both
 * are switchable, while a second click on the same cell releases the marble toward it. A timer
 * then moves the marble one cell per tick through Board.RemoveFrom and Board.GoInto, and each
 * redraw checks the tile just entered for a lost try or a finished level. Level, board and
 * selection state are public fields that the handlers read and change directly.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace Marbles
{
    /// <summary>
    /// Holds one level's grid plus the marble's position, its roll target and the code of the tile
    /// it covers; the form reads and writes these fields directly.
    /// </summary>
    public class Board
    {
        public int Width;
        public int Height;
        /// <summary>
        /// Indexed [column, row]; each value is both a tile code and an index into the form's image
        /// list, so codes must stay within 0 to 16.
        /// </summary>
        public int[,] Data;
        public bool Selected = false;
        /// <summary>
        /// Cell chosen by the first click, meaningful only while Selected is true.
        /// </summary>
        public int sx = 0, sy = 0;
        /// <summary>
        /// Marble's current cell, changed one step at a time by the timer or by a pad jump.
        /// </summary>
        public int X=0,Y=0;
        /// <summary>
        /// Cell the marble rolls toward; keeping it equal to X,Y leaves the marble idle.
        /// </summary>
        public int XTarget=0,YTarget=0;
        /// <summary>
        /// Code the marble's cell had before the marble arrived; it starts at 1, so a freshly
        /// loaded marble counts as standing on plain tile 1.
        /// </summary>
        public int TileUnder = 1;

        public Board()
        {
        }
        /// <summary>
        /// Restores the cell the marble is leaving: a tile 2 wears down to 1, and every other code,
        /// including jewels and arrows, becomes a gap, so the marble cannot roll back over its
        /// path. Call it before X or Y changes and before GoInto overwrites TileUnder.
        /// </summary>
        public void RemoveFrom(int x, int y)
        {
            switch (TileUnder)
            {
                case 2:
                        Data[x, y] = 1;
                        break;
                default:
                        Data[x, y] = 0;
                        break;
            }

        }
        /// <summary>
        /// Keeps the entered cell's old code in TileUnder and marks the marble there, using 9, 10
        /// or 11 when the cell was tile 2, a gap or the exit.
        /// </summary>
        public void GoInto(int x,int y)
        { 
            // Saved before the overwrite so that RemoveFrom, Draw and the timer can later act on
            // the entered tile.
            TileUnder = Data[x, y];
            Data[x, y] = 8;
            switch (TileUnder)
            {
                case 2:
                    {
                        Data[x, y] = 9; break;
                    }
                case 0:
                    {
                        Data[x, y] = 10; break;
                    }
                case 7:
                    {
                        Data[x, y] = 11; break;
                    }
            }
        }
        /// <summary>
        /// Decides which tiles a pair of clicks may swap: 1, 2, the hazard 6 and the codes 12 to 16
        /// can move, while gaps, jewels 3 to 5, the exit 7 and marble codes 8 to 11 cannot. For
        /// example, 6 may swap with 13 but not with 4.
        /// </summary>
        public bool CanSwitch(int Type)
        {
            bool can = false;
            if (Type > 0 && Type < 3)
                can = true;
            if (Type > 11 && Type < 17)
                can = true;
            if (Type == 6)
                can = true;
            return can;
        }
        /// <summary>
        /// Reads a level as text lines: width, then height, then Width*Height codes row by row with
        /// the column varying fastest, so a 2 by 2 level is six lines. Any failure while opening or
        /// parsing, such as no file for the next level number, shows the completion message
        /// instead.
        /// </summary>
        public void Load(string file)
        {
            // Resets the covered tile first, so a leftover gap, exit or arrow code cannot set off
            // Draw's checks or the timer's arrow branch on the new board.
            TileUnder = 1;
            try
            {
                Selected = false;
                StreamReader sr = new StreamReader(file);
                Width = Convert.ToInt32(sr.ReadLine());
                Height = Convert.ToInt32(sr.ReadLine());
                Data = new int[Width, Height];
                for (int h = 0; h < Height; h++)
                {
                    for (int w = 0; w < Width; w++)
                    {
                        Data[w, h] = Convert.ToInt32(sr.ReadLine());
                        // The marble's cell also becomes its target, so the timer keeps it still
                        // until the player releases it; if several cells hold 8, the last one read
                        // wins.
                        if (Data[w, h] == 8)
                        {
                            X = w;
                            Y = h;
                            XTarget = w;
                            YTarget = h;
                        }
                    }
                }
                sr.Close();
            }
            catch
            {
                MessageBox.Show("You have completed all levels of Marbles..\r\n\r\nCreated by:\r\nBravefen Cylanor..", "Congratulations");
            }
        }
        /// <summary>
        /// Writes the same line format that Load reads.
        /// </summary>
        void Save(string file)
        {
            StreamWriter sw = new StreamWriter(file);
            sw.WriteLine(Width.ToString());
            sw.WriteLine(Height.ToString());
            for (int h = 0; h < Height; h++)
            {
                for (int w = 0; w < Width; w++)
                {
                    sw.WriteLine(Data[w, h].ToString());
                }
            }
            sw.Close();
        }
    }
    /// <summary>
    /// Window that draws the board, turns clicks into selections, swaps and releases, and drives
    /// the marble with timer1.
    /// </summary>
    public class Marbles : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ImageList Blocks;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MainMenu mainMenu1;
        /// <summary>
        /// Level number shared by the whole program; Path + Level + ".txt" names its file, so level
        /// 3 loads Program Files\Marbles\3.txt.
        /// </summary>
        static public int Level = 1;
        /// <summary>
        /// Side in pixels of one cell and of each image; pixel and cell coordinates convert by
        /// multiplying or dividing by it.
        /// </summary>
        public int Block = 30;
        public string Path = @"Program Files\Marbles\";
        public Board b = new Board();

        public Marbles()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the Game menu with New Game, Restart Level and Next Level, and fills Blocks with
        /// 17 images in order, so image index n draws tile code n. It also wires the mouse, load,
        /// paint and tick handlers; timer1 starts disabled until the marble is released.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Marbles));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.Blocks = new System.Windows.Forms.ImageList();
            this.timer1 = new System.Windows.Forms.Timer();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.menuItem1.MenuItems.Add(this.menuItem2);
            this.menuItem1.MenuItems.Add(this.menuItem3);
            this.menuItem1.MenuItems.Add(this.menuItem4);
            this.menuItem1.Text = "Game";
            this.menuItem2.Text = "New Game";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            this.menuItem3.Text = "Restart Level";
            this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
            this.Blocks.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
            this.Blocks.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
            this.Blocks.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
            this.Blocks.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
            this.Blocks.Images.Add(((System.Drawing.Image)(resources.GetObject("resource4"))));
            this.Blocks.Images.Add(((System.Drawing.Image)(resources.GetObject("resource5"))));
            this.Blocks.Images.Add(((System.Drawing.Image)(resources.GetObject("resource6"))));
            this.Blocks.Images.Add(((System.Drawing.Image)(resources.GetObject("resource7"))));
            this.Blocks.Images.Add(((System.Drawing.Image)(resources.GetObject("resource8"))));
            this.Blocks.Images.Add(((System.Drawing.Image)(resources.GetObject("resource9"))));
            this.Blocks.Images.Add(((System.Drawing.Image)(resources.GetObject("resource10"))));
            this.Blocks.Images.Add(((System.Drawing.Image)(resources.GetObject("resource11"))));
            this.Blocks.Images.Add(((System.Drawing.Image)(resources.GetObject("resource12"))));
            this.Blocks.Images.Add(((System.Drawing.Image)(resources.GetObject("resource13"))));
            this.Blocks.Images.Add(((System.Drawing.Image)(resources.GetObject("resource14"))));
            this.Blocks.Images.Add(((System.Drawing.Image)(resources.GetObject("resource15"))));
            this.Blocks.Images.Add(((System.Drawing.Image)(resources.GetObject("resource16"))));
            this.Blocks.ImageSize = new System.Drawing.Size(Block, Block);
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            this.menuItem4.Text = "Next Level";
            this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
            this.BackColor = System.Drawing.Color.Black;
            this.Menu = this.mainMenu1;
            this.Text = "Marbles";
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Marbles_MouseDown);
            this.Load += new System.EventHandler(this.Marbles_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Marbles_Paint);

        }

        static void Main()
        {
            Application.Run(new Marbles());
        }

        /// <summary>
        /// Loads the current level before the first paint.
        /// </summary>
        private void Marbles_Load(object sender, System.EventArgs e)
        {

            b.Load(Path + Level + ".txt");
        }

        /// <summary>
        /// Repaints the whole grid; the selection frame, which only Draw adds, is not redrawn here.
        /// </summary>
        private void Marbles_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            for (int h = 0; h < b.Height; h++)
            {
                for (int w = 0; w < b.Width; w++)
                {
                    // The image index is the tile code, and gaps show the black background.
                    if (b.Data[w, h] > 0)
                        e.Graphics.DrawImage(this.Blocks.Images[b.Data[w, h]], w * Block, h * Block);
                }
            }
        }
        /// <summary>
        /// Redraws one cell with an immediate Graphics, frames it if it is the selected cell, and
        /// then tests TileUnder. Because every move and click ends in Draw, these checks run after
        /// each change and not only on timer ticks.
        /// </summary>
        public void Draw(int x, int y)
        {
            Graphics g = this.CreateGraphics();
            g.DrawImage(this.Blocks.Images[b.Data[x, y]], x * Block, y * Block);
            if (b.Selected)
            {
                // Three nested rectangles, each inset by one pixel; DrawRectangle covers width+1
                // pixels, so with Block 30 the outer one spans pixels 0 to 29 of the cell.
                if (x == b.sx && y == b.sy)
                { 
                    g.DrawRectangle(Pens.White, x * Block, y * Block, Block - 1, Block - 1);
                    g.DrawRectangle(Pens.Gold, x * Block + 1, y * Block + 1, Block - 3, Block - 3);
                    g.DrawRectangle(Pens.White, x * Block + 2, y * Block + 2, Block - 5, Block - 5);
                }
            }
            g.Dispose();
            // TileUnder holds the code just entered, so a gap (0) or hazard (6) ends the try and
            // reloads the level.
            if (b.TileUnder == 0 || b.TileUnder == 6)
            {
                timer1.Enabled = false;
                MessageBox.Show("Try Again", "Game Over");
                b.Load(Path + Level + ".txt");
                Invalidate();
            }
            // Reaching the exit stops the timer and scans for codes 3 to 5. RemoveFrom turns each
            // jewel the marble leaves into a gap, so any such code still present is an uncollected
            // jewel. If none is found Level advances; otherwise the level restarts.
            if (b.TileUnder == 7)
            {
                timer1.Enabled = false;
                bool jewelLeft = false;
                for (int h = 0; h < b.Height; h++)
                {
                    for (int w = 0; w < b.Width; w++)
                    {
                        if (b.Data[w, h] > 2 && b.Data[w, h] < 6)
                            jewelLeft = true;
                    }
                }
                if (!jewelLeft)
                {
                    MessageBox.Show("Prepare to the Next Level..", "Well Done");
                    Level++;
                    b.Load(Path + Level + ".txt");
                    Invalidate();
                }
                else
                {
                    MessageBox.Show("You must get all jewels before exit..", "Wrong");
                    b.Load(Path + Level + ".txt");
                    Invalidate();
                }
                
            }
                
        }
        /// <summary>
        /// Maps the click to a cell, for example (65, 40) with Block 30 gives cell (2, 1), and
        /// ignores clicks to the right of or below the board.
        /// </summary>
        private void Marbles_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            int x = e.X / Block;
            int y = e.Y / Block;
            if (x >= b.Width || y >= b.Height)
                return;
            if (b.Selected) //already selected
            {
                if (x == b.sx && y == b.sy)//deselect
                {
                    // Clicking the selected cell a second time releases the marble: that cell
                    // becomes the target and the timer starts rolling toward it.
                    timer1.Enabled = true;
                    b.Selected = false;
                    b.XTarget = x;
                    b.YTarget = y;
                    Draw(x, y);
                }
                else
                {
                    // Any other second click clears the selection; the tiles swap only when both
                    // are switchable, and both cells are redrawn so the old frame disappears.
                    b.Selected = false;
                    if (b.CanSwitch(b.Data[x, y]))
                    {
                        if (b.CanSwitch(b.Data[b.sx, b.sy]))
                        {
                            int i = b.Data[x, y];
                            b.Data[x, y] = b.Data[b.sx, b.sy];
                            b.Data[b.sx, b.sy] = i;
                        }
                    }
                    Draw(x, y);
                    Draw(b.sx, b.sy);
                }
            }
            else
            {
                if (b.Data[x, y] != 0)//not select empty block
                {
                    // A first click on any non-gap cell, including jewels and the marble itself,
                    // becomes the selection.
                    b.Selected = true;
                    b.sx = x;
                    b.sy = y;
                    Draw(x, y);
                }
            }


        }

        /// <summary>
        /// Each tick moves the marble by at most one cell. Arrow and pad tiles act first; otherwise
        /// the marble steps toward its target, trying right, left, down and then up, and only into
        /// non-gap cells.
        /// </summary>
        private void timer1_Tick(object sender, System.EventArgs e)
        {
            if (b.TileUnder > 11 && b.TileUnder < 17)
            {
                // Arrow tiles push one cell per tick whatever the target: 12 up, 13 right, 14
                // down, 15 left. Unlike a normal roll, they can push the marble into a gap, or
                // off the board, which loses the try like a gap.
                if ((b.TileUnder == 12 && b.Y == 0) || (b.TileUnder == 13 && b.X == b.Width - 1) || (b.TileUnder == 14 && b.Y == b.Height - 1) || (b.TileUnder == 15 && b.X == 0))
                {
                    b.RemoveFrom(b.X, b.Y);
                    // Setting TileUnder to 0 before Draw is what triggers Draw's lost-try check.
                    b.TileUnder = 0;
                    Draw(b.X, b.Y);
                    return;
                }
                switch (b.TileUnder)
                {
                    case 12: 
                        {
                                b.RemoveFrom(b.X, b.Y);
                                Draw(b.X, b.Y);
                                b.Y--;
                                b.GoInto(b.X, b.Y);
                                Draw(b.X, b.Y);

                            break; 
                        }
                    case 13:
                        {
                                b.RemoveFrom(b.X, b.Y);
                                Draw(b.X, b.Y);
                                b.X++;
                                b.GoInto(b.X, b.Y);
                                Draw(b.X, b.Y);

                            break;
                        }
                    case 14:
                        {
                                b.RemoveFrom(b.X, b.Y);
                                Draw(b.X, b.Y);
                                b.Y++;
                                b.GoInto(b.X, b.Y);
                                Draw(b.X, b.Y);

                            break;
                        }
                    case 15:
                        {
                                b.RemoveFrom(b.X, b.Y);
                                Draw(b.X, b.Y);
                                b.X--;
                                b.GoInto(b.X, b.Y);
                                Draw(b.X, b.Y);

                            break;
                        }
                    case 16:
                        {
                            // Jumps to another 16 found in a row-by-row scan, and the pad left
                            // behind becomes 0. Setting TileUnder to 1 stops the landing pad from
                            // firing back. With several other pads, the scan jumps again at each
                            // later one and ends on the last. With no other pad, the marble stays
                            // put and the scan repeats every tick.
                            for (int h = 0; h < b.Height; h++)
                            {
                                for (int w = 0; w < b.Width; w++)
                                {
                                    if (w != b.X || h != b.Y)
                                    {
                                        if (b.Data[w, h] == 16)
                                        {
                                            b.RemoveFrom(b.X, b.Y);
                                            Draw(b.X, b.Y);
                                            b.X = w;
                                            b.Y = h;
                                            b.XTarget = b.X;
                                            b.YTarget = b.Y;
                                            b.GoInto(b.X, b.Y);
                                            Draw(b.X, b.Y);
                                            b.TileUnder=1;
                                        }
                                    }
                                }
                             }
                            break;
                        }

                } return;
            }
            // X is tried before Y, and a gap blocks only that direction. Example: from (1,1) to
            // target (3,2) with a gap at (2,1), the first tick goes down to (1,2), then the next
            // two go right; if every way is a gap, the marble stays. Indexes stay in range because
            // the target lies on the board, so X+1 never passes it.
            if (b.XTarget > b.X && b.Data[b.X + 1, b.Y] != 0)
            {
                b.RemoveFrom(b.X, b.Y);
                Draw(b.X, b.Y);
                b.X++;
                b.GoInto(b.X, b.Y);
                Draw(b.X, b.Y);
            }
            else
                if (b.XTarget < b.X && b.Data[b.X - 1, b.Y] != 0)
                {
                    b.RemoveFrom(b.X, b.Y);
                    Draw(b.X, b.Y);
                    b.X--;
                    b.GoInto(b.X, b.Y);
                    Draw(b.X, b.Y);
                }
            else
                    if (b.YTarget > b.Y && b.Data[b.X, b.Y + 1] != 0)
                    {
                        b.RemoveFrom(b.X, b.Y);
                        Draw(b.X, b.Y);
                        b.Y++;
                        b.GoInto(b.X, b.Y);
                        Draw(b.X, b.Y);
                    }
                    else
                        if (b.YTarget < b.Y && b.Data[b.X, b.Y - 1] != 0)
                        {
                            b.RemoveFrom(b.X, b.Y);
                            Draw(b.X, b.Y);
                            b.Y--;
                            b.GoInto(b.X, b.Y);
                            Draw(b.X, b.Y);
                        }

        }

        /// <summary>
        /// Starts over at level 1.
        /// </summary>
        private void menuItem2_Click(object sender, System.EventArgs e)
        {
            Level=1;
            b.Load(Path + Level + ".txt");
            Invalidate();
        }

        /// <summary>
        /// Reloads the current level, restoring its tiles and the marble.
        /// </summary>
        private void menuItem3_Click(object sender, System.EventArgs e)
        {
            b.Load(Path + Level + ".txt");
            Invalidate();
        }

        /// <summary>
        /// Skips ahead; past the last level file, Load shows the completion message.
        /// </summary>
        private void menuItem4_Click(object sender, System.EventArgs e)
        {
            Level++;
            b.Load(Path + Level + ".txt");
            Invalidate();
        }

    }
}
