/*
 * Scene objects form a hierarchy: a base with no-op hooks, a 3D body moved by Verlet integration,
 * a model-backed mesh that draws and bounces off other spheres, and a plane that draws a mesh or a
 * water quad and bounces or kills what touches it. Velocity is never stored; it is always the
 * difference between _pos and _oldpos, so any write to Pos also sets the velocity. Impulses gather
 * in VelocityI and are used up and cleared by the next Update. LoadResources must run before Draw,
 * because models, bone transforms, bounding spheres and textures are fetched there.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Gravitron
{
    //-----------------------------------
    ///////////////////////////////////
    // objects
    /////////////////////////////////// 
    public class CObject
    {
        
        public CObject()
        {
            
        }

        virtual public void Draw(GraphicsDeviceManager gDevice, CScene scene)
        {
            return;
        }

        virtual public void DrawShadow(CScene scene, Matrix view, Matrix projection, string technique)
        {
            return;
        }
        
        virtual public void LoadResources(GraphicsDeviceManager gDevice, ContentManager content)
        {
            return;
        }

        virtual public void Update(CScene scene, GameTime gameTime)
        {
            return;
        }

        virtual public BoundingSphere GetBSphere()
        {
            return BSphereEmpty;
        }

        /// <summary>
        /// Shared zero-radius sphere at the origin, returned by objects with no geometry;
        /// BoundingSphere is a struct, so callers get a copy.
        /// </summary>
        private static BoundingSphere BSphereEmpty = new BoundingSphere(new Vector3(0, 0, 0), 0);        
    }

    //-------------------------------
    public class CObject3D : CObject
    {
        
        /// <summary>
        /// The world sphere radius stays 0 until GetBSphere first fills it in.
        /// </summary>
        public CObject3D()
        {
            _pos = _oldpos = Vector3.Zero;
            _localBsphere.Center = _pos;
            _localBsphere.Radius = 0; 
            _worldBsphere.Center = _pos;                           
        }

        /// <summary>
        /// Setting _oldpos to the same point as _pos gives the object zero starting velocity.
        /// </summary>
        public void Init(Vector3 p, float m)
        {
            _pos = p; _oldpos = p; Mass =m;
        }

        /// <summary>
        /// The local sphere is moved by ltm and its radius is scaled by the largest scale axis, so
        /// the sphere still encloses non-uniformly scaled geometry; scale (1,3,2) with local radius
        /// 2 gives a world radius of 6.
        /// </summary>
        public override BoundingSphere GetBSphere()
        {
            // compute world bsphere
            _worldBsphere.Center = Vector3.Transform(_localBsphere.Center, ltm);
            float scalemax = MathHelper.Max(_scale.X, _scale.Y);
            scalemax = MathHelper.Max(scalemax, _scale.Z);
            _worldBsphere.Radius = _localBsphere.Radius * scalemax;

            return _worldBsphere;
        }

        /// <summary>
        /// Position Verlet: new = pos + (pos - oldpos) + a*dt². With pos.Y 0, oldpos.Y -1, a.Y -10
        /// and TimeStep 0.1, the new Y is 0 + 1 - 0.1 = 0.9.
        /// </summary>
        public override void Update(CScene scene, GameTime gameTime)
        {
            Vector3 oldpos = _pos;

            // Gravity is added to the impulse each step, so it acts as a constant acceleration
            // alongside any impulses set from outside.
            _velocityI += CScene.Gravity;

            

            // verlet integration

            _pos += _pos - _oldpos + _velocityI * CScene.TimeStep * CScene.TimeStep;

            // Restores the position captured before integration as the previous position, which
            // keeps the implicit velocity correct for the next step.
            _oldpos = oldpos;
            // Impulses last a single step; without this reset they would build up frame after
            // frame.
            _velocityI = Vector3.Zero;
        }

        public virtual bool Collide(CObject3D obj3D)
        {
            return false;
        }

        /// <summary>
        /// The default has no surface, so it returns false and leaves posOut untouched.
        /// </summary>
        public virtual bool GetHeight(Vector3 pos, ref Vector3 posOut)
        {
            return false;
        }

        public virtual bool GetNormal(Vector3 pos, ref Vector3 normal)
        {
           return false;
        }

        /// <summary>
        /// The surface's GetHeight writes straight into _pos; if it returns false, _pos keeps its
        /// value and only the offset is added.
        /// </summary>
        public virtual void Snap(CObject3D objToSnapOn, float offsetY)
        {
            // force on ground with apropriate offset
            objToSnapOn.GetHeight(_pos, ref _pos);
            _pos.Y += offsetY;

            // force to not move at next Update
            _oldpos = _pos;
        }

        /// <summary>
        /// Displacement per integration step, not per second.
        /// </summary>
        public Vector3 Velocity
        {
            get { return _pos - _oldpos; }
        }

        public Vector3 VelocityI
        {
            get { return _velocityI; }
            set { _velocityI = value; }
        }

        public Vector3 Scale
        {
            get { return _scale; }
            set { _scale = value; }
        }

        public float ScaleF
        {
            // The largest of the three scale axes; the setter applies one uniform scale.
            get { return MathHelper.Max(_scale.Z, MathHelper.Max(_scale.X, Scale.Y)); }
            set { _scale.X = _scale.Y = _scale.Z = value; }
        }

        virtual public float Mass
        {
            get { return _mass; }
            set { _mass = value; }
        }

        public Vector3 Pos
        {
            get { return _pos; }
            // Moving the old position to the current one means an assignment sets the velocity to
            // the jump just made; Collide relies on this to set outgoing velocities.
            set { _oldpos = _pos; _pos = value; _ltmNeedCompute = true;}
        }

        protected bool _ltmNeedCompute = true;
        private Matrix _ltm;
        /// <summary>
        /// Built as Scale * Rotation * Translation, so XNA row vectors are scaled first, then
        /// rotated, then moved to _pos.
        /// </summary>
        public Matrix ltm
        {
            get
            {
                if (_ltmNeedCompute)
                {
                    _ltm = Matrix.CreateTranslation(_pos);
                    _ltm = _rot * _ltm;
                    _ltm = Matrix.CreateScale(_scale) * _ltm;
                }
                return _ltm;
            }
        }

        protected BoundingSphere _localBsphere;
        protected BoundingSphere _worldBsphere;
        protected Vector3 _pos, _oldpos ;
        protected Matrix _rot = Matrix.Identity;
        protected Vector3 _scale = Vector3.One;
        protected Vector3 _velocityI = Vector3.Zero;
        protected float _mass = 1;
    }

    //---------------------------------
    // CSceneObject
    ///////////////////////////////////
    // 3D objects with a visual representation
    ///////////////////////////////////

    public class CMesh : CObject3D
    {
        /// <summary>
        /// An empty string means the mesh has no model; a null string would throw on its Length
        /// checks.
        /// </summary>
        protected string _rsc;
        protected Model _model;
        /// <summary>
        /// Absolute bone transforms, filled in LoadResources and read by Draw per mesh part.
        /// </summary>
        protected Matrix[] _transformsMatrixTmp;
        protected Model _modelBSphere;
        protected Matrix _matrixBSphere = new Matrix();

        /// <summary>
        /// Model names are registered with RessourceManager here and fetched later in
        /// LoadResources; the debug sphere model is registered for every mesh.
        /// </summary>
        public CMesh(string rsc)
        {
            _rsc = rsc;
            if (_rsc.Length > 0)
                RessourceManager.AddModel(_rsc);
            RessourceManager.AddModel("Media\\Models\\BSphere");
        }

        /// <summary>
        /// Draws a black wireframe of the given sphere with depth testing off, so it shows through
        /// other geometry; the fill mode and depth setting are saved first and restored at the end.
        /// Needs _modelBSphere loaded by LoadResources.
        /// </summary>
        public void DrawBSphere(BoundingSphere bSphere, GraphicsDeviceManager gDevice, CScene scene)
        {
            // store fillrate and set to wireframe
            FillMode outMode = gDevice.GraphicsDevice.RenderState.FillMode;
            gDevice.GraphicsDevice.RenderState.FillMode = FillMode.WireFrame;
            bool outDepthBuffer = gDevice.GraphicsDevice.RenderState.DepthBufferEnable;
            gDevice.GraphicsDevice.RenderState.DepthBufferEnable = false;

            // The debug sphere model is scaled by the radius and then placed at the centre.
            _matrixBSphere = Matrix.CreateScale(bSphere.Radius);
            _matrixBSphere.Translation = bSphere.Center;

            foreach (ModelMesh mesh in _modelBSphere.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // Set effect parameters
                    BasicEffect basicEffect = (BasicEffect)effect;

                    basicEffect.AmbientLightColor = Vector3.Zero;
                    basicEffect.DiffuseColor = Vector3.Zero;
                    basicEffect.EmissiveColor = Vector3.Zero;

                  
                    basicEffect.View = scene.ActivCam.View;
                    basicEffect.Projection =scene.ActivCam.Projection;
                    basicEffect.World = _matrixBSphere; 

                }

                mesh.Draw();
            }

            // restore fillrate
            gDevice.GraphicsDevice.RenderState.FillMode = outMode;
            gDevice.GraphicsDevice.RenderState.DepthBufferEnable = outDepthBuffer;
        }

        public override void DrawShadow(CScene scene, Matrix view, Matrix projection, string technique)
        {
            return;
        }

        /// <summary>
        /// Each mesh part is placed by its bone's absolute transform followed by the object's ltm.
        /// When the scene has an active light, it replaces the first default light, and the light's
        /// Ambient value is used as the diffuse colour.
        /// </summary>
        public override void Draw(GraphicsDeviceManager gDevice, CScene scene)
        {
            foreach (ModelMesh mesh in _model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // Set effect parameters
                    BasicEffect basicEffect = (BasicEffect)effect;
                    basicEffect.EnableDefaultLighting();
                    basicEffect.View = scene.ActivCam.View;
                    basicEffect.Projection = scene.ActivCam.Projection;
                    if (scene.ActivLight != null)
                    {
                        basicEffect.DirectionalLight0.Direction = scene.ActivLight.Dir;
                        basicEffect.DirectionalLight0.DiffuseColor = scene.ActivLight.Ambient;
                    }
                    basicEffect.World = _transformsMatrixTmp[mesh.ParentBone.Index] * ltm;
                }
                
                mesh.Draw();
            }
        }

        /// <summary>
        /// Loads the model, caches its bone transforms and builds the local bounding sphere from
        /// all mesh spheres. With no resource name it returns at once, so the debug sphere model is
        /// not loaded either.
        /// </summary>
        public override void LoadResources(GraphicsDeviceManager gDevice, ContentManager content)
        {
            if (_rsc.Length == 0) return;

            if (RessourceManager.GetModel(_rsc, ref _model) && _model.Bones.Count > 0)
            {
                _transformsMatrixTmp = new Matrix[_model.Bones.Count];
                _model.CopyAbsoluteBoneTransformsTo(_transformsMatrixTmp);

                // compute bsphere
                BoundingSphere bsphereTmp = new BoundingSphere();
                Matrix matTmp;
                Vector3 posTmp;
                foreach (ModelMesh mesh in _model.Meshes)
                {
                    // Each mesh sphere is moved into model space. A point on its surface (centre
                    // plus radius along X) is moved too, and the distance between the two gives
                    // the new radius, so bone scale is carried over. With radius 2 and a bone that
                    // scales by 3, the radius becomes 6.
                    posTmp = Vector3.Zero;
                    
                    matTmp = _transformsMatrixTmp[mesh.ParentBone.Index];

                    bsphereTmp = mesh.BoundingSphere;
                    
                    // compute radius
                    posTmp = posTmp + bsphereTmp.Center;
                    posTmp.X = posTmp.X + bsphereTmp.Radius;
                    bsphereTmp.Center = Vector3.Transform(bsphereTmp.Center, matTmp);
                    posTmp = Vector3.Transform(posTmp, matTmp);
                    posTmp = posTmp - bsphereTmp.Center; 
                    bsphereTmp.Radius = posTmp.Length();

                    // _localBsphere starts at radius 0 at the origin, so the merged result always
                    // contains the origin as well as every mesh sphere.
                    _localBsphere = BoundingSphere.CreateMerged(_localBsphere, bsphereTmp);

                }

                // Only the centre is reset; the merged radius is kept, and the sphere is treated
                // as centred on the object's origin.
                _localBsphere.Center = Vector3.Zero;   
             }

            // bsphere representation
            RessourceManager.GetModel("Media\\Models\\BSphere", ref _modelBSphere);
        }

        // bounce
        public override bool Collide(CObject3D obj3D1)
        {
            // Elastic bounce along the line between the sphere centres; the velocity parts across
            // that line are kept unchanged.
            BoundingSphere bsphere1 = obj3D1.GetBSphere();
            BoundingSphere bsphere2 = this.GetBSphere();
            if (!bsphere2.Intersects(bsphere1)) return false;

            Vector3 vel1 = obj3D1.Velocity;
            float mass1 = obj3D1.Mass;

            Vector3 vel2 = this.Velocity;
            float mass2 = this.Mass;

            Vector3 dir = bsphere2.Center - bsphere1.Center;
            dir.Normalize();

            Vector3 vel1proj = dir * Vector3.Dot(dir, vel1);
            Vector3 vel1ortho = vel1 - vel1proj;

            // The direction is reversed for the second body, but the projection does not depend on
            // the sign of dir, so the result is the same.
            dir = bsphere1.Center - bsphere2.Center;
            dir.Normalize();
            Vector3 vel2proj = dir * Vector3.Dot(dir, vel2);
            Vector3 vel2ortho = vel2 - vel2proj;
  
            // This is v1' = ((m1-m2)v1 + 2 m2 v2)/(m1+m2), and v2' is the mirror form. With equal
            // masses, v1 (1,0,0) and v2 zero, the results are v1' 0 and v2' (1,0,0): the normal
            // velocities swap.
            Vector3 vel1projout = (vel1proj * mass1 + vel2proj * mass2 - (vel1proj-vel2proj) * mass2) / (mass1 + mass2);
            Vector3 vel2projout = (vel1proj * mass1 + vel2proj * mass2 - (vel2proj-vel1proj) * mass1) / (mass1 + mass2);

            Vector3 vel1out = vel1projout + vel1ortho;
            Vector3 vel2out = vel2projout + vel2ortho;

            // Through the Pos setter each body moves by its outgoing velocity at once, and that
            // move becomes its velocity for the next Verlet step.
            obj3D1.Pos += vel1out;
            this.Pos += vel2out;

            return true;
        }

    }

    //--------------------------
    internal class CPlane : CMesh
    {
        /// <summary>
        /// When true, the plane is drawn as animated water and kills any Graviton that touches it.
        /// </summary>
        protected bool _deathPlane;
        /// <summary>
        /// Cleared when no resource name is given, in which case only a death plane draws anything.
        /// </summary>
        protected bool _gotMesh = true;
        /// <summary>
        /// Multiplies the reflected speed in Collide; it is applied only above speed 1.
        /// </summary>
        protected float _friction = 1;
        // water
        protected VertexPositionTexture[] _vertices;
        VertexDeclaration _vertexDeclaration;
        protected Texture2D _textureNormal;
        protected TextureCube _textureEnv;
        /// <summary>
        /// Animation time for the water shader, advanced in Update.
        /// </summary>
        protected float _gameTime;

        /// <summary>
        /// _pos is a point on the plane, and _rot.Up holds the unit normal that Collide uses for
        /// its distance and reflection.
        /// </summary>
        public CPlane(string rsc, Vector3 pos, Vector3 normal) : base(rsc)
        {
            _pos = pos;
            _rot = Matrix.Identity;

            // compute rotation from normal
            normal.Normalize();
            _rot.Up = normal;
            
            if (rsc.Length == 0)
                _gotMesh = false;
        }

        public float Friction
        {
            get { return _friction; }
            set { _friction = value; }
        }

        public bool Death
        {
            get { return _deathPlane; }
            set { _deathPlane = value; }
        }

        /// <summary>
        /// Death planes skip the model and load the wave normal map, the sky cube map and the quad
        /// vertices instead.
        /// </summary>
        public override void LoadResources(GraphicsDeviceManager gDevice, ContentManager content)
        {
            if (!_deathPlane)
                base.LoadResources(gDevice, content);
            else
            {
                _textureNormal = content.Load<Texture2D>("Media/Textures/waves2");
                _textureEnv = content.Load<TextureCube>("Media/Textures/sky");

                InitVertices();
            }
            return;
        }

        /// <summary>
        /// Does not call the base Update, so planes never integrate and are not pulled by gravity.
        /// A 16 ms frame adds 0.0016 to the shader time.
        /// </summary>
        public override void Update(CScene scene, GameTime gameTime)
        {
            _gameTime += gameTime.ElapsedGameTime.Milliseconds / 10000.0f;
        }

        /// <summary>
        /// Three cases: no mesh and not a death plane draws nothing; a mesh uses the model path;
        /// otherwise the water quad is drawn.
        /// </summary>
        public override void Draw(GraphicsDeviceManager gDevice, CScene scene)
        {

            // there is a mesh and a normal
            if (_gotMesh == false && _deathPlane == false)
                return;

            if (_gotMesh == true)
            {
                base.Draw(gDevice, scene);
            }
            else
            {

                // The ocean effect is used when the Shader20 flag is set; otherwise the textured
                // effect is the fallback, showing the normal map as a plain texture.
                if (GameGravitron.Shader20)
                {
                    RessourceManager._EffectOcean.Parameters["worldMatrix"].SetValue(ltm);
                    RessourceManager._EffectOcean.Parameters["viewInverseMatrix"].SetValue(Matrix.Invert(scene.ActivCam.View));
                    RessourceManager._EffectOcean.Parameters["time"].SetValue(_gameTime);
                    RessourceManager._EffectOcean.Parameters["normalMap"].SetValue(_textureNormal);
                    RessourceManager._EffectOcean.Parameters["cubeMap"].SetValue(_textureEnv);
                    // World-view-projection is ltm * View * Projection, the same order as in the
                    // fallback branch.
                    RessourceManager._EffectOcean.Parameters["wvpMatrix"].SetValue(ltm * (scene.ActivCam.View * scene.ActivCam.Projection));

                    RessourceManager._EffectOcean.Begin();
                    
                    foreach (EffectPass pass in RessourceManager._EffectOcean.CurrentTechnique.Passes)
                    {
                        pass.Begin();
                        // The vertex declaration is created once, on the first pass, and reused
                        // afterwards.
                        if (_vertexDeclaration == null)
                            _vertexDeclaration = new VertexDeclaration(gDevice.GraphicsDevice, VertexPositionTexture.VertexElements);

                        gDevice.GraphicsDevice.VertexDeclaration = _vertexDeclaration;
                        gDevice.GraphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleList, _vertices, 0, 2);

                        pass.End();
                    }
                    RessourceManager._EffectOcean.End();
               }
               else
               {
                   RessourceManager._EffectSeries.CurrentTechnique = RessourceManager._EffectSeries.Techniques["Textured"];

                   RessourceManager._EffectSeries.Parameters["xTexture"].SetValue(_textureNormal);
                   RessourceManager._EffectSeries.Parameters["xProjection"].SetValue(ltm * (scene.ActivCam.View * scene.ActivCam.Projection));

                   RessourceManager._EffectSeries.Begin();

                   foreach (EffectPass pass in RessourceManager._EffectSeries.CurrentTechnique.Passes)
                   {
                       pass.Begin();

                       if (_vertexDeclaration == null)
                           _vertexDeclaration = new VertexDeclaration(gDevice.GraphicsDevice, VertexPositionTexture.VertexElements);

                       gDevice.GraphicsDevice.VertexDeclaration = _vertexDeclaration;
                       gDevice.GraphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleList, _vertices, 0, 2);

                       pass.End();
                   }

                   RessourceManager._EffectSeries.End();
               }
            }

            return;
        }

        /// <summary>
        /// Six vertices form two triangles covering the square from -1 to 1 in X and Z at Y 0, with
        /// UVs from 0 to 1; ltm places and scales the square in the world.
        /// </summary>
        private void InitVertices()
        {
            _vertices = new VertexPositionTexture[6];

            float width = 1;
            _vertices[0].Position = new Vector3(-width, 0, width);
            _vertices[0].TextureCoordinate.X = 0;
            _vertices[0].TextureCoordinate.Y = 0;

            _vertices[1].Position = new Vector3(width, 0, -width);
            _vertices[1].TextureCoordinate.X = 1;
            _vertices[1].TextureCoordinate.Y = 1;

            _vertices[2].Position = new Vector3(-width, 0, -width);
            _vertices[2].TextureCoordinate.X = 0;
            _vertices[2].TextureCoordinate.Y = 1;

            _vertices[3].Position = new Vector3(width, 0, -width);
            _vertices[3].TextureCoordinate.X = 1;
            _vertices[3].TextureCoordinate.Y = 1;

            _vertices[4].Position = new Vector3(-width, 0, width);
            _vertices[4].TextureCoordinate.X = 0;
            _vertices[4].TextureCoordinate.Y = 0;

            _vertices[5].Position = new Vector3(width, 0, width);
            _vertices[5].TextureCoordinate.X = 1;
            _vertices[5].TextureCoordinate.Y = 0;
        }

        public override bool Collide(CObject3D obj3D)
        {
            BoundingSphere bsphere = obj3D.GetBSphere();

            // Signed distance from the sphere centre to the plane along its normal. Any centre
            // below the plane, however deep, is treated as a contact.
            float distPlaneBsphere = Vector3.Dot(bsphere.Center - _pos, _rot.Up);

            if (distPlaneBsphere > bsphere.Radius)
                return false;

            // Only Graviton objects are killed; other objects on a death plane fall through and
            // bounce.
            if (_deathPlane == true)
            {
                Graviton graviton = obj3D as Graviton;
                if (graviton != null)
                {
                    graviton._ownerPlayer.Dead = true;
                    return true;
                }
            }

            Vector3 posDest;
            
            Vector3 velocity = obj3D.Velocity; float speed = velocity.Length();

            // on plane 
            if (velocity != Vector3.Zero)
            {
                // deal with projection separatly
                velocity = Vector3.Normalize(velocity);
                // Mirror reflection r = v - 2(v·n)n, written with -v. Falling straight down
                // (0,-1,0) onto the normal (0,1,0) gives (0,1,0).
                posDest = 2 * Vector3.Dot(Vector3.Negate(velocity), _rot.Up) * _rot.Up + velocity;
                posDest = Vector3.Normalize(posDest);
            }
            else
                posDest = Vector3.Negate(CScene.Gravity);

            // Speeds of 1 or less keep their full size, so slow or resting contacts are not damped
            // further. Speed 2 with friction 0.5 becomes 1.
            if (speed > 1)
                speed *= _friction;

            posDest = posDest * speed;

             // With zero speed this adds nothing but still sets _oldpos to _pos through the
             // setter, leaving the object at rest. Otherwise the reflected step becomes the new
             // velocity.
             obj3D.Pos += posDest;

            return true;
        }

    }
}
