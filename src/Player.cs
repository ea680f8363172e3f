using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Gravitron
{
    /// <summary>
    /// A player: a human with a pad or the keyboard, or the computer, and its graviton
    /// </summary>
    public class Player : CObject
    {
        /// <summary>
        /// push given to the graviton at full acceleration
        /// </summary>
        public const float Push = 4.0f;

        /// <summary>
        /// speed a computer graviton steers to, in units a frame
        /// </summary>
        public const float SteerSpeed = 0.6f;

        protected Graviton _graviton;
        protected PlayerIndex _pad;
        protected int _playerNumber;
        protected Color _color;
        protected bool _ia;
        protected bool _demoMode;
        protected bool _dead;
        protected int _points;
        protected Vector3 _acceleration = new Vector3(1, 0, 0);
        protected int _scorePosX;
        protected int _scorePosY;

        /// <summary>
        /// scene the player plays in
        /// </summary>
        public CScene Scene;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pad">pad of the player, -1 for the keyboard</param>
        /// <param name="playerNumber">0 to 3</param>
        /// <param name="color">color of the player and of its atoms</param>
        /// <param name="start">start position of the graviton</param>
        /// <param name="mass">mass of the graviton</param>
        public Player(PlayerIndex pad, int playerNumber, Color color, Vector3 start, float mass)
        {
            _pad = pad;
            _playerNumber = playerNumber;
            _color = color;
            _graviton = new Graviton("Media\\Models\\Graviton", color);
            _graviton.Init(start, mass);
            _graviton._ownerPlayer = this;
            UpdateScorePos();
        }

        #region Properties
        public Graviton GetGraviton
        {
            get { return _graviton; }
        }

        public bool Ia
        {
            get { return _ia; }
            set { _ia = value; }
        }

        public bool DemoMode
        {
            get { return _demoMode; }
            set { _demoMode = value; }
        }

        /// <summary>
        /// a dead player stops its motor sound and plays the death cue
        /// </summary>
        public bool Dead
        {
            get { return _dead; }
            set
            {
                if (value && !_dead)
                {
                    _graviton.StopMotor();
                    GameGravitron.AudioManager.PlayGravitonDeath();
                }
                _dead = value;
            }
        }

        public int Points
        {
            get { return _points; }
            set { _points = value; }
        }

        public int PlayerNumber
        {
            get { return _playerNumber; }
        }

        public Color Color
        {
            get { return _color; }
        }

        /// <summary>
        /// X: how much push the player still has, from 1 down to 0
        /// </summary>
        public Vector3 Acceleration
        {
            get { return _acceleration; }
        }

        /// <summary>
        /// takes that much push off the player, at 0 or less the player is dead
        /// </summary>
        public float AccelerationDec
        {
            set
            {
                _acceleration.X -= value;
                if (_acceleration.X <= 0)
                    Dead = true;
            }
        }

        public int ScorePosX
        {
            get { return _scorePosX; }
        }

        public int ScorePosY
        {
            get { return _scorePosY; }
        }
        #endregion

        /// <summary>
        /// one screen corner a player: 0 top left, 1 top right, 2 bottom left, 3 bottom right
        /// </summary>
        public void UpdateScorePos()
        {
            int width = GameGravitron.GraphicsManager.PreferredBackBufferWidth;
            int height = GameGravitron.GraphicsManager.PreferredBackBufferHeight;
            _scorePosX = (_playerNumber % 2 == 0) ? 20 : width - 140;
            _scorePosY = (_playerNumber < 2) ? 10 : height - 100;
        }

        public override BoundingSphere GetBSphere()
        {
            return _graviton.GetBSphere();
        }

        public BoundingSphere GetAttractBSphere()
        {
            return _graviton.GetAttractBSphere();
        }

        /// <summary>
        /// push the graviton: a human by its pad or the arrow keys, along the camera view flattened on the ground;
        /// the computer toward the nearest atom that is not its own colour
        /// </summary>
        public void UpdateGamePad(CCamera camera, CScene scene)
        {
            if (_dead)
                return;

            if (_ia || _demoMode)
            {
                Steer(scene);
                return;
            }

            Vector2 stick;
            if ((int)_pad == -1)
            {
                KeyboardState ks = GameGravitron._currentKeyboardState;
                stick = Vector2.Zero;
                if (ks.IsKeyDown(Keys.Up)) stick.Y += 1;
                if (ks.IsKeyDown(Keys.Down)) stick.Y -= 1;
                if (ks.IsKeyDown(Keys.Right)) stick.X += 1;
                if (ks.IsKeyDown(Keys.Left)) stick.X -= 1;
            }
            else
            {
                stick = GamePad.GetState(_pad).ThumbSticks.Left;
            }

            Vector3 forward = camera.Dir;
            forward.Y = 0;
            forward.Normalize();
            Vector3 right = Vector3.Cross(forward, Vector3.UnitY);
            _graviton.VelocityI += (forward * stick.Y + right * stick.X) * Push * _acceleration.X;
        }

        /// <summary>
        /// steer toward the nearest atom that is not of the player's colour and that it does not hold yet
        /// </summary>
        private void Steer(CScene scene)
        {
            Vector3 pos = _graviton.Pos;
            CAtom target = null;
            float nearest = float.MaxValue;
            foreach (CObject o in scene.Objects())
            {
                CAtom a = o as CAtom;
                if (a == null || a.Owner == _graviton || a.Type == _playerNumber)
                    continue;
                float distance = Vector3.Distance(a.Pos, pos);
                if (distance < nearest)
                {
                    nearest = distance;
                    target = a;
                }
            }
            if (target == null)
                return;

            Vector3 desired = target.Pos - pos;
            desired.Y = 0;
            desired.Normalize();
            Vector3 velocity = _graviton.Velocity;
            velocity.Y = 0;
            _graviton.VelocityI += (desired * SteerSpeed - velocity) * Push * _acceleration.X;
        }

        public override void Update(CScene scene, GameTime gameTime)
        {
            _graviton.Update(scene, gameTime);
        }

        public override void LoadResources(GraphicsDeviceManager gDevice, ContentManager content)
        {
            _graviton.LoadResources(gDevice, content);
            if (!_demoMode)
                _graviton.PlayMotor();
        }

        public override void Draw(GraphicsDeviceManager gDevice, CScene scene)
        {
            _graviton.Draw(gDevice, scene);
        }
    }
}
