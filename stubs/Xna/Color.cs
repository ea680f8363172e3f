// Stand-in for XNA 3.x's packed Color (Microsoft.Xna.Framework.Graphics), written from the calls the game makes.
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Holds four bytes and converts to and from 0 to 1 vectors. Only twelve named colours exist
    /// here, unlike XNA, which defines many more.
    /// </summary>
    public struct Color
    {
        byte _r, _g, _b, _a;

        public Color(byte r, byte g, byte b, byte a) { _r = r; _g = g; _b = b; _a = a; }

        public Color(Vector4 v) : this(ToByte(v.X), ToByte(v.Y), ToByte(v.Z), ToByte(v.W)) { }

        static byte ToByte(float f) { return (byte)(f <= 0 ? 0 : f >= 1 ? 255 : f * 255 + 0.5f); }

        public byte R { get { return _r; } }
        public byte G { get { return _g; } }
        public byte B { get { return _b; } }
        public byte A { get { return _a; } }

        public Vector3 ToVector3() { return new Vector3(_r / 255f, _g / 255f, _b / 255f); }
        public Vector4 ToVector4() { return new Vector4(_r / 255f, _g / 255f, _b / 255f, _a / 255f); }

        public static Color TransparentBlack { get { return new Color(0, 0, 0, 0); } }
        public static Color Black { get { return new Color(0, 0, 0, 255); } }
        public static Color White { get { return new Color(255, 255, 255, 255); } }
        public static Color Red { get { return new Color(255, 0, 0, 255); } }
        public static Color Green { get { return new Color(0, 128, 0, 255); } }
        public static Color Blue { get { return new Color(0, 0, 255, 255); } }
        public static Color Purple { get { return new Color(128, 0, 128, 255); } }
        public static Color Yellow { get { return new Color(255, 255, 0, 255); } }
        public static Color Gray { get { return new Color(128, 128, 128, 255); } }
        public static Color Beige { get { return new Color(245, 245, 220, 255); } }
        public static Color DeepSkyBlue { get { return new Color(0, 191, 255, 255); } }
        public static Color CornflowerBlue { get { return new Color(100, 149, 237, 255); } }
    }
}
