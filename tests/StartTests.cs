/*
 * Checks start-up and the low-level parts that levels build on: the intro reaching the menu,
 * heightmap heights and normals, model loading through RessourceManager, and the acceleration that
 * keeps a player alive. Each heightmap comes from TestScene.Ground, whose bytes form a square grid
 * stretched over 256 units.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Gravitron.Tests
{
    public class StartTests
    {
        [Fact]
        public void IntroEndsOnTheMainMenuOverTheMovingDemo()
        {
            TestGame game = TestGame.Start();
            // The intro runs for up to 2000 frames and stops as soon as the menu appears.
            for (int i = 0; i < 2000 && game.GameState != GameState.Menu; i++) game.Frames(1);

            Assert.Equal(GameState.Menu, game.GameState);
            Assert.Equal(MenuType.ExitNew, game.MenuState);
            Assert.True(GameGravitron.AudioManager.IsPlayingMenuMusic());
            // Pixel (5, 300), at the left edge, shows the menu's background colour.
            System.Drawing.Color background = GameGravitron.GraphicsManager.GraphicsDevice.BackBuffer.GetPixel(5, 300);
            Assert.Equal(System.Drawing.Color.FromArgb(0, 191, 255).ToArgb(), background.ToArgb());
            // Player 1 of the demo behind the menu keeps moving.
            Vector3 before = game.Player(1).GetGraviton.Pos;
            game.Frames(10);
            Assert.NotEqual(before, game.Player(1).GetGraviton.Pos);
        }

        [Fact]
        public void HeightmapGivesInterpolatedHeightsInsideOnly()
        {
            CHeightmap ground = TestScene.Ground(0, 0, 0, 0, 10, 0, 0, 0, 0); // 3 x 3 over 256: a peak of 10 in the middle
            Vector3 pos = new Vector3(7, 7, 7);

            // The grid points sit at 0, 128 and 256, so (128, 128) is on the peak; the Y passed in
            // is ignored, and X and Z are kept.
            Assert.True(ground.GetHeight(new Vector3(128, 99, 128), ref pos));
            Assert.Equal(new Vector3(128, 10, 128), pos);
            // (64, 64) is the middle of a cell whose corners are 0, 0, 0 and 10, so the bilinear
            // height is 10 / 4 = 2.5; (192, 128) is halfway along an edge from 10 to 0, giving 5.
            Assert.True(ground.GetHeight(new Vector3(64, 0, 64), ref pos));
            Assert.Equal(2.5f, pos.Y, 3);
            Assert.True(ground.GetHeight(new Vector3(192, 0, 128), ref pos));
            Assert.Equal(5f, pos.Y, 3);

            pos = new Vector3(7, 7, 7);
            // An X below 0 or a Z of 256 is outside the ground, and pos is left as it was.
            Assert.False(ground.GetHeight(new Vector3(-1, 0, 128), ref pos));
            Assert.False(ground.GetHeight(new Vector3(128, 0, 256), ref pos));
            Assert.Equal(new Vector3(7, 7, 7), pos);
        }

        [Fact]
        public void HeightmapNormalLeansDownhillInsideOnly()
        {
            Vector3 normal = Vector3.Zero;
            Assert.True(TestScene.Ground(5, 5, 5, 5).GetNormal(new Vector3(100, 0, 100), ref normal));
            Assert.Equal(Vector3.UnitY, normal);

            // Rows of 0 then 64 rise by 64 over 256 along X, so the normal is (-64, 256, 0)
            // normalised and leans toward -X, downhill.
            Assert.True(TestScene.Ground(0, 64, 0, 64).GetNormal(new Vector3(100, 0, 100), ref normal)); // rising along X
            Assert.Equal(Vector3.Normalize(new Vector3(-64, 256, 0)).X, normal.X, 4);
            Assert.Equal(0f, normal.Z, 4);

            normal = Vector3.Zero;
            // X 300 is past the ground, and normal is left untouched.
            Assert.False(TestScene.Ground(5, 5, 5, 5).GetNormal(new Vector3(300, 0, 100), ref normal));
            Assert.Equal(Vector3.Zero, normal);
        }

        [Fact]
        public void RessourceManagerGivesOnlyLoadedModels()
        {
            TestGame.Start();
            Model model = null;
            // AddModel only records the name; GetModel fails and leaves model null until
            // LoadResources loads it.
            RessourceManager.AddModel("Media/Models/Graviton");
            Assert.False(RessourceManager.GetModel("Media/Models/Graviton", ref model));
            Assert.Null(model);

            RessourceManager.LoadResources(GameGravitron.ContentManager);
            Assert.True(RessourceManager.GetModel("Media/Models/Graviton", ref model));
            // The model is the one ContentManager returns for that name, and a name that was never
            // added fails.
            Assert.Same(GameGravitron.ContentManager.Load<Model>("Media/Models/Graviton"), model);
            Assert.False(RessourceManager.GetModel("Media/Models/Nothing", ref model));
            Assert.NotNull(RessourceManager._EffectSeries.Techniques["ShadowedTerrain"]);
        }

        [Fact]
        public void AccelerationDecKillsAtZero()
        {
            TestGame.Start();
            Player player = new Player(PlayerIndex.One, 0, Color.Red, Vector3.Zero, 5.0f);

            // Each set of AccelerationDec takes that much off Acceleration, which starts at 1
            // here: two steps of 0.5 reach zero, and the player dies.
            player.AccelerationDec = 0.5f;
            Assert.False(player.Dead);
            Assert.Equal(0.5f, player.Acceleration.X, 4);
            player.AccelerationDec = 0.5f;
            Assert.True(player.Dead);
        }
    }
}
