/*
 * Walks the main menu, the options, rules and hall-of-fame screens, and the full-screen switch by
 * key presses through TestGame, then checks the menu state, the selection, the saved options and
 * the drawn pixels. The presses reach the main menu's entries by index: 0 NEW GAME, 1 HALL OF
 * FAME, 2 OPTIONS, 3 RULES and 4 EXIT. Back on a sub-screen returns to the main menu, and Back on
 * the main menu ends the game.
 */
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Gravitron.Tests
{
    public class MenuTests
    {
        [Fact]
        public void ArrowsMoveTheSelectionAndBackAtTheTopEndsTheGame()
        {
            TestGame game = TestGame.AtMenu();
            // Five presses of Down from the top stop at the last entry, index 4.
            game.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down);
            Assert.Equal(4, game.Selected);
            game.Press(Keys.Up);
            Assert.Equal(3, game.Selected);
            // Escape on the main menu leaves the game on the main menu.
            game.Press(Keys.Escape);
            Assert.Equal(MenuType.ExitNew, game.MenuState);

            game.Press(Keys.Up, Keys.Up, Keys.Enter); // HALL OF FAME
            Assert.Equal(MenuType.HallOfFame, game.MenuState);
            // Back from the Hall of Fame only returns to the main menu; the exit request is set by
            // Back on the main menu itself.
            game.Press(Keys.Back);
            Assert.Equal(MenuType.ExitNew, game.MenuState);
            Assert.False(game.Exited);
            game.Press(Keys.Back);
            Assert.True(game.Exited);
        }

        [Fact]
        public void ExitEndsTheGame()
        {
            TestGame game = TestGame.AtMenu();
            // Enter on entry 4, EXIT, ends the game at once.
            game.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
            Assert.True(game.Exited);
        }

        [Fact]
        public void OptionsAreSavedAndShownAtTheNextStart()
        {
            TestGame game = TestGame.AtMenu();
            game.Press(Keys.Down, Keys.Down, Keys.Enter);
            Assert.Equal(MenuType.Options, game.MenuState);
            game.Press(Keys.Left, Keys.Left); // PAD 0, KEY, then no further
            game.Press(Keys.Down, Keys.Right, Keys.Right, Keys.Right); // PAD 1 to PAD 3, then no further
            // The pads start as 0, 1, 2, 3, and -1 means KEY; Right stops at 3, so player 0
            // becomes KEY and player 1 moves from 1 to 3.
            Assert.Equal(new[] { -1, 3, 2, 3 }, game.MenuData.Pad);
            Assert.Equal("KEY", game.MenuData.GetPadStr(game.MenuData.Pad[0]));

            // A second game, started with the file kept, reads the same pads back from
            // DataFile.dat.
            TestGame restarted = TestGame.AtMenu(keepDataFile: true);
            Assert.Equal(new[] { -1, 3, 2, 3 }, restarted.MenuData.Pad);
        }

        [Fact]
        public void RulesPageThroughTheThreeHelpPages()
        {
            TestGame game = TestGame.AtMenu();
            // RULES shows one help page per Enter, starting at page 0; Enter on the last page,
            // index 2, stays on that page.
            game.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
            Assert.Equal(MenuType.Info, game.MenuState);
            Assert.Equal(0, game.Selected);
            game.Press(Keys.Enter);
            Assert.Equal(1, game.Selected);
            game.Press(Keys.Enter, Keys.Enter);
            Assert.Equal(2, game.Selected);
            // The third page holds the help3 texture, the same instance that ContentManager
            // returns for that name.
            Assert.Same(GameGravitron.ContentManager.Load<Texture2D>("Media/Textures/help3"), game._helpBitmap[game.Selected]);
            game.Press(Keys.Back);
            Assert.Equal(MenuType.ExitNew, game.MenuState);
        }

        [Fact]
        public void HallOfFameListsTheSavedScores()
        {
            // The scores are added before the game starts and the file is kept, so the game reads
            // them from DataFile.dat.
            TestGame.FreshFolder();
            Level._HiScore.AddScore("ALICE", 30);
            Level._HiScore.AddScore("BOB", 10);
            TestGame game = TestGame.AtMenu(keepDataFile: true);
            game.Press(Keys.Down, Keys.Enter);
            // One more frame draws the Hall of Fame into the back buffer for the pixel checks.
            game.Frames(1);

            Assert.Equal(MenuType.HallOfFame, game.MenuState);
            Assert.Equal("ALICE", ((Level.Score)Level._HiScore.DataScore.scores[0]).name);
            Assert.Equal(10, ((Level.Score)Level._HiScore.DataScore.scores[1]).val);
            // one row a score, name at a quarter of the width, 60 pixels a row below a quarter of the height + 60
            System.Drawing.Bitmap screen = GameGravitron.GraphicsManager.GraphicsDevice.BackBuffer;
            // x is 5 pixels into the name column and y is 20 pixels into the first row; on an 800
            // x 600 buffer these would be (205, 230), then (205, 290) and (205, 350).
            int x = screen.Width / 4 + 5, y = screen.Height / 4 + 60 + 20;
            Assert.Equal(System.Drawing.Color.Black.ToArgb(), screen.GetPixel(x, y).ToArgb());
            Assert.Equal(System.Drawing.Color.Black.ToArgb(), screen.GetPixel(x, y + 60).ToArgb());
            // The third row holds no score, so it shows the same background colour the start test
            // finds.
            Assert.Equal(System.Drawing.Color.FromArgb(0, 191, 255).ToArgb(), screen.GetPixel(x, y + 120).ToArgb());
        }

        [Fact]
        public void AltEnterTogglesFullScreenAndBack()
        {
            TestGame game = TestGame.AtMenu();
            PresentationParameters pp = GameGravitron.GraphicsManager.GraphicsDevice.PresentationParameters;
            Assert.True(pp.IsFullScreen);
            // Alt stays held across both presses, so each Enter is read as Alt+Enter.
            Keyboard.KeyDown(Keys.LeftAlt);
            game.Press(Keys.Enter);
            Assert.False(pp.IsFullScreen);
            Assert.Equal(800, pp.BackBufferWidth);
            Assert.Equal(600, pp.BackBufferHeight);
            // The projection follows the new buffer: M22 / M11 equals the aspect ratio 800 / 600,
            // about 1.333.
            Assert.Equal(800f / 600f, game.Scene.ActivCam.Projection.M22 / game.Scene.ActivCam.Projection.M11, 3);
            // The fourth player's score is placed at X 660 for the 800-wide window.
            Assert.Equal(660, game.Player(3).ScorePosX);
            game.Press(Keys.Enter);
            Keyboard.KeyUp(Keys.LeftAlt);
            Assert.True(pp.IsFullScreen);
            // Back in full screen, the buffer takes the width of the first adapter's current
            // display mode.
            Assert.Equal(GraphicsAdapter.Adapters[0].CurrentDisplayMode.Width, pp.BackBufferWidth);
        }
    }

    /// <summary>
    /// FreshFolder deletes DataFile.dat and replaces Level._HiScore, so each test begins with an
    /// empty store.
    /// </summary>
    public class HiScoreTests
    {
        /// <summary>
        /// Copies the stored values in list order, for comparison with an expected array.
        /// </summary>
        static int[] Values()
        {
            int[] values = new int[Level._HiScore.DataScore.scores.Count];
            for (int i = 0; i < values.Length; i++) values[i] = ((Level.Score)Level._HiScore.DataScore.scores[i]).val;
            return values;
        }

        [Fact]
        public void AddScoreKeepsFiveInFallingOrder()
        {
            TestGame.FreshFolder();
            // AddScore returns the index where the score went, keeping at most five values in
            // falling order. 20 goes to 0, 10 to 1, 40 to 0, 15 to 2, between 20 and 10, and 5 to
            // 4. 50 goes to 0 and pushes 5 out, and 1, below all five, is not kept and gives -1.
            Assert.Equal(0, Level._HiScore.AddScore("", 20));
            Assert.Equal(1, Level._HiScore.AddScore("", 10));
            Assert.Equal(0, Level._HiScore.AddScore("", 40));
            Assert.Equal(2, Level._HiScore.AddScore("", 15));
            Assert.Equal(4, Level._HiScore.AddScore("", 5));
            Assert.Equal(0, Level._HiScore.AddScore("", 50));
            Assert.Equal(new[] { 50, 40, 20, 15, 10 }, Values());
            Assert.Equal(-1, Level._HiScore.AddScore("", 1));
            Assert.Equal(new[] { 50, 40, 20, 15, 10 }, Values());
        }

        [Fact]
        public void ScoreNamePadAndUnlockedLevelAreSaved()
        {
            TestGame.FreshFolder();
            Level._HiScore.AddScore("", 20);
            // Naming index 3 while only one score is stored adds nothing, and unlocking 0 after 1
            // leaves 1 as the unlocked level.
            Level._HiScore.SetScoreName(0, "ZEPHY");
            Level._HiScore.SetScoreName(3, "NOONE");
            Level._HiScore.SetPad(2, -1);
            Level._HiScore.SetUnlockedLevel(1);
            Level._HiScore.SetUnlockedLevel(0);

            // A fresh HiScore reads back what the setters wrote to DataFile.dat.
            Level._HiScore = new Level.HiScore();
            Assert.Equal("ZEPHY", ((Level.Score)Level._HiScore.DataScore.scores[0]).name);
            Assert.Single(Level._HiScore.DataScore.scores);
            Assert.Equal(-1, Level._HiScore.GetPad(2));
            Assert.Equal(1, Level._HiScore.DataScore.unlockedLevel);
        }

        [Fact]
        public void UnreadableDataFileLeavesTheDefaults()
        {
            TestGame.FreshFolder();
            // With this text in the data file, the store shows the defaults: no scores, level 0
            // unlocked, and pad 3 for player 3.
            File.WriteAllText("DataFile.dat", "not a score file");
            Assert.Empty(Level._HiScore.DataScore.scores);
            Assert.Equal(0, Level._HiScore.DataScore.unlockedLevel);
            Assert.Equal(3, Level._HiScore.GetPad(3));
        }
    }
}
