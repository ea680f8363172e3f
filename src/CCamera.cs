namespace Gravitron
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;

    public enum CamType
    {
        All_PLAYER = 0,
        ONE_PLAYER_FIX = 1,
        FIX = 2,
        ROTATE_ARROUND = 3,
        ROTATE_ARROUND_PLAYER = 4
    }

    /// <summary>
    /// Update does nothing until SetCamActive has run. That call also supplies the scene the
    /// player-following types read.
    /// </summary>
    public class CCamera : CObject
    {
        protected CScene _scene;

        protected CamType _type;

        protected bool _currentCamActive;

        ///bool linkedCamera indicates whether the camera mouvement is linked to the player's position.	
        public bool linkedCamera;

        public Vector3 positionInit = new Vector3(30, 30, 30);
        public Vector3 position = new Vector3();
        public Vector3 target = new Vector3(0, 0, 0);
        public Vector3 linkVector = new Vector3(0, 0, 0);
        public float linkedZoom;

        ///valInc indicates the pulsion of the mouvement on the z axis
        protected float _valInc = 1;

        public Vector3 upVector = new Vector3(0, 1, 0);
        private float nearClip = .5f;
        public float farClip = 5000;
        private float fov = MathHelper.PiOver4;

        public float _rot;

        protected int _screenWidth = 800;
        protected int _screenHeight = 600;

        protected Matrix _proj;
        protected Matrix _view;

        public void SetCamActive(CScene scene)
        {
            scene.ActivCam = this;
            _currentCamActive = true;
            this._scene = scene;
        }

        public void SetData(int w, int h)
        {
            _screenWidth = w; _screenHeight = h;
            // Must run before Projection is read, which otherwise returns an unset matrix. At
            // 800x600 the aspect ratio is 1.333.
            _proj = Matrix.CreatePerspectiveFieldOfView(fov, (float)_screenWidth / _screenHeight, nearClip, farClip);
        }

        public void Init()
        {
            // Unit direction from the target to the start position. With the defaults (30,30,30)
            // it is about (0.577,0.577,0.577), the diagonal the All_PLAYER camera backs off along.
            linkVector = positionInit - target;
            linkVector.Normalize();
        }

        public CCamera()
        {
            position = positionInit;
        }

        public override void Update(CScene scene, GameTime gameTime)
        {
            if (!_currentCamActive)
                return;

            // Zoom before this frame's input, restored when the clamp below is hit.
            float zl = linkedZoom;

            if (scene.InGameState == InGameState.GameOver && this._type == CamType.All_PLAYER)
            {

                //this will be use for the camera of the stats screen
                //this camera is only created fore the _type All_PLAYER for the moment

                _rot += 0.5f;

                // Half a degree per update, so a full turn takes 720 updates.
                if (_rot >= 360) _rot = 0;

                this.target.X = this.target.Z = 16 * 8;
                this.target.Y = 60;

                // 128 / sin(22.5°) ≈ 334.5, which is already over 300. The zoom therefore starts
                // shrinking at once and swings until the distance drops below 0.
                float zsup = ((16 * 8) / (float)Math.Sin(fov / 2));

                //We move the camera on the Z axis for to be able to contemplate the graviton 
                linkedZoom += _valInc;
                zsup += linkedZoom;
                //we change the direction when we reach a limit
                if (zsup > 300)
                {
                    _valInc = -1;
                }
                else if (zsup < 0.0f)
                {
                    _valInc = 1;
                }


                this.position = target + Vector3.Transform((this.linkVector * zsup), Matrix.CreateRotationY(MathHelper.ToRadians(_rot)));
                return;
            }

            //we move the cam with the keyboard, what permit to zoom of unzoom
            if (GameGravitron._currentKeyboardState.IsKeyDown(Keys.A) || GameGravitron._currentGamePadState.ThumbSticks.Right.Y>0)
            {
                // A or right stick up moves closer by one unit per update; Q or stick down moves
                // away.
                this.linkedZoom--;
            }
            else if (GameGravitron._currentKeyboardState.IsKeyDown(Keys.Q) || GameGravitron._currentGamePadState.ThumbSticks.Right.Y<0)
            {
                this.linkedZoom++;
            }

            if (this._type == CamType.All_PLAYER)
            {
                BoundingSphere bs = _scene.GetPlayersBSphere();
                this.target = bs.Center;
                // Distance that fits the players' sphere in the view. For example, radius 30 gives
                // 30 / 0.383 ≈ 78, which is then kept within 70..500 before the zoom is added.
                float z = bs.Radius / (float)Math.Sin(fov / 2);
                
                //we calculate the distance the distance between the target and the camera
                //according the bounding sphere radius

                //find an optimum distance
                if (z < 70)
                {
                    z = 70;
                }
                if (z > 500)
                {
                    z = 500;

                }

                // Below 5 units the distance is pinned at 5 and this frame's zoom input is undone,
                // so zooming in stops there.
                if((z+this.linkedZoom)<5)
                {
                    z = 5;
                    this.linkedZoom = zl;
                }
                else
                {             
                    z += this.linkedZoom;
                }

                this.position = this.target + (this.linkVector * z);
            }
            else if (_type == CamType.ONE_PLAYER_FIX)
            {

                //We bind the camera on the player
                BoundingSphere bs = _scene.GetPlayersBSphere();
                // Only the target follows the players; the position stays where it was.
                this.target = bs.Center;
            }
            else if (_type == CamType.ROTATE_ARROUND)
            {
                //this is an experimental feature

                _rot += 0.5f;

                if (_rot >= 360)
                    _rot = 0;

                Vector3 v = position - target;
                float dist = 50f;

                v.X = dist;
                v.Y = 0;
                v.Z = 0;

                // The 50-unit arm tilted 30° up gives (43.3, 25, 0) before turning around Y.
                v = Vector3.Transform(v, Matrix.CreateRotationZ(MathHelper.ToRadians(30)));

                position = target + Vector3.Transform(v, Matrix.CreateRotationY(MathHelper.ToRadians(_rot)));
            }
            else if (_type == CamType.ROTATE_ARROUND_PLAYER)
            {

                //Bind on the player but this cam rotate arround him 
                //we will use this cam for the stats screen for example

                BoundingSphere bs = _scene.GetPlayersBSphere();
                this.target = bs.Center;
                this.target.Y += 10;

                _rot += 0.5f;

                if (_rot >= 360)
                {
                    _rot = 0;
                }

                Vector3 v = position - target;
                float dist = 30f;
                //We move the camera on the Z axis for to be able to contemplate the graviton 
                linkedZoom += _valInc;
                // linkedZoom is shared with the other types, so the swing between 20 and 300
                // starts from whatever zoom was left.
                dist += linkedZoom;
                //we change the direction when we reach a limit
                if (dist > 300)
                {
                    _valInc = -1;
                }
                else if (dist < 20.0f)
                {
                    _valInc = 1;
                }

                v.X = dist;
                v.Y = 0.4f;
                v.Z = 0;

                position = target + Vector3.Transform(v, Matrix.CreateRotationY(MathHelper.ToRadians(_rot)));
                position.Y += this.positionInit.Y;
            }
        }

        public Matrix View
        {
            get
            {
                _view = Matrix.CreateLookAt(position,target,upVector);
                return _view;
            }
        }

        public Matrix Projection
        {
            get {
                return _proj; }
        }

        public CamType Type
        {
            get { return this._type; }
            set { this._type = value; }
        }

        public Vector3 Dir
        {
            get
            {
                // Not normalized; its length is the camera distance.
                return this.target - this.position;
            }
        }
    }
}
