/*
 * Keeps a fixed pool of point sprites and draws every visible one in a single point-list call each
 * frame. Callers reset the pool with ClearStaticSprite, register sprites with AddStaticSprite,
 * which returns a slot index, and later move, rotate or hide a sprite by that index. LoadResources
 * must run before DrawStaticSprites, because drawing binds the vertex declaration it creates. Each
 * draw advances the pulsing size of every visible sprite, packs the visible ones into a shared
 * vertex array and draws them with additive blending using the "PointSprites" technique.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Gravitron
{
    class CSprite
    {

         #region Fields
        /// <summary>
        /// The fixed seed makes the starting scale phases follow the same sequence on every run.
        /// </summary>
        static protected Random _RandObj = new Random(50);

        static protected VertexDeclaration _SpriteVertexDeclaration;

        public static Texture2D _staticSpriteTexture;

        /// <summary>
        /// Both arrays hold 1000 entries, so with this cap the usable slots are 0 to 998.
        /// </summary>
        static public int NbMaxStaticSprite = 999;
        #endregion
        #region Static Sprite
        /// <summary>
        /// Number of slots in use; entries below this index are live.
        /// </summary>
        static protected int _nbStaticSprite = 0;
        static protected spritestruct[] _staticSpriteList = new spritestruct[1000];
        // specific binding point for static sprite
        static protected ourspritevertexformat[] _spritecoordsarray = new ourspritevertexformat[1000];

        /// <summary>
        /// Load_resources
        /// </summary>

        public static void LoadResources(GraphicsDeviceManager gDevice, ContentManager content)
        {
            // DrawStaticSprites binds this declaration, so it must exist before the first draw.
            _SpriteVertexDeclaration = new VertexDeclaration(gDevice.GraphicsDevice, ourspritevertexformat.Elements);
        }

        static public void ClearStaticSprite()
        {
            // Only the count is reset and the old entries stay in the array. Later AddStaticSprite
            // calls overwrite them from slot 0, and the update methods ignore indices handed out
            // earlier until those slots are reused.
            _nbStaticSprite = 0;
        }
        static public int AddStaticSprite(Vector3 pos, Vector3 color)
        {
            // A full pool returns -1, which the update methods treat as out of range and ignore.
            if (_nbStaticSprite >= NbMaxStaticSprite)
                return -1;
            int i = _nbStaticSprite;
            _staticSpriteList[_nbStaticSprite].position = pos;
            _staticSpriteList[_nbStaticSprite].draw = true;
            // Next(0, 100) yields 0 to 99, so the starting phase lies between -0.5 and 0.49. For
            // example, 73 gives 0.23.
            _staticSpriteList[_nbStaticSprite].scaleFactor = _RandObj.Next(0, 100) / 100.0f - 0.5f;
            _staticSpriteList[_nbStaticSprite].scaleFactorInc = 0.01f;
            _staticSpriteList[_nbStaticSprite].color = color;
            _nbStaticSprite++;
            return i;
        }
        static public int AddStaticSprite(Vector3 pos, Quaternion rot)
        {
            if (_nbStaticSprite >= NbMaxStaticSprite)
                return -1;
            int i = _nbStaticSprite;
            _staticSpriteList[_nbStaticSprite].position = pos;
            _staticSpriteList[_nbStaticSprite].rotation = rot;
            _staticSpriteList[_nbStaticSprite].draw = true;
            _staticSpriteList[_nbStaticSprite].scaleFactor = _RandObj.Next(0, 100) / 100.0f - 0.5f;
            _staticSpriteList[_nbStaticSprite].scaleFactorInc = 0.01f;
            // Sprites added with a rotation are drawn white.
            _staticSpriteList[_nbStaticSprite].color = Vector3.One;
            _nbStaticSprite++;
            return i;

        }
        static public void UpdateStaticSpriteDraw(int i, bool draw)
        {

            // Any index outside the live range, including -1 from a full pool, leaves the sprite
            // unchanged without an error.
            if (i < 0 || i >= _nbStaticSprite)
                return;

            _staticSpriteList[i].draw = draw;
        }
        static public void UpdateStaticSprite(int i, Vector3 pos)
        {
            if (i < 0 || i >= _nbStaticSprite)
                return;

            _staticSpriteList[i].position = pos;
        }
        static public void UpdateStaticSprite(int i, Quaternion rot)
        {
            if (i < 0 || i >= _nbStaticSprite)
                return;

            _staticSpriteList[i].rotation = rot;
        }
        public static void UpdateStaticSprite(int i, Vector3 pos, Quaternion rot)
        {
            if (i < 0 || i >= _nbStaticSprite)
                return;

            _staticSpriteList[i].rotation = rot;
            _staticSpriteList[i].position = pos;
        }

        static public void DrawStaticSprites(GraphicsDeviceManager gDevice, CScene scene)
        {
            if(_nbStaticSprite > 0)
            {
                int j = 0;
                int i = 0;
                // j counts only visible sprites, so hidden ones leave no gaps in the vertex array
                // that is drawn.
                for (i = 0; i < _nbStaticSprite; i++)
                {
                    if (_staticSpriteList[i].draw)
                    {
                        _spritecoordsarray[j].position = _staticSpriteList[i].position;

                        // Ping-pong step: when the phase reaches about +0.5 or -0.5, the step
                        // changes sign. For example, 0.49 + 0.01 reaches 0.50, and the next draw
                        // steps back to 0.49. The size changes once per draw call, so the pulse
                        // speed follows the frame rate.
                        if (_staticSpriteList[i].scaleFactor >= 0.5f || _staticSpriteList[i].scaleFactor <= -0.5f)
                            _staticSpriteList[i].scaleFactorInc = -_staticSpriteList[i].scaleFactorInc;

                        _staticSpriteList[i].scaleFactor = _staticSpriteList[i].scaleFactor + _staticSpriteList[i].scaleFactorInc;
                        // The point size swings between about 1.5 and 2.5 around a base of 2.0.
                        _spritecoordsarray[j].pointSize = 2.0f  + _staticSpriteList[i].scaleFactor;

                        _spritecoordsarray[j].color = _staticSpriteList[i].color;

                        j++;
                    }
                }
                // If no sprite is visible, the method returns before any effect or render state is
                // touched.
                if (j <= 0)
                    return;
                
                RessourceManager._EffectSeries.CurrentTechnique = RessourceManager._EffectSeries.Techniques["PointSprites"];
                RessourceManager._EffectSeries.Parameters["xProjection"].SetValue(scene.ActivCam.View * scene.ActivCam.Projection);
                RessourceManager._EffectSeries.Parameters["xScreenWidth"].SetValue(GameGravitron.GraphicsManager.PreferredBackBufferWidth);

                // One/One blending with depth writes off lets overlapping points add their
                // brightness instead of hiding each other.
                gDevice.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
                gDevice.GraphicsDevice.RenderState.AlphaBlendEnable = true;
                gDevice.GraphicsDevice.RenderState.SourceBlend = Blend.One;
                gDevice.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                RessourceManager._EffectSeries.Begin();
                foreach (EffectPass pass in RessourceManager._EffectSeries.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    gDevice.GraphicsDevice.VertexDeclaration = _SpriteVertexDeclaration;
                    // Draws only the first j packed entries; data left in later slots from earlier
                    // frames is ignored.
                    gDevice.GraphicsDevice.DrawUserPrimitives(PrimitiveType.PointList, _spritecoordsarray, 0, j);
                    pass.End();
                }
                // Only blending and depth writes are restored; SourceBlend and DestinationBlend
                // stay set to One.
                gDevice.GraphicsDevice.RenderState.AlphaBlendEnable = false;
                gDevice.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
                RessourceManager._EffectSeries.End();

            }
        }

        #endregion

    }
}
