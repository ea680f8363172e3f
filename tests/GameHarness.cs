using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gravitron.Tests
{
    /// <summary>
    /// Starts GameGravitron as Program does, on the stand-in device, in a fresh working folder beside Media,
    /// and feeds keys the way the game window does.
    /// </summary>
    public class TestGame : GameGravitron
    {
        public int Selected { get { return _menuSelected; } }

        public static TestGame Start(bool freshDataFile = true)
        {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(new Uri(typeof(TestGame).Assembly.CodeBase).LocalPath));
            if (freshDataFile) File.Delete("DataFile.dat");
            Level._HiScore = new Level.HiScore();
            TestGame game = new TestGame();
            game.StartUp();
            return game;
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++) Tick();
        }

        public void Press(Keys key, int framesAfter = 2)
        {
            Keyboard.KeyDown(key);
            Keyboard.KeyUp(key);
            Frames(framesAfter);
        }

        public void ToMainMenu()
        {
            for (int i = 0; i < 2000 && GameState != GameState.Menu; i++) Tick();
        }

        public bool Exited { get { return ExitRequested; } }

        public CScene Scene
        {
            get { return (CScene)typeof(GameGravitron).GetField("myScene", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this); }
        }
    }
}
