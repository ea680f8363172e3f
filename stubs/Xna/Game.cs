// Stand-in for XNA's Game, GameTime and GraphicsDeviceManager (Microsoft.Xna.Framework): the real loop.
// Run() makes the device and a Windows Forms window, calls Initialize(), then on a 60 Hz timer Update then Draw
// with a fixed 1/60 s step, and shows the back buffer in the window. Exit() closes the window and Run returns.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public readonly TimeSpan ElapsedGameTime;
        public readonly TimeSpan TotalGameTime;

        internal GameTime(TimeSpan elapsed, TimeSpan total) { ElapsedGameTime = elapsed; TotalGameTime = total; }
    }

    public class GameServiceContainer : IServiceProvider
    {
        readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        /// <summary>
        /// Adding a type twice replaces the earlier provider here, whereas XNA's container throws
        /// an ArgumentException.
        /// </summary>
        public void AddService(Type type, object provider) { _services[type] = provider; }

        public object GetService(Type type)
        {
            object provider;
            return _services.TryGetValue(type, out provider) ? provider : null;
        }
    }

    public class GraphicsDeviceManager : IGraphicsDeviceService
    {
        readonly Game _game;
        GraphicsDevice _device;

        public int PreferredBackBufferWidth = 800;
        public int PreferredBackBufferHeight = 600;

        public GraphicsDeviceManager(Game game)
        {
            _game = game;
            game.GraphicsManager = this;
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
        }

        public GraphicsDevice GraphicsDevice { get { return _device; } }

        internal void CreateDevice() { _device = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight); }

        /// <summary>Flips full screen and takes the preferred back buffer size.</summary>
        public void ToggleFullScreen()
        {
            _device.PresentationParameters.IsFullScreen = !_device.PresentationParameters.IsFullScreen;
            _device.Resize(PreferredBackBufferWidth, PreferredBackBufferHeight);
            _game.ApplyWindowMode();
        }
    }

    public class Game : IDisposable
    {
        static readonly TimeSpan Step = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        readonly GameServiceContainer _services = new GameServiceContainer();
        internal GraphicsDeviceManager GraphicsManager;
        internal bool ExitRequested;
        TimeSpan _total = TimeSpan.Zero;
        GameWindowForm _window;

        public GameServiceContainer Services { get { return _services; } }

        public void Run()
        {
            StartUp();
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
            _window = new GameWindowForm();
            _window.Text = GetType().Assembly.GetName().Name;
            ApplyWindowMode();
            Timer timer = new Timer();
            timer.Interval = 1000 / 60;
            timer.Tick += delegate
            {
                if (ExitRequested) return;
                Tick();
                if (!ExitRequested) _window.Present(GraphicsManager.GraphicsDevice.BackBuffer);
            };
            timer.Start();
            Application.Run(_window);
            timer.Stop();
        }

        /// <summary>Makes the device and initializes the game (the part of Run before the window).</summary>
        internal void StartUp()
        {
            GraphicsManager.CreateDevice();
            Initialize();
        }

        /// <summary>One frame: Update then Draw with a fixed 1/60 s step.</summary>
        internal void Tick()
        {
            // Game time always advances by exactly 1/60 s a tick, with one Update and one Draw
            // each, however long the tick really took. XNA's fixed-step loop instead runs extra
            // Updates to catch up when it falls behind.
            GameTime time = new GameTime(Step, _total);
            Update(time);
            if (!ExitRequested) Draw(time);
            Keyboard.EndFrame();
            _total += Step;
        }

        internal void ApplyWindowMode()
        {
            if (_window == null) return;
            PresentationParameters pp = GraphicsManager.GraphicsDevice.PresentationParameters;
            if (pp.IsFullScreen)
            {
                _window.FormBorderStyle = FormBorderStyle.None;
                _window.Bounds = Screen.PrimaryScreen.Bounds;
            }
            else
            {
                _window.FormBorderStyle = FormBorderStyle.FixedSingle;
                _window.ClientSize = new System.Drawing.Size(pp.BackBufferWidth, pp.BackBufferHeight);
                _window.Location = new System.Drawing.Point(0, 0);
            }
        }

        public void Exit()
        {
            ExitRequested = true;
            if (_window != null) _window.Close();
        }

        protected virtual void Initialize() { LoadGraphicsContent(true); }
        protected virtual void LoadGraphicsContent(bool loadAllContent) { }
        protected virtual void UnloadGraphicsContent(bool unloadAllContent) { }
        protected virtual void Update(GameTime gameTime) { }
        protected virtual void Draw(GameTime gameTime) { }

        public void Dispose()
        {
            if (GraphicsManager.GraphicsDevice != null) UnloadGraphicsContent(true);
        }
    }

    /// <summary>The game window: shows the back buffer and feeds the keys it gets to Keyboard.</summary>
    class GameWindowForm : Form
    {
        public GameWindowForm()
        {
            BackColor = System.Drawing.Color.Black;
            StartPosition = FormStartPosition.Manual;
        }

        internal void Present(System.Drawing.Bitmap backBuffer)
        {
            using (System.Drawing.Graphics g = CreateGraphics()) g.DrawImageUnscaled(backBuffer, 0, 0);
        }

        static Input.Keys ToXna(System.Windows.Forms.Keys key)
        {
            if (key == System.Windows.Forms.Keys.Menu || key == System.Windows.Forms.Keys.LMenu) return Input.Keys.LeftAlt;
            if (key == System.Windows.Forms.Keys.RMenu) return Input.Keys.RightAlt;
            return (Input.Keys)(int)key;
        }

        protected override bool IsInputKey(System.Windows.Forms.Keys keyData) { return true; }

        protected override void OnKeyDown(KeyEventArgs e) { Keyboard.KeyDown(ToXna(e.KeyCode)); e.Handled = true; }

        protected override void OnKeyUp(KeyEventArgs e) { Keyboard.KeyUp(ToXna(e.KeyCode)); e.Handled = true; }
    }
}
