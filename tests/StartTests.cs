using System.Diagnostics;
using Microsoft.Xna.Framework;
using Xunit;
using Xunit.Abstractions;

namespace Gravitron.Tests
{
    public class StartTests
    {
        readonly ITestOutputHelper _out;
        public StartTests(ITestOutputHelper output) { _out = output; }

        [Fact]
        public void IntroLeadsToTheMainMenu()
        {
            TestGame game = TestGame.Start();
            Stopwatch sw = Stopwatch.StartNew();
            game.ToMainMenu();
            _out.WriteLine("ms " + sw.ElapsedMilliseconds);
            Assert.Equal(GameState.Menu, game.GameState);
            Assert.Equal(MenuType.ExitNew, game.MenuState);
            Assert.True(GameGravitron.AudioManager.IsPlayingMenuMusic());
        }
    }
}
