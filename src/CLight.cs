using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gravitron
{
    /// <summary>
    /// Directional light of the scene, builds the shadow buffer
    /// </summary>
    public class CLight : CObject
    {
        /// <summary>
        /// direction of the light
        /// </summary>
        public Vector3 Dir = -Vector3.UnitY;

        /// <summary>
        /// color of the light
        /// </summary>
        public Vector3 Ambient = Vector3.One;

        /// <summary>
        /// shadow buffer of the last update, read by the terrain
        /// </summary>
        public Texture2D ShadowMap;

        /// <summary>
        /// light view * projection of the last update, read by the terrain
        /// </summary>
        public Matrix LightViewProjection = Matrix.Identity;

        private RenderTarget2D _shadowTarget;

        /// <summary>
        /// build the shadow buffer: the scene seen from the light, along Dir, around the scene bsphere
        /// </summary>
        /// <param name="scene">the scene</param>
        /// <param name="device">graphics device</param>
        public void UpdateShadow(CScene scene, GraphicsDevice device)
        {
            BoundingSphere bSphere = scene.GetBSphere();
            // CreateLookAt needs an up vector not parallel to the view. The default Dir points
            // straight down, so UnitZ is used when Dir is near vertical.
            Vector3 up = Math.Abs(Dir.Y) > 0.99f ? Vector3.UnitZ : Vector3.UnitY;
            // Assumes Dir is unit length. The eye then sits two radii from the centre, and near
            // and far planes at R and 3R enclose the sphere.
            Matrix view = Matrix.CreateLookAt(bSphere.Center - Dir * bSphere.Radius * 2, bSphere.Center, up);
            // seen from twice its radius, the sphere fills a 60 degrees field of view
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.Pi / 3, 1, bSphere.Radius, bSphere.Radius * 3);

            if (_shadowTarget == null)
            {
                PresentationParameters pp = device.PresentationParameters;
                // Made once at back buffer size with one float channel; ClearShadowMap drops it
                // after a size change.
                _shadowTarget = new RenderTarget2D(device, pp.BackBufferWidth, pp.BackBufferHeight, 1, SurfaceFormat.Single);
            }
            device.SetRenderTarget(0, _shadowTarget);
            // Every texel starts at 1.0 and keeps it wherever no caster is drawn.
            device.Clear(Color.White);
            scene.DrawShadow(scene, view, projection, "ShadowMap");
            // The target is unset before its texture is read.
            device.SetRenderTarget(0, null);

            ShadowMap = _shadowTarget.GetTexture();
            LightViewProjection = view * projection;
        }

        /// <summary>
        /// drop the shadow buffer, the next update makes one for the new screen size
        /// </summary>
        public void ClearShadowMap()
        {
            if (_shadowTarget != null) _shadowTarget.Dispose();
            _shadowTarget = null;
        }
    }
}
