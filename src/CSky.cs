/*
 * Draws a sky model centred on the active camera's X and Z, with its centre held at the water
 * height and its size scaled by half the camera's far clip distance. The constructor only
 * registers the model name with RessourceManager. LoadResources fetches the model afterwards, so
 * RessourceManager.LoadResources must run between the two, or _model stays null when Draw walks
 * its meshes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Gravitron
{
    /// <summary>
    /// Sky dome around the camera, from the water height up. No collision.
    /// </summary>
    public class CSky : CObject
    {
        private const string Rsc = "Media\\Models\\Sky";
        protected float _waterHeight;
        protected Model _model;

        public CSky(float waterHeight)
        {
            _waterHeight = waterHeight;
            RessourceManager.AddModel(Rsc);
        }

        public override void LoadResources(GraphicsDeviceManager gDevice, ContentManager content)
        {
            RessourceManager.GetModel(Rsc, ref _model);
        }

        public override void Draw(GraphicsDeviceManager gDevice, CScene scene)
        {
            Vector3 center = scene.ActivCam.position;
            center.Y = _waterHeight;
            Matrix world = Matrix.CreateScale(scene.ActivCam.farClip / 2) * Matrix.CreateTranslation(center);
            foreach (ModelMesh mesh in _model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.World = world;
                    effect.View = scene.ActivCam.View;
                    effect.Projection = scene.ActivCam.Projection;
                }
                mesh.Draw();
            }
        }
    }
}
