/*
 * Loads a square grid of byte heights from a file and spreads it over X and Z from 0 to MapSize.
 * It answers height and normal queries for the cell under a position through the shared helpers
 * Cell and Height. The constructor sets up the grid and its spacing. LoadResources must run next:
 * it loads the texture and builds the triangle list that Draw sends through the shared effect,
 * using the scene's active camera and light.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Gravitron
{
    /// <summary>
    /// The ground: a height file (one byte a vertex, N x N, row by row) spread over X and Z from 0 to 256
    /// </summary>
    public class CHeightmap : CObject3D
    {
        public const float MapSize = 256.0f;

        protected string _textureAsset;
        protected float[] _heights;
        protected int _size;
        protected float _cellSize;
        protected Texture2D _texture;
        protected VertexPositionTexture[] _vertices;
        private VertexDeclaration _vertexDeclaration;

        public CHeightmap(string heightFile, string textureAsset)
        {
            _textureAsset = textureAsset;
            byte[] data = File.ReadAllBytes(heightFile);
            // The side is the floored square root of the byte count, so a 66049-byte file gives
            // 257. Bytes past _size * _size are never read. A file under 4 bytes leaves no cell,
            // so Cell returns false for any finite position.
            _size = (int)Math.Sqrt(data.Length);
            _heights = new float[_size * _size];
            for (int i = 0; i < _heights.Length; i++)
                _heights[i] = data[i];
            _cellSize = MapSize / (_size - 1);
            _localBsphere.Center = new Vector3(MapSize / 2, 0, MapSize / 2);
            _localBsphere.Radius = MapSize * 0.71f;
        }

        private float Height(int x, int z)
        {
            return _heights[z * _size + x];
        }

        /// <summary>
        /// cell of a position, false outside the map
        /// </summary>
        private bool Cell(Vector3 pos, out int x, out int z, out float dx, out float dz)
        {
            float fx = pos.X / _cellSize, fz = pos.Z / _cellSize;
            x = (int)Math.Floor(fx);
            z = (int)Math.Floor(fz);
            dx = fx - x;
            dz = fz - z;
            // The bound is _size - 1 because the cell's corners at x + 1 and z + 1 must exist.
            // With 257 vertices a side, X = 256 lands at x = 256 and counts as outside.
            return x >= 0 && z >= 0 && x < _size - 1 && z < _size - 1;
        }

        /// <summary>
        /// gives pos with Y on the ground
        /// </summary>
        /// <returns>true inside the map, false outside</returns>
        public override bool GetHeight(Vector3 pos, ref Vector3 posOut)
        {
            int x, z;
            float dx, dz;
            if (!Cell(pos, out x, out z, out dx, out dz))
                return false;
            // This blends along X on rows z and z + 1, then along Z. Corners 10, 20 on row z and
            // 30, 40 on row z + 1, with dx 0.25 and dz 0.5, give 12.5 and 32.5, so Y = 22.5.
            float h0 = Height(x, z) + (Height(x + 1, z) - Height(x, z)) * dx;
            float h1 = Height(x, z + 1) + (Height(x + 1, z + 1) - Height(x, z + 1)) * dx;
            posOut = pos;
            posOut.Y = h0 + (h1 - h0) * dz;
            return true;
        }

        /// <summary>
        /// gives the normal of the ground under pos
        /// </summary>
        /// <returns>true inside the map, false outside</returns>
        public override bool GetNormal(Vector3 pos, ref Vector3 normal)
        {
            int x, z;
            float dx, dz;
            if (!Cell(pos, out x, out z, out dx, out dz))
                return false;
            // This is the mean rise across the cell along X over both rows, and along Z over both
            // columns. dx and dz go unused, so the normal is the same anywhere in a cell.
            float slopeX = (Height(x + 1, z) - Height(x, z) + Height(x + 1, z + 1) - Height(x, z + 1)) / 2;
            float slopeZ = (Height(x, z + 1) - Height(x, z) + Height(x + 1, z + 1) - Height(x + 1, z)) / 2;
            // Flat ground gives (0, 1, 0). A rise of 1 on X over a cell of 1 gives (-1, 1, 0) /
            // √2.
            normal = Vector3.Normalize(new Vector3(-slopeX, _cellSize, -slopeZ));
            return true;
        }

        public override void LoadResources(GraphicsDeviceManager gDevice, ContentManager content)
        {
            _texture = content.Load<Texture2D>(_textureAsset);

            // two triangles a cell
            _vertices = new VertexPositionTexture[(_size - 1) * (_size - 1) * 6];
            int v = 0;
            // The two triangles are (0,0), (1,0), (0,1) and (1,0), (1,1), (0,1), so each cell is
            // cut along its diagonal from (1,0) to (0,1).
            int[] cornerX = { 0, 1, 0, 1, 1, 0 };
            int[] cornerZ = { 0, 0, 1, 0, 1, 1 };
            for (int z = 0; z < _size - 1; z++)
            {
                for (int x = 0; x < _size - 1; x++)
                {
                    for (int c = 0; c < 6; c++)
                    {
                        int cx = x + cornerX[c], cz = z + cornerZ[c];
                        _vertices[v].Position = new Vector3(cx * _cellSize, Height(cx, cz), cz * _cellSize);
                        _vertices[v].TextureCoordinate = new Vector2(cx / (float)(_size - 1), cz / (float)(_size - 1));
                        v++;
                    }
                }
            }
        }

        public override void Draw(GraphicsDeviceManager gDevice, CScene scene)
        {
            // RessourceManager.LoadResources sets this effect and must have run before the first
            // Draw.
            Effect effect = RessourceManager._EffectSeries;
            effect.CurrentTechnique = effect.Techniques["ShadowedTerrain"];
            effect.Parameters["xTexture"].SetValue(_texture);
            effect.Parameters["xProjection"].SetValue(ltm * (scene.ActivCam.View * scene.ActivCam.Projection));
            effect.Parameters["xShadowMap"].SetValue(scene.ActivLight.ShadowMap);
            effect.Parameters["xLightViewProjection"].SetValue(ltm * scene.ActivLight.LightViewProjection);

            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                // The declaration is made on the first pass and reused on every later draw.
                if (_vertexDeclaration == null)
                    _vertexDeclaration = new VertexDeclaration(gDevice.GraphicsDevice, VertexPositionTexture.VertexElements);

                gDevice.GraphicsDevice.VertexDeclaration = _vertexDeclaration;
                gDevice.GraphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleList, _vertices, 0, _vertices.Length / 3);
                pass.End();
            }
            effect.End();
        }
    }
}
