// Stand-in for XNA's SpriteBatch (Microsoft.Xna.Framework.Graphics): real 2D drawing into the back buffer with
// System.Drawing: source rectangles, tint and alpha by Color; BackToFront sorts by layer depth (1 drawn first),
// the other modes keep the call order.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Sprites queue from Begin to End, where a back-to-front batch is reordered, fully transparent
    /// or off-screen sprites are skipped, and each tinted source part is scaled into the back
    /// buffer.
    /// </summary>
    public enum SpriteBlendMode { None, AlphaBlend }
    public enum SpriteSortMode { Deferred, Immediate, Texture, BackToFront, FrontToBack }
    public enum SaveStateMode { None, SaveState }
    public enum SpriteEffects { None }

    public class SpriteBatch : IDisposable
    {
        struct Sprite
        {
            public Texture2D Texture;
            public RectangleF Destination;
            public System.Drawing.Rectangle Source;
            public Color Color;
            public float Depth;
        }

        readonly GraphicsDevice _device;
        readonly List<Sprite> _sprites = new List<Sprite>();
        SpriteSortMode _sortMode;

        public SpriteBatch(GraphicsDevice device) { _device = device; }

        public void Begin() { Begin(SpriteBlendMode.AlphaBlend); }

        public void Begin(SpriteBlendMode blendMode) { Begin(blendMode, SpriteSortMode.Deferred, SaveStateMode.None); }

        /// <summary>
        /// The blend and state modes are ignored, and a second Begin just clears the queue, whereas
        /// XNA throws when Begin is called again before End.
        /// </summary>
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
            _sortMode = sortMode;
            _sprites.Clear();
        }

        public void Draw(Texture2D texture, Rectangle destination, Color color)
        {
            Add(texture, new RectangleF(destination.X, destination.Y, destination.Width, destination.Height),
                new System.Drawing.Rectangle(0, 0, texture.Width, texture.Height), color, 0);
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            Add(texture, new RectangleF(position.X, position.Y, texture.Width, texture.Height),
                new System.Drawing.Rectangle(0, 0, texture.Width, texture.Height), color, 0);
        }

        /// <summary>
        /// Rotation and effects are ignored here, whereas XNA rotates the sprite about its origin.
        /// </summary>
        public void Draw(Texture2D texture, Vector2 position, Rectangle? source, Color color, float rotation,
                         Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            System.Drawing.Rectangle src = source.HasValue
                ? new System.Drawing.Rectangle(source.Value.X, source.Value.Y, source.Value.Width, source.Value.Height)
                : new System.Drawing.Rectangle(0, 0, texture.Width, texture.Height);
            Add(texture, new RectangleF(position.X - origin.X * scale, position.Y - origin.Y * scale, src.Width * scale, src.Height * scale),
                src, color, layerDepth);
        }

        void Add(Texture2D texture, RectangleF destination, System.Drawing.Rectangle source, Color color, float depth)
        {
            _sprites.Add(new Sprite { Texture = texture, Destination = destination, Source = source, Color = color, Depth = depth });
        }

        public void End()
        {
            List<Sprite> sprites = _sprites;
            // Immediate, Texture and FrontToBack all draw in call order at End here, unlike XNA.
            if (_sortMode == SpriteSortMode.BackToFront)
            {
                // stable sort: deeper layers first, the same depth in call order
                int[] order = new int[_sprites.Count];
                for (int i = 0; i < order.Length; i++) order[i] = i;
                Array.Sort(order, (a, b) => _sprites[a].Depth != _sprites[b].Depth ? _sprites[b].Depth.CompareTo(_sprites[a].Depth) : a.CompareTo(b));
                sprites = new List<Sprite>();
                foreach (int i in order) sprites.Add(_sprites[i]);
            }
            System.Drawing.Graphics g = _device.BackBufferGraphics;
            System.Drawing.Rectangle screen = new System.Drawing.Rectangle(0, 0, _device.BackBuffer.Width, _device.BackBuffer.Height);
            foreach (Sprite s in sprites)
            {
                if (s.Color.A == 0 || !screen.IntersectsWith(System.Drawing.Rectangle.Round(s.Destination))) continue;
                using (ImageAttributes tint = new ImageAttributes())
                {
                    tint.SetColorMatrix(new ColorMatrix(new float[][]
                    {
                        new float[] { s.Color.R / 255f, 0, 0, 0, 0 },
                        new float[] { 0, s.Color.G / 255f, 0, 0, 0 },
                        new float[] { 0, 0, s.Color.B / 255f, 0, 0 },
                        new float[] { 0, 0, 0, s.Color.A / 255f, 0 },
                        new float[] { 0, 0, 0, 0, 1 }
                    }));
                    g.DrawImage(s.Texture.Part(s.Source), System.Drawing.Rectangle.Round(s.Destination),
                        0, 0, s.Source.Width, s.Source.Height, GraphicsUnit.Pixel, tint);
                }
            }
            _sprites.Clear();
        }

        public void Dispose() { _sprites.Clear(); }
    }
}
