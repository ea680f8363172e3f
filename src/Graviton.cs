/*
 * Represents a player's ball. Each Update moves it with a position-difference (Verlet) step over
 * the terrain in scene.Sol and feeds speed, distance and heartbeat values to its audio cues. It
 * keeps linked atoms whose ring slots come from NextAtomAngle and NextAtomRadius. Draw renders the
 * model with either BasicEffect or a cloned shader effect, depending on GameGravitron.Shader20,
 * then adds a spinning halo quad sized to the attract sphere. Call LoadResources before drawing,
 * and call PlayMotor before Update outside demo mode. Calling Explode repeatedly grows the ball
 * until FinishExposion turns true, after which both draw methods skip it.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Gravitron
{
	#region Graviton class
    /// <summary>
    /// Graviton, your avatar in the game.
    /// It s a bouncing sphere with motion continuity.
    /// </summary>
    public class Graviton : CMesh
    {
        #region Members
        /// <summary>
        /// Started by PlayMotor. Update writes variables on these cues without a null check
        /// whenever the player is not in demo mode.
        /// </summary>
        protected Cue _motorSound;
        protected Cue _heartBeatSound;
        protected float _angle;

        /// <summary>
        /// Reduced by 0.2 on each Explode call.
        /// </summary>
        protected float _alpha = 1.0f;

        /// <summary>
        /// Seconds of game time accumulated by Update and passed to the shader as Timer.
        /// </summary>
        protected float _gameTime;
        /// <summary>
        /// This OwnerPlayer property is the owner of this graviton
        /// object
        /// </summary>
        public Player _ownerPlayer;

        /// <summary>
        /// The color of the shield texture
        /// </summary>
        private Vector4 _colorDiffuse;
        /// <summary>
        /// Bounding sphere for attract event
        /// </summary>
        private BoundingSphere _attractBSphere;

        /// <summary>
        /// Atoms attached by LinkAtom. The Angle of the first entry rotates every angle returned by
        /// NextAtomAngle.
        /// </summary>
        private ArrayList _atomList = new ArrayList();

        /// <summary>
        /// Next atom radius index
        /// </summary>
        protected int _nextAtomAngleIndice;
        /// <summary>
        /// Shield texture
        /// </summary>
        protected Texture2D _gravitonTexture;
        /// <summary>
        /// Radion vertices
        /// </summary>
        protected VertexPositionTexture[] _radionVertices;
        /// <summary>
        /// Radion texture
        /// </summary>
        protected Texture2D _radionTexture;
        /// <summary>
        /// Radion angle
        /// </summary>
        protected float _angleRadion;

        /// <summary>
        /// Radion vertex declaration
        /// </summary>
        private VertexDeclaration _vertexDeclarationRadion;
        /// <summary>
        /// Finish explosion ?
        /// </summary>
        protected bool _finishExplosion;
       
        #endregion
        #region Properties

        /// <summary>
        /// Unlink atoms from ball
        /// </summary>
        public void UnlinkAtoms()
        {
            foreach (CAtom atom in _atomList)
            {
                // Each atom's back reference is cleared before the list is emptied, so no atom
                // still names this ball as its owner.
                atom.Owner = null;
            }
            _atomList.Clear();
        }

        /// <summary>
        /// Finish explosion ?
        /// </summary>
        public bool FinishExposion
        {
            get { return _finishExplosion; }
        }
        /// <summary>
        /// Set/Get the Mass of the ball
        /// </summary>
        public override float Mass
        {
            get
            {
                return _mass;
            }
            set
            {
                _mass = value;
                // Every set raises turbulence by 0.2 and _speed by 0.1, even when the mass is
                // unchanged. A larger mass also widens the attract sphere and the halo.
                _turbulance += 0.2f;
                _speed += 0.1f;
            }
        }
        /// <summary>
        /// Get next radius of an atom for this ball. Just for drawing purpose
        /// </summary>
        public float NextAtomRadius
        {
            get
            {
                return _nextAtomRadius;
            }
        }
        /// <summary>
        /// Get next angle of an atom for this ball. Just for drawing purpose
        /// </summary>
        private static float[] _PrecomputedAtomPos = {0,180,90,270,45,135,225,315,22,112,202,292,67,157,247,337};
        /// <summary>
        /// Reading this property changes state: each read advances a 16-step cycle through
        /// _PrecomputedAtomPos. The table fills a ring by halving the gaps: 0 and 180 first, then
        /// 90 and 270, then the 45-degree and roughly 22-degree offsets.
        /// </summary>
        public float NextAtomAngle
        {
            get
            {
                // Save the actual indice
                int i = _nextAtomAngleIndice;
                // the next time, pick up a new radius
                if (_nextAtomAngleIndice == 0) _nextAtomRadius++;
                // Reads at index 0 first add 1 to _nextAtomRadius, so each new ring of 16 slots
                // sits one unit further out. From the initial 2.0, the first ring uses 3.0 when
                // the radius is read after the angle.
                if (_nextAtomAngleIndice == 15)
                {
                    _nextAtomAngleIndice = 0;

                }
                else _nextAtomAngleIndice++;

                // With zero or one linked atom the raw table angle is returned; with more, the
                // first atom's angle is added.
                if (_atomList.Count > 1)
                {
                    float Angle = _PrecomputedAtomPos[i] + ((CAtom)_atomList[0]).Angle;
                    // Wraps the sum once. For example, table entry 270 with the first atom at 120
                    // gives 390, which becomes 30.
                    if (Angle >= 360.0f) Angle -= 360.0f;
                    return Angle;
                }
                else
                    return _PrecomputedAtomPos[i];
            }
        }
        #endregion
        /// <summary>
        /// The radius starts at 2.0 and grows by 1 per ring of 16 angle reads.
        /// </summary>
        protected float _nextAtomRadius = 2.0f;
        /// <summary>
        /// Sent to the shaders as TurbDensity; both the Mass setter and Explode increase it.
        /// </summary>
        protected float _turbulance = 0.8f;
        protected float _speed = 0.3f;

        /// <summary>
        /// Graviton Constructor
        /// </summary>
        /// <param name="rsc">Rsc directory</param>
        /// <param name="color">color of the ball</param>
        public Graviton(string rsc, Color color)
            : base(rsc)
        {
            _colorDiffuse = color.ToVector4();
            // Halving the color dims it. The result tints the BasicEffect lighting colors and the
            // halo's xColor.
            _colorDiffuse = _colorDiffuse / 2.0f;
        }
        
        /// <summary>
        /// Starting the motor and the heartbeat sound
        /// </summary>
        public void PlayMotor()
        {
            _motorSound = GameGravitron.AudioManager.PlayGraviton();
            _heartBeatSound = GameGravitron.AudioManager.PlayHeartBeat();
        }
        /// <summary>
        /// Stop motor sound
        /// </summary>
        public void StopMotor()
        {
            // These null checks mean StopMotor does nothing for a cue that PlayMotor never
            // started.
            if (_motorSound != null)
                _motorSound.Stop(AudioStopOptions.AsAuthored);

            if (_heartBeatSound != null)
                _heartBeatSound.Stop(AudioStopOptions.AsAuthored);

        }

        /// <summary>
        /// Adding atom to ball
        /// </summary>
        /// <param name="atom">atom instance</param>
        public void LinkAtom(CAtom atom)
        {
            _atomList.Add(atom);
            atom.Owner = this;
        }
        public void UnLinkAtom(CAtom atom)
        {
            _atomList.Remove(atom);
            atom.Owner = null;
        }

        /// <summary>
        /// Collision avec le SOL.
        /// </summary>

        public override void Update(CScene scene, GameTime gameTime)
        {

            // A dead player's ball stops moving, and its audio variables are no longer updated.
            if (_ownerPlayer.Dead)
                return;


            // oldPosition becomes _oldpos at the end of the step, so the next step's _pos -
            // _oldpos is this step's displacement, which works as the implicit velocity.
            Vector3 oldPosition = _pos, normal = Vector3.Zero;
            float ballScale = ScaleF;

            // IA
            if (_ownerPlayer.Ia)
            {
                // gravity update
                VelocityI += CScene.Gravity;

                if (scene.Sol.GetNormal(_pos, ref normal))
                {
                    double angle = 0;
                    // The slope angle is acos of the normal's dot product with up. An exactly
                    // vertical or zero normal leaves it at 0.
                    if (normal != Vector3.UnitY && normal != Vector3.Zero)
                        angle = Math.Acos(Vector3.Dot(normal, Vector3.UnitY));

                    float dangle = MathHelper.ToDegrees((float)angle);
                    // Dropping Y keeps the normal's horizontal part, which points downhill on a
                    // height field. Adding it to VelocityI pushes the ball down slopes.
                    normal.Y = 0.0f;

                    // Demo collision
                    if (dangle > 35.0f)
                    {
                        // For steep ground over 35 degrees, the AI ball is reflected off the slope
                        // instead of being pushed down it.
                        Vector3 newVel = Vector3.Zero;
                        Vector3 v = Velocity;
                        float vitesse = v.Length();
                        if (v != Vector3.Zero)
                        {
                            Vector3 n = Vector3.Normalize(Vector3.Negate(normal));
                            v = Vector3.Normalize(v);
                            // This is the reflection r = v - 2(v·n)n, with n pointing uphill. For
                            // example, v = (1,0,0) and n = (-1,0,0) give 2·1·n + v = (-1,0,0), so
                            // the ball turns straight back. Normalizing and then scaling by
                            // vitesse changes only the direction.
                            newVel = 2.0f * Vector3.Dot(Vector3.Negate(v), n) * n + v;
                            newVel = Vector3.Normalize(newVel);
                        }

                        newVel = newVel * vitesse;
                        // This branch moves the ball directly by the reflected velocity and skips
                        // the Verlet step and the downhill push.
                        Pos += newVel;

                    }
                    else
                    {
                        // Verlet step: new = pos + (pos - oldpos) + a·dt². For example, pos 10,
                        // oldpos 9, a 0 and dt 1 give 11.
                        VelocityI += normal * 4.0f; 
                        // calculating the next position of the ball
                        _pos += _pos - _oldpos + VelocityI * CScene.TimeStep * CScene.TimeStep;
                    }
                }
                else
                {
                    _pos += _pos - _oldpos + VelocityI * CScene.TimeStep * CScene.TimeStep;
                }

                // When GetHeight reports terrain, _pos, passed by reference, is lifted by the
                // ball's scale plus 1 so the ball rests on the surface.
                if (scene.Sol.GetHeight(_pos, ref _pos))
                    _pos.Y = _pos.Y + (ballScale + 1.0f);

                // update for next loop
                _oldpos = oldPosition;
                // In demo mode the sound block is skipped, so the cues do not need to exist.
                if (!_ownerPlayer.DemoMode)
                {
                    _motorSound.SetVariable("GravitonSpeed", Velocity.Length());

                    float distance = 1.0f;
                    if (_ownerPlayer.Scene.MultiPlayerMode)
                    {
                        // In multiplayer the distance is measured to the active camera and divided
                        // by 10. Otherwise it is measured to the first player's ball, which gives
                        // 0 for that player's own ball.
                        distance = Vector3.Distance(_pos, scene.ActivCam.position) / 10.0f;

                    }
                    else
                    {
                        Player player = (Player)_ownerPlayer.Scene.Players()[0];
                        distance = Vector3.Distance(_pos, player.GetGraviton.Pos);
                    }

                    _motorSound.SetVariable("GravitonDist", distance);
                    _heartBeatSound.SetVariable("GravitonBeat", 0.0f);
                }
                // VelocityI accumulates this step's accelerations and is cleared so gravity is not
                // applied twice.
                VelocityI = Vector3.Zero;

                // The halo turns 3 degrees per update and jumps back to 360 once it reaches 0 or
                // below.
                _angleRadion -= 3.0f;
                if (_angleRadion <= 0.0f) _angleRadion = 360.0f;
                // Milliseconds is only the 0 to 999 millisecond part of the elapsed TimeSpan, so a
                // frame over one second adds just the remainder.
                _gameTime += gameTime.ElapsedGameTime.Milliseconds / 1000.0f;
            }
            else
            {
                // gravity update
                VelocityI += CScene.Gravity;

                // The player-controlled branch always applies the downhill push and has no
                // 35-degree reflection.
                if (scene.Sol.GetNormal(_pos, ref normal))
                {
                    normal.Y = 0.0f;
                    VelocityI += normal * 4.0f; 
                }
                // calculating the next position of the ball
                _pos += _pos - _oldpos + VelocityI * CScene.TimeStep * CScene.TimeStep;
                if (scene.Sol.GetHeight(_pos, ref _pos))
                    _pos.Y = _pos.Y + (ballScale + 1.0f);
                
                // update for next loop
                _oldpos = oldPosition;

                if (!_ownerPlayer.DemoMode)
                {
                    _motorSound.SetVariable("GravitonSpeed", Velocity.Length());

                    float distance = 1.0f;
                    if (_ownerPlayer.Scene.MultiPlayerMode)
                    {
                        distance = Vector3.Distance(_pos, scene.ActivCam.position) / 10.0f;

                    }
                    else
                    {
                        Player player = (Player)_ownerPlayer.Scene.Players()[0];
                        distance = Vector3.Distance(_pos, player.GetGraviton.Pos);
                    }

                    _motorSound.SetVariable("GravitonDist", distance);
                    
                    // The heartbeat falls as Acceleration.X rises. For example, 0.25 gives (1 -
                    // 0.25) × 100 = 75.
                    float d = (1.0f - _ownerPlayer.Acceleration.X) * 100.0f;
                    _heartBeatSound.SetVariable("GravitonBeat", d);
                }
                VelocityI = Vector3.Zero;

                _angleRadion -= 3.0f;
                if (_angleRadion <= 0.0f) _angleRadion = 360.0f;
                _gameTime += gameTime.ElapsedGameTime.Milliseconds / 1000.0f;

            }
        }

        /// <summary>
        /// Draws the model with a caller-chosen technique and view/projection, restoring each
        /// effect's previous technique afterwards. The effects must expose Timer, TurbDensity,
        /// xTexture and WorldViewProj.
        /// </summary>
        public override void DrawShadow(CScene scene, Matrix view, Matrix projection, string technique)
        {
            if (_ownerPlayer.Dead && FinishExposion)
                return;

            Matrix viewProjection = view * projection;

            foreach (ModelMesh mesh in _model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // Save previous effect
                    EffectTechnique oldtechnique = effect.CurrentTechnique;
                   
                    // Draw reflected  graviton

                    effect.CurrentTechnique = effect.Techniques[technique];
                    effect.Parameters["Timer"].SetValue(_gameTime);
                    effect.Parameters["TurbDensity"].SetValue(_turbulance);
                    effect.Parameters["xTexture"].SetValue(_gravitonTexture);


                        // The world matrix combines the mesh's bone transform with ltm, then
                        // multiplies by the supplied view-projection.
                        Matrix worldMatrix = _transformsMatrixTmp[mesh.ParentBone.Index] * ltm;
                        effect.Parameters["WorldViewProj"].SetValue(worldMatrix * viewProjection);
                    mesh.Draw();
                    effect.CurrentTechnique = oldtechnique;

                }
            }
        }

        public override void Draw(GraphicsDeviceManager gDevice, CScene scene)
        {

            if (_ownerPlayer.Dead && FinishExposion)
                return;

            // Without Shader20, the model's effects are cast to BasicEffect. This holds only
            // because LoadResources replaces the effects only when Shader20 is set.
            if (!GameGravitron.Shader20)
            {
                Vector3 diffuseColor = new Vector3(_colorDiffuse.X, _colorDiffuse.Y, _colorDiffuse.Z);
                // Set parameter to the effect
                foreach (ModelMesh mesh in _model.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {

                        // The halved color is used for the ambient, diffuse and emissive terms, so
                        // the ball shows a flat tint.
                        effect.AmbientLightColor = diffuseColor;
                        effect.DiffuseColor = diffuseColor;
                        effect.EmissiveColor = diffuseColor;
                        effect.EnableDefaultLighting();
                        effect.View = scene.ActivCam.View;
                        effect.Projection = scene.ActivCam.Projection;
                        effect.World = _transformsMatrixTmp[mesh.ParentBone.Index] * ltm;

                    }
                    mesh.Draw();
                }
            }
            else
            {
                foreach (ModelMesh mesh in _model.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        effect.Parameters["Timer"].SetValue(_gameTime);
                        effect.Parameters["TurbDensity"].SetValue(_turbulance);
                        // Alpha is fixed at 0.1 here, independent of _alpha.
                        effect.Parameters["Alpha"].SetValue(0.1f);
                        effect.Parameters["xTexture"].SetValue(_gravitonTexture);
                        effect.Parameters["WorldViewProj"].SetValue(_transformsMatrixTmp[mesh.ParentBone.Index] * ltm * (scene.ActivCam.View * scene.ActivCam.Projection));
                        mesh.Draw();
                    }
                }
            }






            // The halo radius is the bounding radius plus Mass. It spins about Y and is placed at
            // ltm's translation only, ignoring ltm's rotation and scale.
            BoundingSphere bSphere = GetAttractBSphere();
            float scaleMag = bSphere.Radius;
            Matrix projMatrix = Matrix.CreateRotationY(MathHelper.ToRadians(_angleRadion))
                                 * Matrix.CreateScale(scaleMag) * Matrix.CreateTranslation(ltm.Translation);


            //Setup our device for added in buddies drawing
            gDevice.GraphicsDevice.RenderState.AlphaBlendEnable = true;             //enable transparency
            gDevice.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;      //no z writes
            // With BlendFactor on both sides and Add, the result is factor × source + factor ×
            // destination, using whatever BlendFactor the device currently holds.
            gDevice.GraphicsDevice.RenderState.SourceBlend = Blend.BlendFactor;
            gDevice.GraphicsDevice.RenderState.DestinationBlend = Blend.BlendFactor;
            gDevice.GraphicsDevice.RenderState.BlendFunction = BlendFunction.Add;

            RessourceManager._EffectSeries.CurrentTechnique = RessourceManager._EffectSeries.Techniques["TexturedColor"];
            RessourceManager._EffectSeries.Parameters["xTexture"].SetValue(_radionTexture);
            RessourceManager._EffectSeries.Parameters["xProjection"].SetValue(projMatrix * (scene.ActivCam.View * scene.ActivCam.Projection));
            RessourceManager._EffectSeries.Parameters["xColor"].SetValue(_colorDiffuse);

            RessourceManager._EffectSeries.Begin();
            foreach (EffectPass pass in RessourceManager._EffectSeries.CurrentTechnique.Passes)
            {
                pass.Begin();

                // The declaration is created on first use and reused on later draws.
                if (_vertexDeclarationRadion == null)
                {
                    _vertexDeclarationRadion = new VertexDeclaration(
                        gDevice.GraphicsDevice,
                        VertexPositionTexture.VertexElements);
                }

                gDevice.GraphicsDevice.VertexDeclaration = _vertexDeclarationRadion;
                // Two triangles consume the six vertices built by InitRadionVertices.
                gDevice.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, _radionVertices, 0, 2);

                pass.End();
            }
            RessourceManager._EffectSeries.End();

            //reset the state so everything draws properly next frame
            gDevice.GraphicsDevice.RenderState.AlphaBlendEnable = false;           //disable transparency
            // Only blending and depth writes are restored; the blend settings stay at
            // BlendFactor/Add.
            gDevice.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;      //z writes back on

        }

        public override void LoadResources(GraphicsDeviceManager gDevice, ContentManager content)
        {
            // This runs before the mesh loop below, which reads _model.
            base.LoadResources(gDevice, content);
            // The halo quad is loaded on both render paths, because Draw always renders it.
            _radionTexture = content.Load<Texture2D>("Media/Textures/halo");
            InitRadionVertices();
            if (GameGravitron.Shader20)
            {
                // _ownerPlayer must be set before this call when Shader20 is on. The texture name
                // uses the player number, for example player 2 loads "Media/Textures/Gravitron2".
                _gravitonTexture = content.Load<Texture2D>("Media/Textures/Gravitron" + _ownerPlayer.PlayerNumber.ToString());
                foreach (ModelMesh mesh in _model.Meshes)
                {

                    // Each mesh part gets its own clone, so the per-ball Timer, turbulence and
                    // texture values don't spill onto other balls that use the shared effect.
                    foreach (ModelMeshPart part in  mesh.MeshParts)
                        part.Effect = RessourceManager._EffectVBomb.Clone(gDevice.GraphicsDevice);
                    

                }
            }

        }



        /// <summary>
        /// Init_Radion_Vertices
        /// </summary>

        private void InitRadionVertices()
        {
            //creating vertices for the radion
            _radionVertices = new VertexPositionTexture[6];

            // The half-size of 1 gives a flat 2×2 square in the XZ plane at Y = 0. The draw scale
            // then stretches it to the attract radius.
            float si = 1.0f;

            //set our position info
            _radionVertices[0].Position = new Vector3(-si, 0.0f, si); //bottom left
            // Corners map onto the full 0 to 1 texture range. Vertices 0 to 2 and 3 to 5 form the
            // two triangles that cover the square.
            _radionVertices[0].TextureCoordinate.X = 0.0f;
            _radionVertices[0].TextureCoordinate.Y = 0.0f;

            _radionVertices[1].Position = new Vector3(si, 0.0f, -si); //top right
            _radionVertices[1].TextureCoordinate.X = 1.0f;
            _radionVertices[1].TextureCoordinate.Y = 1.0f;

            _radionVertices[2].Position = new Vector3(-si, 0.0f, -si); //top left
            _radionVertices[2].TextureCoordinate.X = 0.0f;
            _radionVertices[2].TextureCoordinate.Y = 1.0f;

            _radionVertices[3].Position = new Vector3(si, 0.0f, -si); //top right
            _radionVertices[3].TextureCoordinate.X = 1.0f;
            _radionVertices[3].TextureCoordinate.Y = 1.0f;

            _radionVertices[4].Position = new Vector3(-si, 0.0f, si); //bottom left
            _radionVertices[4].TextureCoordinate.X = 0.0f;
            _radionVertices[4].TextureCoordinate.Y = 0.0f;

            _radionVertices[5].Position = new Vector3(si, 0.0f, si); //bottom right
            _radionVertices[5].TextureCoordinate.X = 1.0f;
            _radionVertices[5].TextureCoordinate.Y = 0.0f;
        }

        /// <summary>
        /// Get the attract BSphere for this ball
        /// </summary>
        /// <returns></returns>
        public BoundingSphere GetAttractBSphere()
        {
            BoundingSphere bSphere = GetBSphere();
            _attractBSphere.Center = bSphere.Center;
            // The collision sphere is widened by Mass. Since BoundingSphere is a struct, the
            // caller gets a copy of the stored field.
            _attractBSphere.Radius = bSphere.Radius + Mass;
            return _attractBSphere;
        }



        /// <summary>
        /// Explode !
        /// </summary>
        public void Explode()
        {
            // Each call adds 0.2 turbulence and 0.1 scale and removes 0.2 alpha. Starting from a
            // scale of 1.0, it takes about 90 calls for ScaleF to reach 10 and mark the explosion
            // finished.
            _turbulance = _turbulance + 0.2f;
            ScaleF = ScaleF + 0.1f;
            _alpha = _alpha - 0.2f;
            if (ScaleF >= 10.0f)
            {
                _finishExplosion = true;
            }

        }
    }
    #endregion
}
