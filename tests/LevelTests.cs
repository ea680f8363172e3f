/*
 * Drives whole levels through TestGame's menu key presses, and checks in-game rules on TestScene
 * objects that the tests build by hand. LevelTests go from the main menu into a level and then
 * read the shared scene, players and high-score store. RuleTests call the scene's Update, a
 * Collide or one object's Update directly, so each rule shows up after a single step. Every test
 * begins with TestGame.Start or AtMenu, which resets the working folder and Level._HiScore. The
 * assembly-wide setting runs the tests one at a time, because Keyboard, the graphics and content
 * managers and the high-score store are all static.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Gravitron.Tests
{
    public class LevelTests
    {
        /// <summary>
        /// Moves every gold atom onto the player's graviton, then runs two frames so the game's own
        /// collision pass picks them up after the move.
        /// </summary>
        static void TakeAllGold(TestGame game, Player player)
        {
            foreach (CAtom atom in game.Scene.Objects().OfType<CAtom>().Where(a => a.Type == (int)AtomType.AtomGold).ToList())
                atom.Pos = player.GetGraviton.Pos;
            game.Frames(2);
        }

        [Fact]
        public void LevelsAreListedAndLoadedFromDataOrByDefault()
        {
            // GetLevelList fills the passed list by reference; the test expects exactly these two
            // names, in this order.
            ArrayList levels = new ArrayList();
            Level.GetLevelList(ref levels);
            Assert.Equal(new[] { "ARENA", "BOWL" }, levels.Cast<string>());

            TestGame game = TestGame.AtMenu();
            game.Play(1, 1); // the second level is locked: the first is played
            CScene scene = game.Scene;
            Assert.Equal(GameState.Game, game.GameState);
            Assert.Equal("ARENA", scene.LevelName);
            Assert.Equal(64, game.Player(0).GetGraviton.Pos.X, 1);
            // In a one-player game only the first of the four players is human, and the other
            // three are computer players.
            Assert.Equal(new[] { false, true, true, true }, scene.Players().Cast<Player>().Select(p => p.Ia));
            // Five planes: the four walls and one plane marked Death.
            Assert.Equal(5, scene.Objects().OfType<CPlane>().Count());
            Assert.Single(scene.Objects().OfType<CPlane>(), p => p.Death);
            // each wall of the file in its place, facing the arena, and drawn there
            Assert.Equal(new[] { new Vector3(16, 50, 128), new Vector3(240, 50, 128), new Vector3(128, 50, 16), new Vector3(128, 50, 240) },
                         scene.Objects().OfType<CPlane>().Where(p => !p.Death).Select(p => p.Pos));
            // Each wall's up vector points into the arena: the wall at X 16 faces +X, the wall at
            // 240 faces -X, and likewise on Z.
            Assert.Equal(new[] { Vector3.UnitX, -Vector3.UnitX, Vector3.UnitZ, -Vector3.UnitZ },
                         scene.Objects().OfType<CPlane>().Where(p => !p.Death).Select(p => p.ltm.Up));
            Assert.All(scene.Objects().OfType<CPlane>(), p => Assert.Equal(p.Pos, p.GetBSphere().Center));
            Assert.Single(scene.Objects().OfType<CSky>());
            // Only Y is compared, to four decimals: for (128, -200, 128) the length is about
            // 269.8, so Y is about -200 / 269.8 = -0.741.
            Assert.Equal(Vector3.Normalize(new Vector3(128, -200, 128)).Y, scene.ActivLight.Dir.Y, 4);

            // Escape returns to the menu, and unlocking level 1 in the shared store lets the same
            // keystrokes reach BOWL; the scene variable still holds the object the game reloads.
            game.Press(Keys.Escape);
            Level._HiScore.SetUnlockedLevel(1);
            game.Play(1, 1);
            Assert.Equal("BOWL", scene.LevelName);
            Assert.NotNull(scene.ActivLight);
            Assert.Equal(CamType.All_PLAYER, scene.ActivCam.Type);
            // With the default set-up, 60 atoms are placed and 20 of them are gold.
            Assert.Equal(20, scene.Objects().OfType<CAtom>().Count(a => a.Type == (int)AtomType.AtomGold));
            Assert.Equal(60, scene.Objects().OfType<CAtom>().Count());
            game.Frames(60); // the default set-up runs

            // every water plane of a file in its place
            string file = Path.GetTempFileName();
            // Each PlanDeath entry gives a Pos and a PosDir, and the Z of each Pos comes out as
            // the plane's height: Z 40 and Z 10 become water at Y 40 and Y 10, while Plan nb='0'
            // adds no walls.
            File.WriteAllText(file, "<Root>\n<Camera><Pos X='0' Y='0' Z='100'/><PosDir X='0' Y='0' Z='0'/></Camera>" +
                "<Light><Pos X='0' Y='0' Z='100'/><PosDir X='0' Y='0' Z='0'/><Color R='1' G='1' B='1' A='1'/></Light><Plan nb='0'/>" +
                "<PlanDeath nb='2'><Pos X='0' Y='0' Z='40'/><PosDir X='0' Y='0' Z='41'/><Pos X='0' Y='0' Z='10'/><PosDir X='0' Y='0' Z='11'/></PlanDeath></Root>");
            // Clear empties the scene first, so the only planes counted are the ones from this
            // file.
            scene.Clear();
            Assert.True(Level.LoadDataFromXml(scene, file, GameGravitron.GraphicsManager, null, null, null, null));
            Assert.Equal(new[] { new Vector3(0, 40, 0), new Vector3(0, 10, 0) }, scene.Objects().OfType<CPlane>().Select(p => p.Pos));
        }

        [Fact]
        public void KeyPlayerDrivesWithTheArrowsAndPadPlayerDoesNot()
        {
            TestGame game = TestGame.AtMenu();
            game.Play(1, 0);
            Vector3 start = game.Player(0).GetGraviton.Pos;
            Keyboard.KeyDown(Keys.Up);
            game.Frames(30);
            Keyboard.KeyUp(Keys.Up);
            Assert.InRange(Vector3.Distance(start, game.Player(0).GetGraviton.Pos), 0, 1); // PAD 0, not connected

            // Escape to the menu, OPTIONS as the third entry, Left to switch player 0 to KEY, then
            // Back; the next game reads the arrow keys.
            game.Press(Keys.Escape, Keys.Down, Keys.Down, Keys.Enter, Keys.Left, Keys.Back);
            game.Play(1, 0);
            start = game.Player(0).GetGraviton.Pos;
            Keyboard.KeyDown(Keys.Up);
            game.Frames(30);
            Keyboard.KeyUp(Keys.Up);
            Vector3 moved = game.Player(0).GetGraviton.Pos - start;
            Assert.True(moved.Z < -10); // the camera looks along -Z: forward for Up
            // The sideways drift stays within one unit, so Up drives straight ahead.
            Assert.InRange(moved.X, -1, 1);
        }

        [Fact]
        public void GoalCarriesTheScoreToTheNextLevel()
        {
            TestGame game = TestGame.AtMenu();
            game.Play(1, 0);
            Player me = game.Player(0);
            // Taking all the gold ends a one-player level at once, with this player as the winner.
            TakeAllGold(game, me);

            CScene scene = game.Scene;
            Assert.Equal(10, me.Points);
            Assert.Equal(InGameState.GameOver, scene.InGameState);
            Assert.Same(me, scene.GetWinner());
            Assert.False(scene.StillBonusAtom);
            // Reflection reaches the cue in the private field; reading it again after two frames
            // shows that no new cue has been started in its place.
            FieldInfo levelWin = typeof(AudioManager).GetField("_levelWin", BindingFlags.NonPublic | BindingFlags.Instance);
            Cue winCue = (Cue)levelWin.GetValue(GameGravitron.AudioManager);
            Assert.True(winCue.IsPlaying);
            winCue.Stop(AudioStopOptions.AsAuthored); // the jingle has ended: GOAL stays, the jingle is not played again
            game.Frames(2);
            Assert.False(((Cue)levelWin.GetValue(GameGravitron.AudioManager)).IsPlaying);
            // The carried total adds the whole seconds left on the clock, cut down by the int
            // cast: 10 points with 42.7 s left gives 52.
            int total = me.Points + (int)scene.LevelGameTime.TotalSeconds;
            game.Press(Keys.Enter);
            Assert.Equal(total, game.TotalPoints);
            // After ARENA, MenuData records level 2, and the same scene object is reloaded as BOWL
            // and is back in play.
            Assert.Equal(2, game.MenuData.Level);
            Assert.Equal("BOWL", scene.LevelName);
            Assert.Equal(InGameState.Game, scene.InGameState);
        }

        [Fact]
        public void GameOverEntersTheNameAndUnlocksTheReachedLevel()
        {
            // Winning ARENA and pressing Enter moves on to BOWL with the points carried; setting
            // BOWL's clock to zero makes the next frames end the game on time.
            TestGame game = TestGame.AtMenu();
            game.Play(1, 0);
            TakeAllGold(game, game.Player(0));
            game.Press(Keys.Enter);
            int total = game.TotalPoints;
            game.Scene.LevelGameTime = TimeSpan.Zero;
            game.Frames(2);
            Assert.Equal(InGameState.GameOver, game.Scene.InGameState);

            // Enter on GAME OVER opens name entry and stores the level reached, index 1, as
            // unlocked.
            game.Press(Keys.Enter);
            Assert.Equal(GameState.Menu, game.GameState);
            Assert.Equal(MenuType.EnterHallOfFame, game.MenuState);
            Assert.Equal(1, Level._HiScore.DataScore.unlockedLevel);
            // These eight presses edit the letters of the name; name entry is still open after
            // them, and the ninth Enter confirms and opens the Hall of Fame.
            game.Press(Keys.Down, Keys.Enter, Keys.Enter, Keys.Back, Keys.Up, Keys.Enter, Keys.Enter, Keys.Enter);
            Assert.Equal(MenuType.EnterHallOfFame, game.MenuState);
            game.Press(Keys.Enter);
            Assert.Equal(MenuType.HallOfFame, game.MenuState);

            // A fresh HiScore reads DataFile.dat again, so the name and the total are checked as
            // saved on disk, not only as held in memory.
            Level._HiScore = new Level.HiScore();
            Level.Score saved = (Level.Score)Level._HiScore.DataScore.scores[0];
            Assert.Equal("BAAAA", saved.name);
            Assert.Equal(total, saved.val);
        }

        [Fact]
        public void PauseFreezesTheLevelAndBackLeavesIt()
        {
            TestGame game = TestGame.AtMenu();
            game.Play(1, 0);
            // P pauses the game; the clock does not move over 30 paused frames, and after P again
            // it counts down.
            game.Press(Keys.P);
            Assert.Equal(GameState.Pause, game.GameState);
            TimeSpan left = game.Scene.LevelGameTime;
            game.Frames(30);
            Assert.Equal(left, game.Scene.LevelGameTime);
            game.Press(Keys.P);
            Assert.Equal(GameState.Game, game.GameState);
            Assert.True(game.Scene.LevelGameTime < left);

            // Back during play leaves the level for the main menu.
            game.Press(Keys.Back);
            Assert.Equal(GameState.Menu, game.GameState);
            Assert.Equal(MenuType.ExitNew, game.MenuState);
        }

        [Fact]
        public void ZoomAndLightKeysMoveTheCameraAndTheLight()
        {
            TestGame game = TestGame.AtMenu();
            game.Play(1, 0);
            CCamera camera = game.Scene.ActivCam;
            // Each frame with A held lowers linkedZoom by 1, and each frame with Q held raises it
            // by 1: 5 frames of A and 3 of Q leave zoom - 2.
            float zoom = camera.linkedZoom;
            Keyboard.KeyDown(Keys.A);
            game.Frames(5);
            Keyboard.KeyUp(Keys.A);
            Assert.Equal(zoom - 5, camera.linkedZoom);
            Keyboard.KeyDown(Keys.Q);
            game.Frames(3);
            Keyboard.KeyUp(Keys.Q);
            Assert.Equal(zoom - 2, camera.linkedZoom);

            Vector3 dir = game.Scene.ActivLight.Dir;
            // Holding L turns the light about Y; 180 frames make half a turn, one degree a frame,
            // which flips X and keeps Y.
            Keyboard.KeyDown(Keys.L);
            game.Frames(180);
            Keyboard.KeyUp(Keys.L);
            Assert.Equal(-dir.X, game.Scene.ActivLight.Dir.X, 3); // half a turn around Y
            Assert.Equal(dir.Y, game.Scene.ActivLight.Dir.Y, 3);
            // M tilts the light and so changes Y, which L leaves alone.
            Keyboard.KeyDown(Keys.M);
            game.Frames(10);
            Keyboard.KeyUp(Keys.M);
            Assert.NotEqual(dir.Y, game.Scene.ActivLight.Dir.Y, 3);
        }

        [Fact]
        public void TwoPlayerGameEndsWithAWinner()
        {
            TestGame game = TestGame.AtMenu();
            // Play(2, 0) presses Down once to pick two players, so the second player is human too.
            game.Play(2, 0);
            Assert.True(game.Scene.MultiPlayerMode);
            // Player 1 takes all the gold, so the game ends with player 1 as the winner.
            TakeAllGold(game, game.Player(1));
            Assert.Equal(InGameState.GameOver, game.Scene.InGameState);
            Player winner = game.Scene.GetWinner();
            Assert.Equal(1, winner.PlayerNumber);
            Assert.False(winner.Ia);

            // A two-player game goes back to the menu on Enter and carries no total.
            game.Press(Keys.Enter);
            Assert.Equal(GameState.Menu, game.GameState);
            Assert.Equal(0, game.TotalPoints);
        }
    }

    /// <summary>
    /// Each test builds a TestScene on the flat 3 x 3 ground of height 10 and steps it, or one of
    /// its objects, by one 1/60 s frame at a time.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// The middle of the 256-wide ground, at Y 12, just above the flat height of 10.
        /// </summary>
        static readonly Vector3 Center = new Vector3(128, 12, 128);

        [Fact]
        public void AtomCollisionsScoreFattenOrCatch()
        {
            // Three atoms sit on the player at once. The gold one scores 1 and is removed, and the
            // type-0 atom, which matches player 0, is eaten: it takes the graviton to scale 1.2
            // and to mass 6 from the 5 passed to AddPlayer, and cuts acceleration to 0.9. The
            // type-1 atom is caught, so it stays in the scene with the graviton as its Owner.
            TestScene scene = new TestScene(TestGame.Start());
            Player me = scene.AddPlayer(0, Center);
            CAtom gold = scene.AddAtom((int)AtomType.AtomGold, Center), own = scene.AddAtom(0, Center), foreign = scene.AddAtom(1, Center);
            scene.Load().Update(TestGame.Frame);

            Assert.Equal(1, me.Points);
            Assert.DoesNotContain(gold, scene.Objects().Cast<object>());
            Assert.DoesNotContain(own, scene.Objects().Cast<object>());
            Assert.Equal(1.2f, me.GetGraviton.ScaleF, 3);
            Assert.Equal(6f, me.GetGraviton.Mass);
            Assert.Equal(0.9f, me.Acceleration.X, 3);
            Assert.Same(me.GetGraviton, foreign.Owner);
            Assert.Contains(foreign, scene.Objects().Cast<object>());
        }

        [Fact]
        public void OwnAtomAtTheEndOfThePushExplodesTheGraviton()
        {
            TestScene scene = new TestScene(TestGame.Start());
            Player me = scene.AddPlayer(0, Center);
            scene.AddPlayer(1, new Vector3(30, 12, 30));
            scene.AddAtom(0, Center);
            scene.AddAtom((int)AtomType.AtomGold, new Vector3(200, 12, 200));
            scene.Load();
            // AccelerationDec takes 0.95 off and leaves 0.05, which is less than the 0.1 an own
            // atom takes (1 to 0.9 in the test above), so eating the atom empties the push and
            // kills the player.
            me.AccelerationDec = 0.95f;
            scene.Update(TestGame.Frame);
            Assert.True(me.Dead);
            Assert.Equal(InGameState.ExplodeGraviton, scene.InGameState);

            // On the next frame, the explosion state switches the camera to turning around the
            // scene and makes the graviton swell.
            float scale = me.GetGraviton.ScaleF;
            scene.Update(TestGame.Frame);
            Assert.Equal(CamType.ROTATE_ARROUND, scene.ActivCam.Type);
            Assert.True(me.GetGraviton.ScaleF > scale);
        }

        [Fact]
        public void WaterKillsAndWallsBounce()
        {
            TestGame.Start();
            Player swimmer = new Player(PlayerIndex.One, 0, Color.Red, new Vector3(50, 40.5f, 50), 5.0f);
            Player runner = new Player(PlayerIndex.One, 0, Color.Red, new Vector3(12.5f, 50, 50), 5.0f);
            RessourceManager.LoadResources(GameGravitron.ContentManager);
            swimmer.LoadResources(GameGravitron.GraphicsManager, GameGravitron.ContentManager);
            runner.LoadResources(GameGravitron.GraphicsManager, GameGravitron.ContentManager);
            runner.GetGraviton.Pos = new Vector3(10.5f, 50, 50); // moving -X at 2 a frame

            // A plane marked Death kills whatever it touches; the swimmer's centre is only 0.5
            // above the water at Y 40.
            CPlane water = new CPlane("", new Vector3(0, 40, 0), Vector3.UnitY);
            water.Death = true;
            Assert.True(water.Collide(swimmer.GetGraviton));
            Assert.True(swimmer.Dead);

            CPlane wall = new CPlane("", new Vector3(10, 0, 0), Vector3.UnitX);
            wall.Friction = 0.5f;
            // The same kind of wall placed far off at X -100 does not touch the runner.
            Assert.False(new CPlane("", new Vector3(-100, 0, 0), Vector3.UnitX).Collide(runner.GetGraviton));
            // The wall at X 10 faces +X, and the graviton at 10.5 reaches it; its velocity of (-2,
            // 0, 0) is reflected to +2 and halved by Friction 0.5, giving (1, 0, 0).
            Assert.True(wall.Collide(runner.GetGraviton));
            Assert.Equal(new Vector3(1, 0, 0), runner.GetGraviton.Velocity);
            Assert.False(runner.Dead);
        }

        [Fact]
        public void GravitonsOfEqualMassExchangeTheirSpeed()
        {
            TestScene scene = new TestScene(TestGame.Start());
            Graviton still = scene.AddPlayer(0, new Vector3(0, 10, 0)).GetGraviton;
            Graviton moving = scene.AddPlayer(1, new Vector3(3.5f, 10, 0)).GetGraviton;
            Graviton far = scene.AddPlayer(2, new Vector3(50, 10, 0)).GetGraviton;
            scene.Load();
            // Moving Pos from 3.5 to 1.5 gives this graviton a velocity of -2 along X.
            moving.Pos = new Vector3(1.5f, 10, 0);

            Assert.False(still.Collide(far));
            // Equal masses of 5 swap their velocities, so the still graviton takes (-2, 0, 0) and
            // the moving one stops; the one at X 50 is out of reach.
            Assert.True(still.Collide(moving));
            Assert.Equal(new Vector3(-2, 0, 0), still.Velocity);
            Assert.Equal(Vector3.Zero, moving.Velocity);
        }

        [Fact]
        public void AtomsAreDrawnInThenOrbitTheirCatcher()
        {
            TestScene scene = new TestScene(TestGame.Start());
            Player me = scene.AddPlayer(0, Center);
            CAtom near = scene.AddAtom(1, Center + new Vector3(5, 0, 0)), far = scene.AddAtom(1, Center + new Vector3(20, 0, 0));
            scene.Load();

            near.Update(scene, TestGame.Frame);
            far.Update(scene, TestGame.Frame);
            Assert.Equal(4.75f, Vector3.Distance(near.Pos, Center), 3); // mass 5 draws it in by 5/20
            Assert.Equal(20f, Vector3.Distance(far.Pos, Center), 3);

            // Once linked, the atom orbits: each update keeps it at its Radius from the centre and
            // moves it along the orbit.
            me.GetGraviton.LinkAtom(far);
            for (int i = 0; i < 3; i++)
            {
                Vector3 before = far.Pos;
                far.Update(scene, TestGame.Frame);
                Assert.Equal(far.Radius, Vector3.Distance(far.Pos, Center), 3);
                Assert.NotEqual(before, far.Pos);
            }
        }

        [Fact]
        public void WinnerIsTheBestAliveAndHiScoreTheBestHuman()
        {
            TestScene scene = new TestScene(TestGame.Start());
            Player human = scene.AddPlayer(0, Center), computer = scene.AddPlayer(1, Center, ia: true);
            Player deadHuman = scene.AddPlayer(2, Center);
            human.Points = 3;
            computer.Points = 5;
            deadHuman.Points = 4;
            deadHuman.Dead = true;

            // GetWinner ranks only the living, computer players included, so the computer's 5
            // wins. GetPlayerHiScore ranks only humans, dead or alive, so the dead human's 4 beats
            // 3. Once every player is dead, there is no winner.
            Assert.Same(computer, scene.GetWinner());
            Assert.Same(deadHuman, scene.GetPlayerHiScore());
            human.Dead = computer.Dead = true;
            Assert.Null(scene.GetWinner());
        }

        [Fact]
        public void LevelEndsWhenTheHumansDieButAMultiPlayerLevelHasNoTimer()
        {
            // With one player, the level ends as soon as every human is dead, even while a
            // computer player lives.
            TestScene single = new TestScene(TestGame.Start());
            Player me = single.AddPlayer(0, Center);
            single.AddPlayer(1, new Vector3(30, 12, 30), ia: true);
            single.AddAtom((int)AtomType.AtomGold, new Vector3(200, 12, 200));
            single.Load().Update(TestGame.Frame);
            Assert.Equal(InGameState.Game, single.InGameState);
            me.Dead = true;
            single.Update(TestGame.Frame);
            Assert.Equal(InGameState.GameOver, single.InGameState);

            // In multiplayer, a clock already at zero neither ends the level nor goes below zero.
            TestScene multi = new TestScene(TestGame.Start(), multiPlayer: true);
            multi.AddPlayer(0, Center);
            multi.AddPlayer(1, new Vector3(30, 12, 30));
            multi.AddAtom((int)AtomType.AtomGold, new Vector3(200, 12, 200));
            multi.LevelGameTime = TimeSpan.Zero;
            multi.Load().Update(TestGame.Frame);
            Assert.Equal(InGameState.Game, multi.InGameState);
            Assert.Equal(TimeSpan.Zero, multi.LevelGameTime);
        }
    }
}
