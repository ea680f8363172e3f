/*
 * Renders a collectible atom mesh that either circles an owning Graviton or sits free, gets pulled
 * toward players whose attraction sphere reaches it, and keeps a static flare sprite at its
 * position. The owner constructor and the Owner setter take an orbit angle and radius from the
 * owner, while SetType registers the flare and stores its sprite index. Each Update either applies
 * the players' pull or advances the orbit, and then moves the flare to match. LoadResources must
 * run before either draw method, because it loads the model and gives every mesh part its own
 * effect.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Gravitron
{
    public class CAtom : CMesh   
    {

        /// <summary>
        /// Seeds the orbit angle and radius from the owner, and sets old and current position to
        /// the same point so the first frame shows no movement.
        /// </summary>
        public CAtom(Graviton owner, string rsc, Vector3 pos)
            : base(rsc)
        {
            _owner = owner;
            _angle = _owner.NextAtomAngle;
            _radius = _owner.NextAtomRadius;
            _oldpos = _pos = pos;
            _ltmNeedCompute = true;
        }

        /// <summary>
        /// An atom without an owner keeps the default radius of 3 and angle 0 until Owner is
        /// assigned.
        /// </summary>
        public CAtom(string rsc, Vector3 pos)
            : base(rsc)
        {
            _owner = null;
            _oldpos = _pos = pos;
            _ltmNeedCompute = true;
		}

        public CAtom(string rsc,Vector3 pos,float sF)
            :base(rsc)
        {
            _owner=null;   
            _oldpos=_pos=pos;
            ScaleF = sF;
            _ltmNeedCompute = true;
        }

        /// <summary>
        /// Shows or hides the flare; does nothing until SetType has registered a sprite.
        /// </summary>
        public void DrawFlare(bool val)
        {
            if (_iSprite != -1)
            {
                CSprite.UpdateStaticSpriteDraw(_iSprite, val);
            }
        }

        /// <summary>
        /// Used as the mesh diffuse color in both draw paths; the flare color is passed separately
        /// to SetType.
        /// </summary>
        public Vector3 Color
        {
            set { _color = value; }
        }

        public float Radius
        {
            get { return _radius; }
        }

        public float Angle
        {
            get { return _angle; }
        }

        public Graviton Owner
        {
            get { return _owner; }
            // A non-null owner takes a fresh orbit slot from it; assigning null keeps the old
            // angle and radius, but Update then stops orbiting.
            set
            {
                _owner = value;
                if (_owner != null)
                {
                    _angle = _owner.NextAtomAngle;
                    _radius = _owner.NextAtomRadius;   
                }
            }
        }

        public int Type
        {
            get { return _atomType; }
        }

        /// <summary>
        /// Only the flare gets the brightened color, e.g. (0.5, 0.5, 0.5) becomes (0.7, 0.7, 0.7);
        /// _color is left as it was. Each call registers a sprite and keeps the index it returns.
        /// </summary>
        public void SetType(int type, Vector3 color)
        {
            _atomType = type;

            color *= 1.4f;

            //find the matching sprite flare:
            _iSprite = CSprite.AddStaticSprite(_pos, color);
        }

        /// <summary>
        /// Same as Draw, but the caller picks the technique and supplies view and projection. Each
        /// effect's previous technique is put back afterwards so later passes see it unchanged.
        /// </summary>
        public override void DrawShadow(CScene scene, Matrix view, Matrix projection, string technique)
        {
            foreach (ModelMesh mesh in _model.Meshes)
            {
                foreach (Effect ef in mesh.Effects)
                {
                    //store old technique
                    EffectTechnique oldTechn=ef.CurrentTechnique;

                    //set new technique
                    ef.CurrentTechnique = ef.Techniques[technique];

                    // The bone matrix from _transformsMatrixTmp is applied first, then ltm.
                    Matrix world = _transformsMatrixTmp[mesh.ParentBone.Index] * ltm;
                    ef.Parameters["world"].SetValue(world);
                    // Normals need the inverse transpose of the world matrix to stay perpendicular
                    // under non-uniform scale.
                    ef.Parameters["worldInverseTranspose"].SetValue(Matrix.Transpose(Matrix.Invert(world)));

                    Vector4 diffuseColor = new Vector4(_color, 1.0f);
                    ef.Parameters["diffuseColor"].SetValue(diffuseColor);

                    ef.Parameters["lightDir"].SetValue(new Vector4(scene.ActivLight.Dir, 1));
					ef.Parameters["lightColor"].SetValue(new Vector4(scene.ActivLight.Ambient,1));

                    ef.Parameters["worldViewProjection"].SetValue(world * view * projection);
                    mesh.Draw();

                    ef.CurrentTechnique = oldTechn;
                }
            }
        }

        public override void Draw(GraphicsDeviceManager gDevice, CScene scene)
        {
            //Draw a mesh:
            foreach (ModelMesh mesh in _model.Meshes)
            {
                foreach (Effect ef in mesh.Effects)
                {
                    //store old technique
                    EffectTechnique oldTechn = ef.CurrentTechnique;

                    //set new technique
                    ef.CurrentTechnique = ef.Techniques["Phong"];

                    // Draws with the Phong technique and the scene's active camera.
                    Matrix world = _transformsMatrixTmp[mesh.ParentBone.Index] *ltm;
                    ef.Parameters["world"].SetValue(world);
                    ef.Parameters["worldInverseTranspose"].SetValue(Matrix.Transpose(Matrix.Invert(world)));

                    Vector4 diffuseColor = new Vector4(_color, 1.0f);
                    ef.Parameters["diffuseColor"].SetValue(diffuseColor);

                    ef.Parameters["lightDir"].SetValue(new Vector4(scene.ActivLight.Dir, 1));
					ef.Parameters["lightColor"].SetValue(new Vector4(scene.ActivLight.Ambient, 1));

                    ef.Parameters["worldViewProjection"].SetValue(world * scene.ActivCam.View * scene.ActivCam.Projection);
                   
                    mesh.Draw();

                    ef.CurrentTechnique = oldTechn;
                }
            }
        }

        /// <summary>
        /// The base load must come first, because the loop below walks _model. The flare texture is
        /// written to a static field, so all static sprites share whichever texture was assigned
        /// last.
        /// </summary>
        public override void LoadResources(GraphicsDeviceManager gDevice, ContentManager content)
        {
            //call the Mesh Load Resources:
            base.LoadResources(gDevice, content);

            //Load the atoms flare:
            _flareTexture = content.Load<Texture2D>("Media/Textures/halo2");

            //set the static static as the atoms flare
            //this should cause this flare texture to be use for all atoms (make sense atoms are all "the same"
            CSprite._staticSpriteTexture = _flareTexture;
            
            //set the Effect that we need for atoms
            foreach (ModelMesh mesh in _model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    // Each part gets its own clone, so parameters set for this atom are not
                    // written into the shared RessourceManager effect.
                    part.Effect = RessourceManager._EffectSeries.Clone(gDevice.GraphicsDevice);
                }
            }
        }

        /// <summary>
        /// Only a Graviton can collide, and only when the two bounding spheres intersect; any other
        /// object returns false.
        /// </summary>
        public override bool Collide(CObject3D obj3D1)
        {
            Graviton graviton1 = obj3D1 as Graviton;
            if (graviton1 != null)
            {
                BoundingSphere bs1 = graviton1.GetBSphere();
                //also test bounding sphere to sphere
                if (GetBSphere().Intersects(bs1))
                {
                    return true;
                }
            }
            return false;
        }
        
        public override void Update(CScene scene, GameTime gameTime)
        {
            bool attract = false;
            
            //test all players to see if they are in the mass area
            foreach (Player p in scene.Players())
            {
                // Dead players never pull, and an owned atom is never pulled by its own owner's
                // graviton.
                if (p.Dead) continue;

                if (_owner != null && _owner == p.GetGraviton)
                {
                    continue;
                }

                BoundingSphere bs1 = GetBSphere();
                BoundingSphere newS = p.GetAttractBSphere();
                Vector3 diffVect = newS.Center - bs1.Center;
                float distBetween = diffVect.Length();
                // The spheres overlap when their radii sum exceeds the distance between centers,
                // e.g. radii 1 and 5 at distance 4 gives 6 > 4.
                if (bs1.Radius + newS.Radius > distBetween)
                {
                    // An owned atom is pulled only by the player whose number equals its type; an
                    // unowned atom is pulled by any living player in range.
                    if (_owner != null && Type != p.PlayerNumber)
                    {
                        continue;
                    }
                    diffVect.Normalize();
                    // Steps toward the player by Mass/20 units, e.g. mass 40 moves 2 units. Pulls
                    // from several players add up.
                    VelocityI += diffVect * p.GetGraviton.Mass/20;
                    attract = true;
                }
            }

            Vector3 oldP = _pos;

            // A pull replaces orbiting for this frame. VelocityI is cleared so pulls do not build
            // up across frames.
            if (attract)
            {
                _pos += VelocityI;
                _oldpos = oldP;
                VelocityI = Vector3.Zero;
                _ltmNeedCompute = true;

                if (_iSprite != -1)
                {
                    CSprite.UpdateStaticSprite(_iSprite, _pos);
                }

                return;
            }
            

            //the Atom has an owner?
            if (_owner != null)
            {
                // Advances 5 degrees per update and wraps, e.g. 357 becomes 362 and then 2.
                _angle += 5;
                if (_angle >= 360)
                {
                    _angle -= 360;
                }
                
                // Offset by the radius on X, rotate about Y, then apply the owner's transform: a
                // circle in the owner's local XZ plane, centered on the owner.
                _pos = (Matrix.CreateTranslation(_radius, 0.0f, 0.0f) * Matrix.CreateRotationY(MathHelper.ToRadians(_angle)) * _owner.ltm).Translation;

                _oldpos = oldP;
                VelocityI = Vector3.Zero;
                _ltmNeedCompute = true;
                
                if (_iSprite != -1)
                {
                    CSprite.UpdateStaticSprite(_iSprite, _pos);
                }
            }

        }

        /// <summary>
        /// After the base snap moves the atom, the flare is moved to the new position.
        /// </summary>
        public override void Snap(CObject3D objToSnapOn, float offsetY)
        {
	        base.Snap(objToSnapOn, offsetY);

            if (_iSprite != -1)
            {
                CSprite.UpdateStaticSprite(_iSprite, _pos);
            }

            return;
        }

    //variables
	    protected Graviton _owner;
	    /// <summary>
	    /// Orbit angle in degrees, kept in [0, 360).
	    /// </summary>
	    protected float _angle;
        protected Vector3 _color;
	    protected float _radius=3;
        /// <summary>
        /// Compared against player numbers in Update.
        /// </summary>
        protected int _atomType=(int)AtomType.AtomGold;

        protected Texture2D _flareTexture;
        /// <summary>
        /// -1 means no flare sprite has been registered.
        /// </summary>
        protected int _iSprite = -1;
    };

}
