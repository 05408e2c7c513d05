/*
 * Drives the Marbles form through xUnit tests: each test writes numbered level files into its own
 * temporary folder, opens a Game on level 1 and clicks cells by pixel. A Windows Forms timer
 * started in the constructor closes every other visible form and records its title, so message
 * boxes don't block and tests can assert on their order. Send clicks a cell twice to move the
 * marble, then Run pumps messages until a condition holds while the cells it passes are logged.
 * Assertions read b.Data, indexed [x, y], and the static Game.Level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// Level is static and the form shows modal boxes, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Marbles.Tests
{
    class Game : Marbles
    {
        public void ClickCell(int x, int y)
        {
            // Aims at the centre of cell x, y: with a Block of 32, cell 2,1 is clicked at pixel
            // 80,48.
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x * Block + Block / 2, y * Block + Block / 2, 0));
        }
    }

    public class GameTests : IDisposable
    {
        /// <summary>
        /// Random folder under temp with a trailing separator, so WriteLevel and Start can append
        /// file names directly.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
        /// <summary>
        /// Titles of the closed forms, in the order they were closed.
        /// </summary>
        readonly List<string> boxes = new List<string>();
        readonly Timer closer = new Timer();
        Game game;

        public GameTests()
        {
            Directory.CreateDirectory(dir);
            // Ticks inside a message box's modal loop: records its title and closes it.
            closer.Interval = 50;
            closer.Tick += delegate
            {
                // OpenForms is copied first because closing a form removes it from that collection
                // during the loop.
                foreach (Form f in new ArrayList(Application.OpenForms))
                    if (f != game && f.Visible)
                    {
                        boxes.Add(f.Text);
                        f.Close();
                    }
            };
            closer.Start();
        }

        public void Dispose()
        {
            // The timer stops first so it can't tick while the form and folder are torn down; game
            // is set only by Start, which every test calls.
            closer.Dispose();
            game.Dispose();
            Directory.Delete(dir, true);
        }

        void WriteLevel(int level, int width, int height, params int[] codes)
        {
            // One value per line: width, height, then codes row by row with x varying fastest, so
            // WriteLevel(1, 2, 2, 1, 0, 3, 8) saves 1.txt giving Data[0,0]=1, Data[1,0]=0,
            // Data[0,1]=3, Data[1,1]=8.
            File.WriteAllText(dir + level + ".txt", width + "\n" + height + "\n" + string.Join("\n", codes) + "\n");
        }

        void Start()
        {
            // Level is static and outlives each form, so it is reset before every game; Path is
            // set before Show, and the first test expects level 1 from dir to be loaded once Start
            // returns.
            Game.Level = 1;
            game = new Game();
            game.Path = dir;
            game.Show();
        }

        void Run(Func<bool> done)
        {
            // Gives up after 300 passes of about 10 ms, roughly three seconds, without failing;
            // the caller's assertions then catch a condition that never held.
            for (int i = 0; i < 300 && !done(); i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        // Selects a cell, clicks it again, and returns the cells the marble stands on until done.
        string Send(int x, int y, Func<bool> done)
        {
            List<Point> cells = new List<Point>();
            game.ClickCell(x, y);
            game.ClickCell(x, y);
            Run(delegate
            {
                Point p = new Point(game.b.X, game.b.Y);
                // Only a change of cell is logged, so a marble that stays on one cell for several
                // ticks appears once.
                if (cells.Count == 0 || cells[cells.Count - 1] != p)
                    cells.Add(p);
                return done();
            });
            return string.Join(" ", cells.Select(p => p.X + "," + p.Y));
        }

        [Fact]
        public void StartLoadsLevelOneFromPathAndEveryShippedLevelLoads()
        {
            WriteLevel(1, 2, 2, 1, 0, 3, 8);
            Start();
            Assert.Equal(new int[,] { { 1, 3 }, { 0, 8 } }, game.b.Data);
            Assert.Equal(new Point(1, 1), new Point(game.b.X, game.b.Y));

            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Program Files", "Marbles") + Path.DirectorySeparatorChar;
            int count = Directory.GetFiles(shipped, "*.txt").Length;
            Assert.True(count >= 2);
            for (int level = 1; level <= count; level++)
            {
                Board board = new Board();
                board.Load(shipped + level + ".txt");
                // Each shipped file must hold exactly width times height codes after the two size
                // lines, and exactly one marble.
                Assert.Equal(2 + board.Width * board.Height, File.ReadAllLines(shipped + level + ".txt").Length);
                Assert.Single(board.Data.Cast<int>().Where(code => code == 8));
            }
            Assert.Empty(boxes);
        }

        [Fact]
        public void SwitchableTilesSwapAndOthersStayPut()
        {
            // Codes 1 and 2 trade places when clicked in turn; pairing cell 1 with a 3, a 7 or the
            // marble changes nothing, and clicking the gap at 5,0 leaves nothing selected.
            WriteLevel(1, 6, 1, 8, 1, 2, 3, 7, 0);
            Start();
            game.ClickCell(1, 0);
            game.ClickCell(2, 0);
            Assert.Equal(new int[,] { { 8 }, { 2 }, { 1 }, { 3 }, { 7 }, { 0 } }, game.b.Data);
            foreach (int other in new int[] { 3, 4, 0 })
            {
                game.ClickCell(1, 0);
                game.ClickCell(other, 0);
                Assert.Equal(new int[,] { { 8 }, { 2 }, { 1 }, { 3 }, { 7 }, { 0 } }, game.b.Data);
            }
            game.ClickCell(5, 0);
            Assert.False(game.b.Selected);
        }

        [Fact]
        public void MarbleRollsAcrossBeforeDownAndNeverOntoAGap()
        {
            WriteLevel(1, 3, 3,
                8, 0, 1,
                2, 1, 1,
                1, 1, 1);
            Start();
            // At 0,0 the gap on the right forces the first step down; from 0,1 the marble goes
            // across to x 2 before going down, and each tile it leaves becomes 0.
            Assert.Equal("0,0 0,1 1,1 2,1 2,2", Send(2, 2, () => game.b.X == 2 && game.b.Y == 2));
            Assert.Equal(new int[,] { { 0, 1, 1 }, { 0, 0, 1 }, { 1, 0, 8 } }, game.b.Data);
        }

        [Fact]
        public void ExitGoesOnOnlyWithEveryJewel()
        {
            WriteLevel(1, 3, 1, 8, 3, 7);
            WriteLevel(2, 3, 1, 8, 7, 3);
            Start();
            // The jewel at 1,0 is crossed before the exit, so level 1 is won and level 2 loads;
            // there the exit comes first, giving Wrong and a reload of the same level.
            Send(2, 0, () => boxes.Count == 1);
            Assert.Equal(2, Game.Level);
            Assert.Equal(new int[,] { { 8 }, { 7 }, { 3 } }, game.b.Data);

            Send(1, 0, () => boxes.Count == 2);
            Assert.Equal(new string[] { "Well Done", "Wrong" }, boxes);
            Assert.Equal(2, Game.Level);
            Assert.Equal(new int[,] { { 8 }, { 7 }, { 3 } }, game.b.Data);
        }

        [Fact]
        public void HazardOrArrowIntoAGapOrOffTheBoardLosesTheTry()
        {
            WriteLevel(1, 3, 2,
                6, 8, 15,
                0, 0, 0);
            Start();
            // Stepping on the 6 ends the try with Game Over and the board returns to the file's
            // layout.
            Send(0, 0, () => boxes.Count == 1);
            Assert.Equal(new int[,] { { 6, 0 }, { 8, 0 }, { 15, 0 } }, game.b.Data);
            // The 15 sends the marble back to 1,0, the cell it just left, which is now a gap.
            Assert.Equal("1,0 2,0 1,0", Send(2, 0, () => boxes.Count == 2));
            Assert.Equal(new int[,] { { 6, 0 }, { 8, 0 }, { 15, 0 } }, game.b.Data);
            game.ClickCell(0, 0);
            game.ClickCell(2, 0);
            Send(0, 0, () => boxes.Count == 3);
            Assert.Equal(new string[] { "Game Over", "Game Over", "Game Over" }, boxes);
            Assert.Equal(new int[,] { { 6, 0 }, { 8, 0 }, { 15, 0 } }, game.b.Data);
        }

        [Fact]
        public void ArrowsPushAndPadsCarry()
        {
            WriteLevel(1, 4, 2,
                8, 14, 16, 15,
                16, 13, 13, 12);
            Start();
            // The 14 sends it down, each 13 one cell right, the 12 up, the 15 left, and the 16 at
            // 2,0 carries it to the other 16 at 0,1, where it stops with no box; every cell passed
            // through ends as 0.
            Assert.Equal("0,0 1,0 1,1 2,1 3,1 3,0 2,0 0,1", Send(1, 0, () => game.b.X == 0 && game.b.Y == 1));
            Assert.Equal(new int[,] { { 0, 8 }, { 0, 0 }, { 0, 0 }, { 0, 0 } }, game.b.Data);
            Assert.Empty(boxes);
        }

        [Fact]
        public void GameMenuStartsRestartsAndSkipsLevels()
        {
            WriteLevel(1, 3, 1, 8, 1, 2);
            WriteLevel(2, 2, 1, 8, 1);
            Start();
            game.ClickCell(1, 0);
            game.ClickCell(2, 0);
            // Under the first menu, item 1 restores the current level, item 2 skips to the next
            // and item 0 returns to level 1.
            game.Menu.MenuItems[0].MenuItems[1].PerformClick();
            Assert.Equal(new int[,] { { 8 }, { 1 }, { 2 } }, game.b.Data);
            game.Menu.MenuItems[0].MenuItems[2].PerformClick();
            Assert.Equal(2, Game.Level);
            Assert.Equal(new int[,] { { 8 }, { 1 } }, game.b.Data);
            game.Menu.MenuItems[0].MenuItems[0].PerformClick();
            Assert.Equal(1, Game.Level);
            Assert.Equal(new int[,] { { 8 }, { 1 }, { 2 } }, game.b.Data);
        }

        [Fact]
        public void LastLevelEndsWithCongratulationsAndTheBoardStays()
        {
            WriteLevel(1, 2, 1, 8, 7);
            Start();
            // With only a level 1 file, winning shows Well Done then Congratulations, and the
            // board keeps its finished state with 11 on the exit cell.
            Send(1, 0, () => boxes.Count == 2);
            Assert.Equal(new string[] { "Well Done", "Congratulations" }, boxes);
            Assert.Equal(new int[,] { { 0 }, { 11 } }, game.b.Data);
        }
    }
}
