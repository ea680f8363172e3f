/*
 * Runs the game's top-level loop for Gravitron on XNA: an intro fade sequence, a menu system,
 * gameplay, pause and full-screen switching. Update first rolls the keyboard and gamepad snapshots
 * forward, then routes on GameState to UpdateMenu or UpdateGame. Draw routes on the same state to
 * DrawIntro, DrawMenu or DrawGame. The intro's state changes happen inside DrawIntro, and menu
 * choices and game-over handling change GameState and MenuState. Both states feed Init, which
 * clears the shared CScene and rebuilds it as either the menu background level or the chosen game
 * level.
 */
using System;
using System.Collections;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Gravitron
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class GameGravitron : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Draws the full-screen tinted quad used by the intro fades; created lazily in Initialize.
        /// </summary>
        private SpriteBatch _batchSprite;
        /// <summary>
        /// Previous frame's keyboard snapshot; the edge helpers compare it with
        /// _currentKeyboardState, so Update must copy current into last before polling again.
        /// </summary>
        public static KeyboardState _lastKeyboardState = new KeyboardState();
        /// <summary>
        /// Previous frame's snapshot of gamepad one, paired with _currentGamePadState for press and
        /// stick-crossing detection.
        /// </summary>
        public static GamePadState  _lastGamePadState = new GamePadState();
        public static KeyboardState _currentKeyboardState = new KeyboardState();
        public static GamePadState _currentGamePadState = new GamePadState();
        /// <summary>
        /// Stays true only if every adapter reports a hardware pixel shader profile of at least
        /// 2.0; set by CheckShaderCompatibility.
        /// </summary>
        public static bool Shader20; // is the computer graphic card shader 2.0 compatible
        public static GraphicsDeviceManager GraphicsManager;
        public GameState GameState;
        /// <summary>
        /// GameState to restore when pause ends, and the screen Draw shows under the PAUSED
        /// overlay.
        /// </summary>
        protected GameState _prePauseGameState;
        public static ContentManager ContentManager;
        private CScene myScene;
        // Menu stuff
        public static AudioManager AudioManager;
        /// <summary>
        /// Which menu screen UpdateMenu and DrawMenu handle while GameState is Menu.
        /// </summary>
        public MenuType MenuState;
        /// <summary>
        /// Player count, level number and per-player pad choices, read by Level.LoadLevel when a
        /// game starts.
        /// </summary>
        public MenuData MenuData;
        /// <summary>
        /// Highlighted row of the current menu screen; UpdateMenu keeps it within 0 to
        /// _menuSelectedMax - 1.
        /// </summary>
        protected int _menuSelected;
        /// <summary>
        /// Number of selectable rows on the current screen; 0 (Hall of Fame) leaves Up and Down
        /// with no effect.
        /// </summary>
        protected int _menuSelectedMax;
        /// <summary>
        /// Points carried over a run of single-player levels; added to at each level won and
        /// cleared when the run ends.
        /// </summary>
        protected int _totalPoints;
        /// <summary>
        /// Current x of the scrolling credits line, lowered by one each menu frame.
        /// </summary>
        protected float _scrollX;
        /// <summary>
        /// Start x of the scroll, equal to the back-buffer width that ToggleFullScreen last chose.
        /// </summary>
        protected float _scrollXInit;
        protected string _scrollText;
        private SpriteBatch _batchBitmap;
        public Texture2D[] _helpBitmap;
        /// <summary>
        /// Latch so that holding Alt+Enter toggles full screen only once until Enter is released.
        /// </summary>
        private bool _justWentFullScreen;
        /// <summary>
        /// Index into _diffCharHOF of the character currently offered for the next name letter.
        /// </summary>
        protected int _indiceCharHOF;
        /// <summary>
        /// Characters offered for a Hall of Fame name: 26 letters and a space, so indices run 0 to
        /// 26.
        /// </summary>
        protected string _diffCharHOF;
        /// <summary>
        /// Row in the high-score table being named, or -1 when no new score is pending.
        /// </summary>
        protected int _hiScorePosHOF;
        protected string _hiScoreCurrName;
        /// <summary>
        /// Texture drawn stretched over the whole screen and tinted by _colorIntro for the intro
        /// fades.
        /// </summary>
        private Texture2D _texEmpty;
        /// <summary>
        /// RGBA tint for the intro, with components in 0 to 1; the intro stages ramp it up and down
        /// each frame.
        /// </summary>
        private Vector4 _colorIntro;

        /// <summary>
        /// True only on the frame the key goes from up to down, so holding a key gives a single
        /// press.
        /// </summary>
        private bool ButtonKeyboardPressed(Keys key)
        {
            if (_currentKeyboardState.IsKeyDown(key) && !_lastKeyboardState.IsKeyDown(key))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only on the frame button A changes from released to pressed on pad one.
        /// </summary>
        private bool ButtonPadAPressed()
        {
            GamePadButtons gpb = _currentGamePadState.Buttons;
            if (gpb.A == ButtonState.Pressed)
            {
                if (_lastGamePadState.Buttons.A == ButtonState.Released)
                {
                    return true;
                }
            }
            return false;
        }

        private bool ButtonPadBPressed()
        {
            GamePadButtons gpb = _currentGamePadState.Buttons;
            if (gpb.B == ButtonState.Pressed)
            {
                if (_lastGamePadState.Buttons.B == ButtonState.Released)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Pause uses Start on the pad; the keyboard P is checked separately in Update.
        /// </summary>
        private bool ButtonPausePressed()
        {
            GamePadButtons gpb = _currentGamePadState.Buttons;
            if (gpb.Start == ButtonState.Pressed)
            {
                if (_lastGamePadState.Buttons.Start == ButtonState.Released)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Back is either pad B or the Backspace key, each counted only on the frame it is pressed.
        /// </summary>
        private bool ButtonBackPressed()
        {
            if (ButtonPadBPressed())
            {
                return true;
            }
            if (ButtonKeyboardPressed(Keys.Back))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True while the key and either Alt key are held together in the given snapshot; there is
        /// no edge check.
        /// </summary>
        private bool AltComboPressed(KeyboardState state, Keys key)
        {
            return state.IsKeyDown(key) && (state.IsKeyDown(Keys.LeftAlt) || state.IsKeyDown(Keys.RightAlt));
        }

        /// <summary>
        /// Checks held state rather than a new press, so Escape, Alt+F4 or the pad Back button
        /// count on every frame they are down.
        /// </summary>
        private bool ButtonExitPressed()
        {
            if (_currentKeyboardState.IsKeyDown(Keys.Escape) ||
                AltComboPressed(_currentKeyboardState, Keys.F4) ||
                _currentGamePadState.Buttons.Back == ButtonState.Pressed)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Level check: true on every frame Alt and Enter are both held, so Update uses
        /// _justWentFullScreen to act once per press.
        /// </summary>
        private bool ButtonToggleFullScreen()
        {
            if ((_currentKeyboardState.IsKeyDown(Keys.RightAlt) || _currentKeyboardState.IsKeyDown(Keys.LeftAlt)))
            {
                if (_currentKeyboardState.IsKeyDown(Keys.Enter))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts a stick push only when the left stick Y goes from zero or below to above zero, so
        /// one push moves a menu by one row.
        /// </summary>
        private bool PadYPlus()
        {
            GamePadThumbSticks ts = _currentGamePadState.ThumbSticks;
            if (ts.Left.Y > 0)
            {
                if (_lastGamePadState.ThumbSticks.Left.Y <= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Mirror of PadYPlus: true only when stick Y goes from zero or above to below zero.
        /// </summary>
        private bool PadYMoins()
        {
            GamePadThumbSticks ts = _currentGamePadState.ThumbSticks;
            if (ts.Left.Y < 0)
            {
                if (_lastGamePadState.ThumbSticks.Left.Y >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Horizontal version used by the Options screen: true only when stick X goes from zero or
        /// below to above zero.
        /// </summary>
        private bool PadXPlus()
        {
            GamePadThumbSticks ts = _currentGamePadState.ThumbSticks;
            if (ts.Left.X > 0)
            {
                if (_lastGamePadState.ThumbSticks.Left.X <= 0)
                {
                    return true;
                }
            }
            return false;
        }

        private bool PadXMoins()
        {
            GamePadThumbSticks ts = _currentGamePadState.ThumbSticks;
            if (ts.Left.X < 0)
            {
                if (_lastGamePadState.ThumbSticks.Left.X >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        public int TotalPoints
        {
            get
            {
                return _totalPoints;
            }
        }

        /// <summary>
        /// Starts at true and clears it if any adapter's hardware caps fall below PS 2.0, so one
        /// weak adapter disables it; with no adapters it stays true.
        /// </summary>
        public static void CheckShaderCompatibility()
        {
            Shader20 = true;
            foreach (GraphicsAdapter adapter in GraphicsAdapter.Adapters)
            {
                GraphicsDeviceCapabilities capabilities = adapter.GetCapabilities(DeviceType.Hardware);
                if (capabilities.MaxPixelShaderProfile < ShaderProfile.PS_2_0)
                {
                    Shader20 = false;
                }
            }
        }

        /// <summary>
        /// The game opens on the intro, with the scroll starting at an 800-pixel-wide screen until
        /// ToggleFullScreen sets the real width.
        /// </summary>
        public GameGravitron()
        {
            GameState = GameState.Intro;
            _prePauseGameState = GameState.Intro;
            _scrollXInit = 800;
            _scrollText = "GRAVITON        " +
                          "IDEA AND PROGRAMMING  J MARLOW AKA ZEPHYR                        " + 
                          "THANKS TO P HOLT AKA ORBIT FOR SHADOW HELP SUPPORT ";
            GraphicsManager = new GraphicsDeviceManager(this);
            ContentManager = new ContentManager(Services);
            MenuData = new MenuData();
            AudioManager = new AudioManager();
            AudioManager.Init();
            myScene = new CScene(this);
            // help pictures
            _helpBitmap = new Texture2D[3];
            _diffCharHOF = "ABCDEFGHIJKLMNOPQRSTUVWXYZ ";
            // -1 marks that no Hall of Fame entry is waiting for a name.
            _hiScorePosHOF = -1;
            _hiScoreCurrName = "";
            // Opaque black start colour: the first intro stage raises it toward white.
            _colorIntro = new Vector4(0,0,0,1);
            CheckShaderCompatibility();
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // The font must be ready before Init, because Init sets its draw options and the intro
            // draws text through it.
            myScene.Font.Init(this, ContentManager, GraphicsManager);
            if (_batchSprite == null)
            {
                _batchSprite = new SpriteBatch(GraphicsManager.GraphicsDevice);
            }
            if (_texEmpty == null)
            {
                _texEmpty = ContentManager.Load<Texture2D>("Media/Textures/whiteAlpha");
            }
            // Builds the first scene; GameState is Intro here, so Init loads the menu background
            // level.
            Init();
            // Flips the display mode once, sizing the back buffer from the device's current mode,
            // before the first frame.
            ToggleFullScreen();
            base.Initialize();
        }

        /// <summary>
        /// Rebuilds the scene for the current GameState; called at start-up, when returning to the
        /// menu, when a level is chosen and after each finished level.
        /// </summary>
        private void Init()
        {
            // remove motor sound
            foreach (Player p in myScene.Players())
            {
                p.GetGraviton.StopMotor();
            }
            // init and load total mess
            myScene.Clear();
            // A full collection after clearing frees the previous level's objects before the next
            // level is loaded.
            GC.Collect();
            myScene.Font.DrawOpt = CFont.DrawOption.UseShadow;
            // enable main menu
            MenuData.Pad[0] = Level._HiScore.GetPad(0);
            MenuData.Pad[1] = Level._HiScore.GetPad(1);
            MenuData.Pad[2] = Level._HiScore.GetPad(2);
            MenuData.Pad[3] = Level._HiScore.GetPad(3);
            // Menu and Intro both need the menu background level; any other state, in practice
            // Game, loads the level in MenuData.Level.
            if ((GameState == GameState.Menu) || (GameState == GameState.Intro))
            {
                InitMenu();
            } else
            {
                InitGame();
            }
            // Loads resources after the level objects exist, so the scene's own LoadResources can
            // reach them.
            RessourceManager.LoadResources(ContentManager);
            myScene.LoadResources(GraphicsManager, ContentManager);
            myScene.Snap(2);
            _helpBitmap[0] = ContentManager.Load<Texture2D>("Media\\Textures\\help1");
            _helpBitmap[1] = ContentManager.Load<Texture2D>("Media\\Textures\\help2");
            _helpBitmap[2] = ContentManager.Load<Texture2D>("Media\\Textures\\help3");
            // load batch bitmap
            if (_batchBitmap == null)
                _batchBitmap = new SpriteBatch(GraphicsManager.GraphicsDevice);
        }

        /// <summary>
        /// LoadGraphicsContent is called when the graphics card resources are not valid
        /// Area to load graphic resources for this game
        /// </summary>
        protected override void LoadGraphicsContent(bool loadAllContent)
        {
        }

        /// <summary>
        /// UnloadGraphicsContent is called when the device is lost or needs to be reloaded
        /// </summary>
        protected override void UnloadGraphicsContent(bool unloadAllContent)
        {
            // Content is only released when all of it must be reloaded; a partial unload keeps the
            // loaded assets.
            if (unloadAllContent == true)
                ContentManager.Unload();
        }

        /// <summary>
        /// All drawing code should call this function
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // While paused, Draw uses the state saved at pause so the frozen screen stays visible
            // under the overlay.
            GameState gs = GameState;
            if (gs == GameState.Pause)
            {
                gs = _prePauseGameState;
            }
            if (gs == GameState.Menu)
            {
                DrawMenu(gameTime);
            }
            else if (gs == GameState.Game)
            {
                DrawGame(gameTime);
                // Overlay is checked against the live GameState, because gs was replaced with the
                // pre-pause state above.
                if (GameState == GameState.Pause)
                {
                    CFont font = myScene.Font;
                    font.Begin();
                    font.SetOption(CFont.DrawOption.XCenter, true);
                    font.SetOption(CFont.DrawOption.YCenter, true);
                    font.Draw(font._font120,0, 0, "PAUSED", Color.Red);
                    font.End();
                    // The font is shared with other screens, so the centring options are turned
                    // off again after the overlay.
                    font.SetOption(CFont.DrawOption.XCenter, false);
                    font.SetOption(CFont.DrawOption.YCenter, false);
                }
            }
            else
            {
                // During Intro2 the menu is drawn first so the intro's fading white quad reveals
                // it.
                if (GameState == GameState.Intro2)
                {
                    DrawMenu(gameTime);
                }
                // DrawIntro also moves the intro on to its next stage, so the intro advances with
                // Draw calls rather than Update.
                DrawIntro(gameTime,gs);
            }
            base.Draw(gameTime);
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Snapshots are rolled forward before polling: last gets the previous current, then
            // current is read fresh, which the edge helpers depend on.
            AudioManager.UpdateInput();
            _lastKeyboardState = _currentKeyboardState;
            _lastGamePadState = _currentGamePadState;
            _currentKeyboardState = Keyboard.GetState();
            _currentGamePadState = GamePad.GetState(PlayerIndex.One);

            // Pause can only be toggled from Game or Pause, so _prePauseGameState is always a game
            // state when pause ends.
            if ((GameState == GameState.Game) || (GameState == GameState.Pause))
            {
                if (ButtonKeyboardPressed(Keys.P) || ButtonPausePressed())
                {
                    if (GameState == GameState.Pause)
                    {
                        GameState = _prePauseGameState;
                    }
                    else
                    {
                        _prePauseGameState = GameState;
                        GameState = GameState.Pause;
                    }
                }
            }
            // A paused frame skips everything else, including the scene update, full-screen
            // toggling and base.Update.
            if (GameState == GameState.Pause)
            {
                return;
            }

            // Toggles on the first frame Alt+Enter is held; the latch then blocks repeats until
            // Enter goes up, so holding for thirty frames toggles once.
            if (ButtonToggleFullScreen() && !_justWentFullScreen)
            {
                ToggleFullScreen();
                _justWentFullScreen = true;
            }
            if (_currentKeyboardState.IsKeyUp(Keys.Enter))
                _justWentFullScreen = false;

            if (GameState == GameState.Menu)
            {
                UpdateMenu(gameTime);
            }
            else if (GameState == GameState.Game)
            {
                UpdateGame(gameTime);
            }
            else if (GameState == GameState.Intro2)
            {
                myScene.Update(gameTime);
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Red marks the highlighted row; every other row is black.
        /// </summary>
        private Color ColorMenu(int sel)
        {
            if (_menuSelected == sel)
            {
                return Color.Red;
            }
            return Color.Black;
        }

        /// <summary>
        /// Runs the three intro stages, each advancing its fade by a fixed step per drawn frame and
        /// switching GameState when its colour reaches its limit.
        /// </summary>
        protected void DrawIntro(GameTime gameTime, GameState gs)
        {
            if (gs == GameState.Intro)
            {
                GraphicsManager.GraphicsDevice.Clear(Color.Black);
                // Uses the Seconds component of total time, so the screen stays black for the
                // first two seconds after start.
                if (gameTime.TotalGameTime.Seconds < 2)
                {
                    return;
                }
                _batchSprite.Begin(SpriteBlendMode.AlphaBlend);
                Rectangle rect;
                rect.X = rect.Y = 0;
                rect.Width = GraphicsManager.PreferredBackBufferWidth;
                rect.Height = GraphicsManager.PreferredBackBufferHeight;
                Color color = new Color(_colorIntro);
                _batchSprite.Draw(_texEmpty, rect, color);
                _batchSprite.End();
                // Alpha rises by 0.1 per frame and each colour by 0.01, so the quad goes from
                // black to white in about 100 frames before Intro1 starts.
                _colorIntro.W += 0.1f;
                _colorIntro.X += 0.01f;
                _colorIntro.Y += 0.01f;
                _colorIntro.Z += 0.01f;
                if (_colorIntro.X >= 1.0f)
                {
                    GameState = GameState.Intro1;
                }
            }
            else if (gs == GameState.Intro1)
            {
                // Called on every Intro1 frame; what repeated calls do is up to AudioManager.
                AudioManager.PlayIntroWhoosh();
                GraphicsManager.GraphicsDevice.Clear(Color.White);
                CFont font = myScene.Font;
                font.Begin();
                font.SetOption(CFont.DrawOption.XCenter, true);
                font.SetOption(CFont.DrawOption.YCenter_Ratio, true);
                font.YRatio = 0.125f;
                Color color = new Color(_colorIntro);
                font.Draw(font._font120, 0, 0, "GRAVITON", color);
                font.End();
                // The title colour drops by 0.005 per frame from about 1 toward 0, so it turns
                // from white to black over about 200 frames.
                _colorIntro.X -= 0.005f;
                _colorIntro.Y -= 0.005f;
                _colorIntro.Z -= 0.005f;
                if (_colorIntro.X <= 0.0f)
                {
                    // Resets to opaque white so Intro2 starts with a white quad hiding the menu
                    // that Draw renders under it.
                    GameState = GameState.Intro2;
                    _colorIntro.X = 1.0f;
                    _colorIntro.Y = 1.0f;
                    _colorIntro.Z = 1.0f;
                    _colorIntro.W = 1.0f;
                }
            }
            else if (gs == GameState.Intro2)
            {
                CFont font = myScene.Font;
                _batchSprite.Begin(SpriteBlendMode.AlphaBlend);
                Rectangle rect;
                rect.X = rect.Y = 0;
                rect.Width = GraphicsManager.PreferredBackBufferWidth;
                rect.Height = GraphicsManager.PreferredBackBufferHeight;
                Color color = new Color(_colorIntro);
                _batchSprite.Draw(_texEmpty, rect, color);
                _batchSprite.End();
                font.Begin();
                font.SetOption(CFont.DrawOption.XCenter, true);
                font.SetOption(CFont.DrawOption.YCenter_Ratio, true);
                font.YRatio = 0.125f;
                font.Draw(font._font120, 0, 0, "GRAVITON", Color.Black);
                font.End();
                // Quad alpha falls by 0.005 per frame from 1: menu music starts once it reaches
                // 0.5, after about 100 frames, and the menu takes over at 0, after about 200.
                _colorIntro.W -= 0.005f;
                if ((_colorIntro.W <= 0.5f) && (!AudioManager.IsPlayingMenuMusic()))
                {
                    AudioManager.PlayMenuMusic(true);
                }
                if (_colorIntro.W <= 0.0f)
                {
                    GameState = GameState.Menu;
                }
            }
        }

        /// <summary>
        /// Called from Init when GameState is not a menu state; stops the menu music and loads the
        /// level chosen in MenuData.
        /// </summary>
        protected void InitGame()
        {
            AudioManager.PlayMenuMusic(false);
            myScene.InGameState = InGameState.Game;
            Level.LoadLevel(myScene, MenuData, GraphicsManager);
        }

        /// <summary>
        /// Back and Exit both leave the game for the main menu, not the program; after game over, A
        /// or Enter ends the level and scores it.
        /// </summary>
        protected void UpdateGame(GameTime gameTime)
        {
            // Check if the back button is pressed
            if (ButtonBackPressed())
            {
                base.Update(gameTime);
                GameState = GameState.Menu;
                // Main menu screen with its five rows: new game, hall of fame, options, rules,
                // exit.
                MenuState = MenuType.ExitNew;
                _menuSelectedMax = 5;
                _menuSelected = 0;
                // GameState is now Menu, so Init replaces the level with the menu background
                // scene.
                Init();
                return;
            }
            // Check if the exit button is pressed
            if (ButtonExitPressed())
            {
                base.Update(gameTime);
                GameState = GameState.Menu;
                MenuState = MenuType.ExitNew;
                _menuSelectedMax = 5;
                _menuSelected = 0;
                Init();
                return;
            }

            // Handle the game over state
            if (myScene.InGameState == InGameState.GameOver)
            {
                // update camera anyway
                if (myScene.ActivCam != null)
                {
                    myScene.ActivCam.Update(myScene,gameTime);
                }
                if (ButtonPadAPressed() || ButtonKeyboardPressed(Keys.Enter))
                {
                    base.Update(gameTime);
                    Player PlayerWin = myScene.GetWinner();
                    if (!myScene.MultiPlayerMode)
                    {
                        // The run continues only in single player, when a winner exists, is not
                        // computer-driven and no bonus atom is left; anything else ends the run.
                        if ((PlayerWin != null) && (!PlayerWin.Ia) && (!myScene.StillBonusAtom))
                        {
                            _totalPoints += PlayerWin.Points;
                            // Adds the level time in whole seconds: 2 minutes 15 seconds gives 15
                            // + 2*60 = 135 points.
                            _totalPoints += myScene.LevelGameTime.Seconds + myScene.LevelGameTime.Minutes*60;
                            // next level
                            ArrayList levels = new ArrayList();
                            Level.GetLevelList(ref levels);
                            // MenuData.Level is 1-based: with 5 levels, finishing level 5 wraps to
                            // 1, while level 3 goes on to 4.
                            if (MenuData.Level >= levels.Count)
                            {
                                MenuData.Level = 1;
                            } else {
                                MenuData.Level++;
                            }
                            // GameState is still Game, so Init loads the next level and keeps
                            // _totalPoints.
                            Init();
                        }
                        else
                        {
                            Player PlayerHiScore = myScene.GetPlayerHiScore();
                            GameState = GameState.Menu;
                            MenuState = MenuType.ExitNew;
                            _menuSelectedMax = 5;
                            _menuSelected = 0;
                            if (PlayerHiScore != null)
                            {
                                _totalPoints += PlayerHiScore.Points;
                                // AddScore returns the table row the score reached, or -1 when it
                                // does not rank; a ranked score opens name entry with an empty
                                // name.
                                _hiScorePosHOF = Level._HiScore.AddScore("", _totalPoints);
                                if (_hiScorePosHOF != -1)
                                {
                                    _indiceCharHOF = 0;
                                    _hiScoreCurrName = "";
                                    MenuState = MenuType.EnterHallOfFame;
                                }
                                // Stores MenuData.Level - 1 as the unlocked level, which
                                // ChoosePlayer later turns into the count of selectable levels.
                                Level._HiScore.SetUnlockedLevel(MenuData.Level-1);
                            }
                            _totalPoints = 0;
                            Init();
                        }
                    }
                    else
                    {
                        // Multiplayer games go back to the menu without scoring or touching the
                        // high-score table.
                        GameState = GameState.Menu;
                        MenuState = MenuType.ExitNew;
                        _menuSelectedMax = 5;
                        _menuSelected = 0;
                        _totalPoints = 0;
                        Init();
                    }

                }
                return;
            }

            // make the light change
            // you should not be able to do so in a true game.
            if (_currentKeyboardState.IsKeyDown(Keys.L) && (myScene.ActivLight != null))
            {
                myScene.ActivLight.Dir = Vector3.Transform(myScene.ActivLight.Dir, Matrix.CreateRotationY(MathHelper.ToRadians(1)));
            }
            if (_currentKeyboardState.IsKeyDown(Keys.M) && (myScene.ActivLight != null))
            {
                myScene.ActivLight.Dir = Vector3.Transform(myScene.ActivLight.Dir, Matrix.CreateRotationX(MathHelper.ToRadians(1)));
            }
            // normal update
            if ((myScene.InGameState == InGameState.Game) || (myScene.InGameState == InGameState.ExplodeGraviton))
            {
                myScene.Update(gameTime);
            }


        }

        protected void DrawGame(GameTime gameTime)
        {
            GraphicsManager.GraphicsDevice.Clear(Color.CornflowerBlue);
            myScene.Draw(GraphicsManager, myScene);
        }

        /// <summary>
        /// Prepares the menu background level and selection limits; called from Init for the Menu
        /// and Intro states.
        /// </summary>
        protected void InitMenu()
        {
            _scrollX = _scrollXInit;
            _menuSelectedMax = 5;
            myScene.InGameState = InGameState.Game;
            Level.LoadMenuLevel(myScene, GraphicsManager);
            // During the intro, the music is started by the Intro2 fade instead.
            if (GameState != GameState.Intro)
            {
                AudioManager.PlayMenuMusic(true);
            }
        }

        /// <summary>
        /// Builds a five-character name: Up and Down cycle the offered character, Enter or A
        /// appends it, and Back removes the last one.
        /// </summary>
        protected void UpdateEnterHallOfFame(GameTime gameTime)
        {
            if (ButtonPadAPressed() || ButtonKeyboardPressed(Keys.Enter))
            {
                AudioManager.PlayMenuMove();
                // The offered index is not reset after a letter is added, so the next letter
                // starts from the same character.
                _hiScoreCurrName += _diffCharHOF[_indiceCharHOF];
                // On the fifth character the name is written to the reserved row and the Hall of
                // Fame is shown, which has no selectable rows.
                if (_hiScoreCurrName.Length >= 5)
                {
                    Level._HiScore.SetScoreName(_hiScorePosHOF,_hiScoreCurrName);
                    MenuState = MenuType.HallOfFame;
                    _menuSelectedMax = 0;
                }
            }
            else if (ButtonPadBPressed() || ButtonKeyboardPressed(Keys.Back))
            {
                AudioManager.PlayMenuMove();
                if (_hiScoreCurrName.Length > 0)
                {
                    _hiScoreCurrName = _hiScoreCurrName.Remove(_hiScoreCurrName.Length-1);
                }
            } else if (PadYMoins() || ButtonKeyboardPressed(Keys.Down))
            {
                AudioManager.PlayMenuMove();
                // Moving down past the space at index 26 wraps to A at index 0.
                _indiceCharHOF++;
                if (_indiceCharHOF >= _diffCharHOF.Length)
                {
                    _indiceCharHOF = 0;
                }
            }
            else if (PadYPlus() || ButtonKeyboardPressed(Keys.Up))
            {
                AudioManager.PlayMenuMove();
                // Moving up from A wraps to the space at the last index.
                _indiceCharHOF--;
                if (_indiceCharHOF < 0)
                {
                    _indiceCharHOF = _diffCharHOF.Length - 1;
                }
            }
        }

        /// <summary>
        /// Handles a single input action per frame in priority order: Back, Down, Up, Enter, then
        /// Left and Right on the Options screen.
        /// </summary>
        protected void UpdateMenu(GameTime gameTime)
        {
            // check if enter hall of fame menu is present
            if (MenuState == MenuType.EnterHallOfFame)
            {
                UpdateEnterHallOfFame(gameTime);
                myScene.Update(gameTime);
                return;
            }
            // make the light change
            if (_currentKeyboardState.IsKeyDown(Keys.L) && (myScene.ActivLight != null))
            {
                myScene.ActivLight.Dir = Vector3.Transform(myScene.ActivLight.Dir, Matrix.CreateRotationY(MathHelper.ToRadians(5)));
            }
            // Back button
            if (ButtonBackPressed())
            {
                AudioManager.PlayMenuMove();
                _menuSelected = 0;
                // Each screen goes back to its parent; on the main menu, Back quits the program.
                switch (MenuState)
                {
                    case MenuType.ExitNew:
                        Exit();break;
                    case MenuType.ChoosePlayer:
                        MenuState = MenuType.ExitNew;
                        _menuSelectedMax = 5;break;
                    case MenuType.ChooseLevel:
                        MenuState = MenuType.ChoosePlayer;
                        _menuSelectedMax = 4;break;
                    case MenuType.HallOfFame:
                        MenuState = MenuType.ExitNew;
                        _menuSelectedMax = 5;break;
                    case MenuType.EnterHallOfFame:
                        MenuState = MenuType.HallOfFame;
                        _menuSelectedMax = 0;break;
                    case MenuType.Info:
                        MenuState = MenuType.ExitNew;
                        _menuSelectedMax = 5;break;
                    case MenuType.Options:
                        MenuState = MenuType.ExitNew;
                        _menuSelectedMax = 5;break;
                }
            }
            // go down
            else if ((ButtonKeyboardPressed(Keys.Down) || PadYMoins()) && ((_menuSelected+1) < _menuSelectedMax))
            {
                AudioManager.PlayMenuMove();
                _menuSelected++;
            }
            // go up
            else if ((ButtonKeyboardPressed(Keys.Up) || PadYPlus()) && (_menuSelected > 0))
            {
                AudioManager.PlayMenuMove();
                _menuSelected--;
            }
            // enter
            else if (ButtonKeyboardPressed(Keys.Enter) || ButtonPadAPressed())
            {
                AudioManager.PlayMenuMove();
                switch (MenuState)
                {
                    // On the rules screen Enter pages through the three help pictures and stays on
                    // the last.
                    case MenuType.Info:
                        if ((_menuSelected + 1) < _menuSelectedMax)
                        {
                            AudioManager.PlayMenuMove();
                            _menuSelected++;
                        }
                        break;
                    case MenuType.ExitNew:
                        // Row order matches the labels DrawMenu writes: 0 new game, 1 hall of
                        // fame, 2 options, 3 rules, 4 exit.
                        switch (_menuSelected)
                        {
                            case 0:
                                MenuState = MenuType.ChoosePlayer;
                                _menuSelectedMax = 4;
                                _menuSelected = 0;
                                break;
                            case 1:
                                MenuState = MenuType.HallOfFame;
                                _menuSelectedMax = 0;
                                _menuSelected = 0;
                                break;
                            case 2:
                                MenuState = MenuType.Options;
                                _menuSelectedMax = 4;
                                _menuSelected = 0;
                                break;
                            case 3:
                                MenuState = MenuType.Info;
                                _menuSelectedMax = 3;
                                _menuSelected = 0;
                                break;
                            case 4:
                                Exit();
                                break;
                        }
                        break;
                    case MenuType.ChoosePlayer:
                        MenuState = MenuType.ChooseLevel;
                        // Row 0 means one player, so the player count is the row plus one.
                        MenuData.NbPlayers = _menuSelected + 1;
                        // Only levels 0 to unlockedLevel can be selected; with unlockedLevel 2
                        // there are 3 rows.
                        _menuSelectedMax = Level._HiScore.DataScore.unlockedLevel + 1;
                        _menuSelected = 0;
                        break;
                    case MenuType.ChooseLevel:
                        // Rows are 0-based while MenuData.Level is 1-based, so row 0 starts level
                        // 1.
                        MenuData.Level = _menuSelected + 1;
                        GameState = GameState.Game;
                        _menuSelected = 0;
                        // GameState is now Game, so Init clears the menu scene and loads the
                        // selected level.
                        Init();
                        break;
                    case MenuType.HallOfFame:
                        MenuState = MenuType.ExitNew;
                        _menuSelectedMax = 5;
                        _menuSelected = 0;
                        break;
                }
            }
            else if (MenuState == MenuType.Options)
            {
                // Left works while the value is 0 or more and Right while it is 2 or less, so a
                // pad choice stays between -1 and 3; each change is saved at once.
                if ((ButtonKeyboardPressed(Keys.Left) || PadXMoins()) && (MenuData.Pad[_menuSelected] >= 0))
                {
                    MenuData.Pad[_menuSelected]--;
                    Level._HiScore.SetPad(_menuSelected, MenuData.Pad[_menuSelected]);
                    AudioManager.PlayMenuMove();
                } else if ((ButtonKeyboardPressed(Keys.Right) || PadXPlus()) && (MenuData.Pad[_menuSelected] <= 2))
                {
                    MenuData.Pad[_menuSelected]++;
                    Level._HiScore.SetPad(_menuSelected, MenuData.Pad[_menuSelected]);
                    AudioManager.PlayMenuMove();
                }
            }

            // Update the scene
            myScene.Update(gameTime);
            // debug make the light turn
            if (ButtonKeyboardPressed(Keys.L) && (myScene.ActivLight != null))
            {
                myScene.ActivLight.Dir = Vector3.Transform(myScene.ActivLight.Dir, Matrix.CreateRotationY(MathHelper.ToRadians(5)));
            }

        }

        /// <summary>
        /// Draws the background scene, then the title and the rows of the current screen, then the
        /// credits scroll and, on the rules screen, a help picture.
        /// </summary>
        protected void DrawMenu(GameTime gameTime)
        {
            GraphicsManager.GraphicsDevice.Clear(Color.DeepSkyBlue);
            myScene.Draw(GraphicsManager, myScene); // draw background scene

            CFont font = myScene.Font;
            font.Begin();
            font.SetOption(CFont.DrawOption.XCenter, true);
            font.SetOption(CFont.DrawOption.YCenter_Ratio, true);
            font.YRatio = 0.125f;
            font.Draw(font._font120, 0, 0, "GRAVITON");
            font.SetOption(CFont.DrawOption.XCenter, false);
            font.SetOption(CFont.DrawOption.YCenter_Ratio, false);
            font.SetOption(CFont.DrawOption.XCenter_Ratio, true);
            font.XRatio = 0.25f;
            // Rows start a quarter of the screen down plus 60 pixels and are 60 apart: at 600
            // pixels high the first row is at y 210.
            int offset = (int)(GraphicsManager.PreferredBackBufferHeight/4.0f);
            offset += 60;
            switch (MenuState)
            {
                case MenuType.ExitNew:
                    font.Draw(font._font60, 0, offset, "NEW GAME", ColorMenu(0));
                    font.Draw(font._font60, 0, offset + 60, "HALL OF FAME", ColorMenu(1));
                    font.Draw(font._font60, 0, offset + 120, "OPTIONS", ColorMenu(2));
                    font.Draw(font._font60, 0, offset + 180, "RULES", ColorMenu(3));
                    font.Draw(font._font60, 0, offset + 240, "EXIT", ColorMenu(4));
                    break;
                case MenuType.ChoosePlayer:
                    font.Draw(font._font60, 0, offset, "1 PLAYER", ColorMenu(0));
                    font.Draw(font._font60, 0, offset + 60, "2 PLAYER", ColorMenu(1));
                    font.Draw(font._font60, 0, offset + 120, "3 PLAYER", ColorMenu(2));
                    font.Draw(font._font60, 0, offset + 180, "4 PLAYER", ColorMenu(3));
                    break;
                case MenuType.ChooseLevel:
                    ArrayList levels = new ArrayList();
                    Level.GetLevelList(ref levels);
                    int unlockedLevel = Level._HiScore.DataScore.unlockedLevel;
                    int nbLevels = levels.Count;
                    int offsetLvl = offset;
                    // Every level is listed, but rows beyond unlockedLevel are grey and cannot be
                    // reached by the cursor.
                    for (int l = 0; l < nbLevels; l++)
                    {
                        string stlvl = "LEVEL ";
                        // Labels use the 0-based index l, while the selected MenuData.Level is l +
                        // 1.
                        stlvl += l.ToString();
                        stlvl += " : ";
                        stlvl += levels[l];
                        if (l <= unlockedLevel)
                        {
                            font.Draw(font._font60, 160, offsetLvl, stlvl, ColorMenu(l));
                        } else {
                            font.Draw(font._font60, 160, offsetLvl, stlvl, Color.Gray);
                        }
                        offsetLvl += 60;
                    }
                    break;
                case MenuType.HallOfFame:
                    int nbHIScores = Level._HiScore.DataScore.scores.Count;
                    int offsetHallOfFame = offset;
                    // Names are centred at a quarter of the width and scores at 0.625 of it, one
                    // row per table entry.
                    font.SetOption(CFont.DrawOption.XCenter_Ratio, true);
                    for (int i = 0; i < nbHIScores; i++)
                    {
                        Level.Score score = Level._HiScore.DataScore.scores[i] as Level.Score;
                        font.XRatio = 0.25f;
                        font.Draw(font._font60, 160, offsetHallOfFame, score.name, Color.Black);
                        font.XRatio = 0.625f;
                        font.Draw(font._font60,0, offsetHallOfFame, score.val.ToString(), Color.Black);
                        offsetHallOfFame += 60;
                    }
                    break;
                case MenuType.Options:
                    font.XRatio = 0.125f;
                    font.Draw(font._font60, 0, offset, "PLAYER 1 RED", ColorMenu(0));
                    font.Draw(font._font60, 0, offset + 60, "PLAYER 2 GREEN", ColorMenu(1));
                    font.Draw(font._font60, 0, offset + 120, "PLAYER 3 BLUE", ColorMenu(2));
                    font.Draw(font._font60, 0, offset + 180, "PLAYER 4 PURPLE", ColorMenu(3));
                    font.XRatio = 0.75f;
                    font.Draw(font._font60, 0, offset, MenuData.GetPadStr(MenuData.Pad[0]), ColorMenu(0));
                    font.Draw(font._font60, 0, offset + 60, MenuData.GetPadStr(MenuData.Pad[1]), ColorMenu(1));
                    font.Draw(font._font60, 0, offset + 120, MenuData.GetPadStr(MenuData.Pad[2]), ColorMenu(2));
                    font.Draw(font._font60, 0, offset + 180, MenuData.GetPadStr(MenuData.Pad[3]), ColorMenu(3));
                    break;
                case MenuType.EnterHallOfFame:
                    int nbHIScoresEnter = Level._HiScore.DataScore.scores.Count;
                    int offsetHallOfFameEnter = offset;
                    Vector2 strSize;
                    for (int i = 0; i < nbHIScoresEnter; i++)
                    {
                        Level.Score score = Level._HiScore.DataScore.scores[i] as Level.Score;
                        // The row being named shows the name typed so far, then the offered
                        // character in red.
                        if (i == _hiScorePosHOF)
                        {
                            font.SetOption(CFont.DrawOption.XCenter_Ratio, true);
                            font.XRatio = 0.25f;
                            strSize = font.Draw(font._font60, 160, offsetHallOfFameEnter, _hiScoreCurrName, Color.Black);
                            // select next char
                            font.SetOption(CFont.DrawOption.XCenter_Ratio, false);
                            // The X of the vector Draw returned for the name is used as the
                            // position just after it, so the red character follows the typed text.
                            font.Draw(font._font60, (int)strSize.X, offsetHallOfFameEnter, _diffCharHOF[_indiceCharHOF].ToString(), Color.Red);
                            font.SetOption(CFont.DrawOption.XCenter_Ratio, true);
                            font.XRatio = 0.625f;
                            font.Draw(font._font60, 0, offsetHallOfFameEnter, score.val.ToString(), Color.Black);
                        }
                        else
                        {
                            font.SetOption(CFont.DrawOption.XCenter_Ratio, true);
                            font.XRatio = 0.25f;
                            strSize = font.Draw(font._font60, 160, offsetHallOfFameEnter, score.name, Color.Black);
                            font.XRatio = 0.625f;
                            font.Draw(font._font60, 0, offsetHallOfFameEnter, score.val.ToString(), Color.Black);
                        }
                        offsetHallOfFameEnter += 60;
                    }
                    break;
                case MenuType.Info:
                    break;
            }
            font.SetOption(CFont.DrawOption.XCenter_Ratio, false);
            // Draws the credits line at the bottom edge starting at _scrollX; the X of the
            // returned vector is used to tell when the text has left the left edge.
            Vector2 scrollEnd = font.Draw(font._font40,(int)_scrollX,GraphicsManager.PreferredBackBufferHeight - 40,_scrollText,Color.Black);
            _scrollX--;
            // Once it has scrolled fully off the left, the line restarts at the right edge, which
            // is the screen width.
            if (scrollEnd.X < 0) _scrollX = _scrollXInit;
            font.End();
            // draw help data
            if (MenuState == MenuType.Info)
            {
                Vector2 pos;
                pos.X = pos.Y = 0;
                // Help pictures are placed for an 800-pixel width: at 1920 wide, x is (1920 - 800)
                // / 2 = 560.
                if (GraphicsManager.PreferredBackBufferWidth - 800 != 0)
                {
                    pos.X = (GraphicsManager.PreferredBackBufferWidth - 800) / 2;
                }
                // At 600 pixels high the picture starts at y 600/8 + 90 = 165, under the title.
                pos.Y = GraphicsManager.PreferredBackBufferHeight/8 + 90;
                _batchBitmap.Begin();

                // _menuSelected is 0 to 2 on this screen, one help picture for each row.
                _batchBitmap.Draw(_helpBitmap[_menuSelected],pos, Color.White);

                _batchBitmap.End();
            }
            // increment underline color
            font.IncColorShadow();
        }

        /// <summary>
        /// Picks the back-buffer size for the mode being switched to, updates everything that
        /// depends on it, and only then switches mode.
        /// </summary>
        private void ToggleFullScreen()
        {
            PresentationParameters pp = GraphicsManager.GraphicsDevice.PresentationParameters;
            // Leaving full screen returns to a fixed 800 by 600 window.
            if (pp.IsFullScreen)
            {
                GraphicsManager.PreferredBackBufferWidth = 800;
                GraphicsManager.PreferredBackBufferHeight = 600;
                _scrollXInit = 800;
            } else
            {
                // Entering full screen uses the adapter's current desktop resolution, which the
                // scroll start also follows.
                GraphicsAdapter adapter = GraphicsManager.GraphicsDevice.CreationParameters.Adapter;
                GraphicsManager.PreferredBackBufferWidth = adapter.CurrentDisplayMode.Width;
                GraphicsManager.PreferredBackBufferHeight = adapter.CurrentDisplayMode.Height;
                _scrollXInit = adapter.CurrentDisplayMode.Width;
            }
            // The camera receives the new size, and the light's shadow map is cleared so nothing
            // from the old size is reused.
            if (myScene.ActivCam != null)
            {
                myScene.ActivCam.SetData(GraphicsManager.PreferredBackBufferWidth, GraphicsManager.PreferredBackBufferHeight);
            }
            if (myScene.ActivLight != null)
            {
                myScene.ActivLight.ClearShadowMap();
            }
            // update player score
            foreach (Player p in myScene.Players())
            {
                p.UpdateScorePos();
            }
            // fullscreen
            GraphicsManager.ToggleFullScreen();
        }
    }
}
