/*
 * Loads bitmap fonts from XML .fnt descriptions in four sizes and draws strings glyph by glyph
 * through a SpriteBatch, with an optional drop shadow and screen centering controlled by
 * DrawOption flags. Init must run first with a non-null game, so that the batch, content manager
 * and device are stored before the fonts load. A frame then calls Begin, any number of Draw calls,
 * and End; Dispose releases the batch. FontInfo reads each file twice, once to size its glyph
 * table and once to fill it. Size repeats the Draw layout without drawing, and Draw uses it to
 * center text.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using System.Xml;

namespace Gravitron
{
    //font definition in a file, calculated by a font generator
    public class CFont
    {
        /// <summary>
        /// The flags are distinct bits and can be combined; no flag uses 1. XCenter takes
        /// precedence over XCenter_Ratio, and YCenter over YCenter_Ratio.
        /// </summary>
        [Flags]
        public enum DrawOption
        {
            None = 0,
            UseShadow = 2,
            XCenter = 4,
            YCenter = 8,
            YCenter_Ratio = 16,
            XCenter_Ratio = 32
        };

        /// <summary>
        /// Source rectangle of a glyph in the font texture, the offset of the glyph from the pen,
        /// and the pen advance. Page is stored but not used when drawing.
        /// </summary>
        public struct CarInfo
        {
            public int x;
            public int y;
            public int width, height;
            public int xoffset, yoffset;
            public int xadvance, page;
        }

        public struct FontInfo
        {
            public Vector2 _carSpacing;			//character spacing
            public int _asciiMax;				//number of characters
            public CarInfo[] _car;					//array of every characters
            /// <summary>
            /// The single texture for the font; only the first page element is loaded.
            /// </summary>
            public Texture2D _bitmap;

            /// <summary>
            /// Attributes are read by position, not by name, so each char element must list id, x,
            /// y, width, height, xoffset, yoffset, xadvance and page in that order.
            /// </summary>
            public FontInfo(ContentManager content, string fileName)
            {

                FileStream fstream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                XmlReader reader = XmlReader.Create(fileName);

                _asciiMax = 0;

                _carSpacing.X = 0;
                _carSpacing.Y = 0;

                reader.ReadStartElement("font");
                reader.ReadToFollowing("info");
                // Spacing is expected as "x,y"; any other shape leaves both at 0.
                reader.MoveToAttribute("spacing");
                String val = reader.Value;
                string[] par = val.Split(',');
                if (par.Length == 2)
                {
                    _carSpacing.X = int.Parse(par[0]);
                    _carSpacing.Y = int.Parse(par[1]);
                }
                reader.MoveToElement();

                reader.ReadToNextSibling("common");
                reader.ReadToNextSibling("pages");
                reader.ReadToDescendant("page");

                //get the name of the bitmap:
                String path = reader[1];
                path=path.Remove(path.Length - 4);

                //load the corresponding bitmap as the font bitmap
                _bitmap = content.Load<Texture2D>("Media\\Fonts\\" + path);

                //prepare to look at the individual characters
                int count;
                reader.ReadToFollowing("chars");
                reader.MoveToFirstAttribute();
                // The first attribute of chars is the glyph count; both passes loop exactly that
                // many times.
                count = reader.ReadContentAsInt();
                reader.MoveToElement();

                //find the max ascii value that the font displays
                //useful to resize the array
                _asciiMax = 0;
                reader.ReadToDescendant("char");
                // Finds the highest id so the table can be indexed directly by character code,
                // e.g. ids 32 to 126 give 127 slots. Codes in the range that are absent from the
                // file stay zeroed: they draw nothing and advance only by spacing.
                for (int i = 0; i < count; ++i)
                {
                    reader.MoveToFirstAttribute();
                    int id = reader.ReadContentAsInt();
                    if (id > _asciiMax)
                        _asciiMax = id;
                    reader.MoveToElement();

                    reader.ReadToNextSibling("char");
                }

                _car = new CarInfo[_asciiMax + 1];

                //reset the reader
                reader.Close();
                // XmlReader reads forward only, so a fresh reader is needed for the second pass.
                XmlReader reader2 = XmlReader.Create(fileName);

                //parse the car rectangles and store their values
                int idxa;
                reader2.ReadToFollowing("chars");
                reader2.ReadToDescendant("char");

                for (int i = 0; i < count; ++i)
                {
                    reader2.MoveToFirstAttribute();
                    idxa = reader2.ReadContentAsInt();
                    //car rect
                    reader2.MoveToNextAttribute();
                    _car[idxa].x = reader2.ReadContentAsInt();
                    reader2.MoveToNextAttribute();
                    _car[idxa].y = reader2.ReadContentAsInt();
                    reader2.MoveToNextAttribute();
                    _car[idxa].width = reader2.ReadContentAsInt();
                    reader2.MoveToNextAttribute();
                    _car[idxa].height = reader2.ReadContentAsInt();
                    //offset
                    reader2.MoveToNextAttribute();
                    _car[idxa].xoffset = reader2.ReadContentAsInt();
                    reader2.MoveToNextAttribute();
                    _car[idxa].yoffset = reader2.ReadContentAsInt();
                    //x advance
                    reader2.MoveToNextAttribute();
                    _car[idxa].xadvance = reader2.ReadContentAsInt();
                    reader2.MoveToNextAttribute();
                    _car[idxa].page = reader2.ReadContentAsInt();

                    //next char
                    reader2.MoveToElement();
                    reader2.ReadToNextSibling("char");
                }
                reader2.Close();
                fstream.Close();

            }
        }

        /// <summary>
        /// Created once in the first Init with a game; Dispose nulls it.
        /// </summary>
        private SpriteBatch _batch = null;
        private ContentManager _content;
        private GraphicsDeviceManager _graphicDevice;

        public FontInfo _font40;
        public FontInfo _font60;
        public FontInfo _font80;
        public FontInfo _font120;

        protected DrawOption _drawOpt;

        /// <summary>
        /// The shadow is drawn at the glyph position and the text at that position minus this
        /// offset, so (-1, -1) puts the text one pixel right of and below its shadow.
        /// </summary>
        protected Vector2 _decalShadow = new Vector2(-1.0f, -1.0f);
        protected Microsoft.Xna.Framework.Graphics.Color _colorShadow = Microsoft.Xna.Framework.Graphics.Color.Black;

        /// <summary>
        /// The grey level that IncColorShadow pulses between 0.3 and 1.
        /// </summary>
        protected Vector4 _colorShadowInc = new Vector4(0.3f, 0.3f, 0.3f, 1);
        protected float _IncCol = 0.01f;

        float _xRatio = 0.5f;
        float _yRatio = 0.5f;

        public float XRatio
        {
            get { return _xRatio; }
            set { _xRatio = value; }
        }

        public float YRatio
        {
            get { return _yRatio; }
            set { _yRatio = value; }
        }

        public DrawOption DrawOpt
        {
            get { return this._drawOpt; }
            set { this._drawOpt = value; }
        }

        public Vector2 DecalShadow
        {
            get { return this._decalShadow; }
            set { this._decalShadow = value; }
        }

        public Microsoft.Xna.Framework.Graphics.Color ColorShadow
        {
            get { return this._colorShadow; }
            set { this._colorShadow = value; }
        }

        /// <summary>
        /// Moves all three channels together by _IncCol and reverses direction once they all pass
        /// 1.0 or all drop below 0.3. Starting at 0.3 with 0.01 steps, the turn comes after about
        /// 71 calls. Call it once per frame for a pulsing shadow.
        /// </summary>
        public void IncColorShadow()
        {
            _colorShadowInc.X += _IncCol;
            _colorShadowInc.Y += _IncCol;
            _colorShadowInc.Z += _IncCol;
            _colorShadowInc.W = 1.0f;

            if (_colorShadowInc.X > 1.0f && _colorShadowInc.Y > 1.0f && _colorShadowInc.Z > 1.0f)
            {
                _IncCol = -_IncCol;
            }
            else if (_colorShadowInc.X < 0.3f && _colorShadowInc.Y < 0.3f && _colorShadowInc.Z < 0.3f)
            {
                _IncCol = -_IncCol;
            }

            _colorShadow = new Microsoft.Xna.Framework.Graphics.Color(_colorShadowInc);
        }
    

        /// <summary>
        /// With a null game, the batch, content and device are left as they were, and the fonts
        /// reload through the previously stored content manager. The fonts are reloaded on every
        /// call.
        /// </summary>
        public void Init(Microsoft.Xna.Framework.Game game, ContentManager content, GraphicsDeviceManager gDevice)
        {
            if (game != null)
            {
                //get the graphics service given by the Game component
                IGraphicsDeviceService graphics = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));

                //instantiation of the spritebatch if needed
                if (_batch == null)
                {
                    _batch = new SpriteBatch(graphics.GraphicsDevice);
                }

                //save the needed references
                _content = content;
                _graphicDevice = gDevice;
            }

            //load fonts:
            _font40 = new FontInfo(_content, "Media/Fonts/kosmos40.fnt");
            _font60 = new FontInfo(_content, "Media/Fonts/kosmos60.fnt");
            _font80 = new FontInfo(_content, "Media/Fonts/kosmos80.fnt");
            _font120 = new FontInfo(_content, "Media/Fonts/kosmos120.fnt");
        }

        public void Dispose()
        {
            if (_batch != null)
            {
                _batch.Dispose();
                _batch = null;
            }
        }

        /// <summary>
        /// With shadows, back-to-front sorting makes the shadow (depth 1) draw before the text
        /// (depth 0). Otherwise the batch sorts by texture. SaveState restores device state at End.
        /// </summary>
        public void Begin()
        {
            if ((_drawOpt & DrawOption.UseShadow) == DrawOption.UseShadow)
                _batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.BackToFront, SaveStateMode.SaveState);
            else
                _batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.SaveState);

        }

        public void End()
        {
            _batch.End();

        }

        /// <summary>
        /// Black text, with the configured shadow if UseShadow is set.
        /// </summary>
        public Vector2 Draw(FontInfo fontRef, int x, int y, string digits)
        {
            if ((_drawOpt & DrawOption.UseShadow) == DrawOption.UseShadow)
                return Draw(fontRef, x, y, digits, Microsoft.Xna.Framework.Graphics.Color.Black, ColorShadow, DecalShadow);
            else
                return Draw(fontRef, x, y, digits, Microsoft.Xna.Framework.Graphics.Color.Black);
        }

        /// <summary>
        /// Without UseShadow, the shadow pass still runs, but in transparent black with no offset,
        /// so nothing shows.
        /// </summary>
        public Vector2 Draw(FontInfo fontRef, int x, int y, string digits, Microsoft.Xna.Framework.Graphics.Color color) {

            if ((_drawOpt & DrawOption.UseShadow) == DrawOption.UseShadow)
                return Draw(fontRef, x, y, digits, color, ColorShadow, DecalShadow);
            else
                return Draw(fontRef, x, y, digits, color, Microsoft.Xna.Framework.Graphics.Color.TransparentBlack, Vector2.Zero);
        }


        /// <summary>
        /// Returns the pen position after the last glyph: x past its advance and y unchanged, so a
        /// caller can continue on the same line.
        /// </summary>
        public Vector2 Draw(FontInfo fontRef, int x, int y, string digits, Microsoft.Xna.Framework.Graphics.Color color, Microsoft.Xna.Framework.Graphics.Color colorShadow, Vector2 decal)
        {
            float xx = x;
            float yy = y;

            Vector2 forceCenter = Vector2.Zero;
            // Half the measured size is subtracted only where the branches below use it.
            // XCenter_Ratio places the left edge at the ratio without subtracting it, while
            // YCenter_Ratio does subtract it.
            if (ForceCenter())
            {
                forceCenter = Size(fontRef, digits);
                forceCenter /= 2.0f;
            }

            if ((_drawOpt & DrawOption.XCenter) == DrawOption.XCenter)
            {
                float mx = _graphicDevice.PreferredBackBufferWidth / 2.0f;
                // E.g. an 800-wide back buffer and a 200-wide string give xx = 400 - 100 = 300.
                xx = mx - forceCenter.X;
            }
            else if ((_drawOpt & DrawOption.XCenter_Ratio) == DrawOption.XCenter_Ratio)
            {
                xx = _graphicDevice.PreferredBackBufferWidth * XRatio;
            }

            if ((_drawOpt & DrawOption.YCenter) != DrawOption.None)
            {
                float my = _graphicDevice.PreferredBackBufferHeight / 2.0f;
                yy = my - forceCenter.Y;
            }
            else if ((_drawOpt & DrawOption.YCenter_Ratio) != DrawOption.None)
            {
                float my = _graphicDevice.PreferredBackBufferHeight * YRatio;
                yy = my - forceCenter.Y;
            }


            for (int i = 0; i < digits.Length; i++)
            {

                int index = digits[i];

                // Characters above the highest id in the font are skipped entirely and do not move
                // the pen.
                if (index <= fontRef._asciiMax)
                {
                    Vector2 p;
                    p.X = xx + fontRef._car[index].xoffset;
                    p.Y = yy + fontRef._car[index].yoffset;

                    Rectangle rect;
                    rect.X = fontRef._car[index].x;
                    rect.Y = fontRef._car[index].y;
                    rect.Width = fontRef._car[index].width;
                    rect.Height = fontRef._car[index].height;

                    _batch.Draw(fontRef._bitmap, p, rect, colorShadow, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 1.0f);
                    p -= decal;

                    _batch.Draw(fontRef._bitmap, p, rect, color, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

                    xx += fontRef._car[index].xadvance;
                    xx += fontRef._carSpacing.X;
                }
            }
            Vector2 vadv;
            vadv.X = xx;
            vadv.Y = yy;
            return vadv;
        }

        /// <summary>
        /// Width is the sum of advances plus spacing. Height is the greatest yoffset + height over
        /// all glyphs, e.g. yoffset 5 with height 30 gives 35. An empty string gives (0, 0).
        /// </summary>
        public Vector2 Size(FontInfo fontRef, string digits)
        {
            float x = 0, y = 0, mMax = y;

            for (int i = 0; i < digits.Length; i++)
            {
                int index = digits[i];

                if (index <= fontRef._asciiMax)
                {
                    Vector2 p;
                    p.X = x + fontRef._car[index].xoffset;
                    p.Y = y + fontRef._car[index].yoffset;

                    Rectangle rect;
                    rect.X = fontRef._car[index].x;
                    rect.Y = fontRef._car[index].y;
                    rect.Width = fontRef._car[index].width;
                    rect.Height = fontRef._car[index].height;

                    x += fontRef._car[index].xadvance;
                    x += fontRef._carSpacing.X;

                    if (p.Y + rect.Height > mMax)
                        mMax = p.Y + rect.Height;
                }
            }
            Vector2 vadv;
            vadv.X = x;
            vadv.Y = mMax;
            return vadv;
        }


        /// <summary>
        /// Sets or clears only the given bits and leaves the others alone.
        /// </summary>
        public void SetOption(DrawOption opt, bool val)
        {
            if (val == true)
            {
                _drawOpt |= opt;
            }
            else
            {
                _drawOpt &= ~(opt);
            }
        }

        public void ClearAllOption()
        {
            _drawOpt = DrawOption.None;
        }

        /// <summary>
        /// True when any of the four centering flags is set; Draw then measures the string.
        /// </summary>
        public bool ForceCenter()
        {
            if ((_drawOpt & DrawOption.XCenter) == DrawOption.XCenter)
            {
                return true;
            }
            else if ((_drawOpt & DrawOption.YCenter) == DrawOption.YCenter)
            {
                return true;
            }
            else if ((_drawOpt & DrawOption.YCenter_Ratio) == DrawOption.YCenter_Ratio)
            {
                return true;
            }
            else if ((_drawOpt & DrawOption.XCenter_Ratio) == DrawOption.XCenter_Ratio)
            {
                return true;
            }
            return false;
        }
    }
}
