using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gravitron.Tests
{
    /// <summary>
    /// Starts GameGravitron as Program does, on the stand-in device, in the test folder beside Media,
    /// and feeds keys the way the game window does.
    /// </summary>
    public class TestGame : GameGravitron
    {
        /// <summary>
        /// One sixtieth of a second: 10,000,000 ticks / 60 gives 166,666 ticks, and the remainder
        /// is dropped. The tests pass it to Update as one frame.
        /// </summary>
        public static readonly GameTime Frame = new GameTime(TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60), TimeSpan.Zero);

        public int Selected { get { return _menuSelected; } }

        public bool Exited { get { return ExitRequested; } }

        public CScene Scene
        {
            // Reads the private field "myScene" by reflection. If that field is renamed, GetField
            // gives null and this getter throws a NullReferenceException.
            get { return (CScene)typeof(GameGravitron).GetField("myScene", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this); }
        }

        /// <summary>Working folder beside Media, with no DataFile.dat unless kept.</summary>
        public static void FreshFolder(bool keepDataFile = false)
        {
            // CodeBase is a URI, so LocalPath turns it into a folder. Relative paths such as
            // "Media/..." and "DataFile.dat" then resolve beside the test assembly.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(new Uri(typeof(TestGame).Assembly.CodeBase).LocalPath));
            if (!keepDataFile) File.Delete("DataFile.dat");
            // Each test gets a new high-score object. Tests run one at a time (see the assembly
            // attribute) because this static and the working folder are shared.
            Level._HiScore = new Level.HiScore();
        }

        public static TestGame Start(bool keepDataFile = false)
        {
            FreshFolder(keepDataFile);
            TestGame game = new TestGame();
            game.StartUp();
            return game;
        }

        /// <summary>Started and past the intro, on the main menu.</summary>
        public static TestGame AtMenu(bool keepDataFile = false)
        {
            TestGame game = Start(keepDataFile);
            // Setting the state directly skips the intro.
            game.GameState = GameState.Menu;
            return game;
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++) Tick();
        }

        public void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                // The key goes down and up again before any frame runs, so this gives a tap. For a
                // held key, use Keyboard.KeyDown with Frames, as the tests do.
                Keyboard.KeyDown(key);
                Keyboard.KeyUp(key);
                Frames(2);
            }
        }

        /// <summary>NEW GAME, the number of players, then the level at that index of the list.</summary>
        public void Play(int players, int levelIndex)
        {
            Press(Keys.Enter);
            // Starts at one player: Play(1, ...) presses no Down, and Play(2, ...) presses one.
            for (int i = 1; i < players; i++) Press(Keys.Down);
            Press(Keys.Enter);
            for (int i = 0; i < levelIndex; i++) Press(Keys.Down);
            Press(Keys.Enter);
        }

        /// <summary>
        /// The number is the zero-based index into the scene's player list.
        /// </summary>
        public Player Player(int number) { return (Player)Scene.Players()[number]; }
    }

    /// <summary>A scene of the game's own classes on a flat ground, for the game's rules.</summary>
    public class TestScene : CScene
    {
        public TestScene(GameGravitron game, bool multiPlayer = false) : base(game)
        {
            // Nine equal bytes give the flat ground.
            Sol = Ground(10, 10, 10, 10, 10, 10, 10, 10, 10);
            AddObject(Sol);
            AddObject(new CLight());
            CCamera camera = new CCamera();
            camera.SetData(800, 600);
            camera.SetCamActive(this);
            AddObject(camera);
            MultiPlayerMode = multiPlayer;
            LevelGameTime = TimeSpan.FromSeconds(50);
        }

        /// <summary>A ground from a height file of these bytes, with a level's texture.</summary>
        public static CHeightmap Ground(params byte[] heights)
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, heights);
            return new CHeightmap(file, "Media/LEVEL/1 ARENA/hm");
        }

        public Player AddPlayer(int number, Vector3 position, bool ia = false)
        {
            Player player = new Player((PlayerIndex)number, number, Color.Red, position, 5.0f);
            player.Scene = this;
            player.Ia = ia;
            AddObject(player);
            return player;
        }

        public CAtom AddAtom(int type, Vector3 position)
        {
            CAtom atom = new CAtom("Media\\Models\\sphereGoldLittle", position);
            atom.SetType(type, Vector3.One);
            AddObject(atom);
            return atom;
        }

        /// <summary>Loads what was added, as GameGravitron.Init does.</summary>
        public TestScene Load()
        {
            // The shared resources load before the scene's objects do.
            RessourceManager.LoadResources(GameGravitron.ContentManager);
            LoadResources(GameGravitron.GraphicsManager, GameGravitron.ContentManager);
            return this;
        }
    }
}
