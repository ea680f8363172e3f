// Stand-in for XNA's graphics device, adapter, effects and models (Microsoft.Xna.Framework.Graphics).
// 2D goes into a real back buffer (System.Drawing); the 3D renderer is a plain stand-in: values are kept,
// nothing 3D is drawn. Effects are read from .fx files (technique and top-level parameter names),
// models from Wavefront .obj files (one mesh on one bone).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Effect and model objects here expose only the names, values and bounds the game reads. Their
    /// methods that would render do nothing. The device's only visible output is clearing its
    /// System.Drawing back buffer.
    /// </summary>
    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    public enum DeviceType { Hardware }
    public enum ShaderProfile { PS_1_1, PS_2_0 }
    public enum SurfaceFormat { Single }
    public enum PrimitiveType { PointList, TriangleList }
    public enum Blend { One, BlendFactor }
    public enum BlendFunction { Add }
    public enum FillMode { Solid, WireFrame }

    public class GraphicsDeviceCapabilities
    {
        /// <summary>
        /// Always reports pixel shader 2.0, unlike XNA, which reports what the actual adapter
        /// supports.
        /// </summary>
        public ShaderProfile MaxPixelShaderProfile { get { return ShaderProfile.PS_2_0; } }
    }

    public class DisplayMode
    {
        public int Width { get { return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width; } }
        public int Height { get { return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height; } }
    }

    /// <summary>One adapter: the screen.</summary>
    public class GraphicsAdapter
    {
        internal static readonly GraphicsAdapter Default = new GraphicsAdapter();

        /// <summary>
        /// Lists just the one default adapter, unlike XNA, which lists every adapter in the
        /// machine.
        /// </summary>
        public static GraphicsAdapter[] Adapters { get { return new GraphicsAdapter[] { Default }; } }

        public DisplayMode CurrentDisplayMode { get { return new DisplayMode(); } }

        public GraphicsDeviceCapabilities GetCapabilities(DeviceType deviceType) { return new GraphicsDeviceCapabilities(); }
    }

    public class PresentationParameters
    {
        public bool IsFullScreen;
        public int BackBufferWidth = 800;
        public int BackBufferHeight = 600;
    }

    public class GraphicsDeviceCreationParameters
    {
        public GraphicsAdapter Adapter { get { return GraphicsAdapter.Default; } }
    }

    public struct Viewport
    {
        public int Width, Height;
    }

    public class RenderState
    {
        public bool AlphaBlendEnable;
        public bool DepthBufferEnable = true;
        public bool DepthBufferWriteEnable = true;
        public Blend SourceBlend = Blend.One;
        public Blend DestinationBlend;
        public BlendFunction BlendFunction;
        public FillMode FillMode;
    }

    public class GraphicsDevice
    {
        readonly PresentationParameters _presentation = new PresentationParameters();
        readonly RenderState _renderState = new RenderState();
        RenderTarget2D _renderTarget;
        internal Bitmap BackBuffer;
        internal System.Drawing.Graphics BackBufferGraphics;

        internal GraphicsDevice(int width, int height) { Resize(width, height); }

        internal void Resize(int width, int height)
        {
            _presentation.BackBufferWidth = width;
            _presentation.BackBufferHeight = height;
            if (BackBufferGraphics != null)
            {
                BackBufferGraphics.Dispose();
                BackBuffer.Dispose();
            }
            BackBuffer = new Bitmap(width, height, PixelFormat.Format32bppPArgb);
            BackBufferGraphics = System.Drawing.Graphics.FromImage(BackBuffer);
            BackBufferGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            BackBufferGraphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
        }

        public PresentationParameters PresentationParameters { get { return _presentation; } }
        public GraphicsDeviceCreationParameters CreationParameters { get { return new GraphicsDeviceCreationParameters(); } }
        public RenderState RenderState { get { return _renderState; } }
        public VertexDeclaration VertexDeclaration { get; set; }

        public Viewport Viewport
        {
            get { Viewport v; v.Width = _presentation.BackBufferWidth; v.Height = _presentation.BackBufferHeight; return v; }
        }

        /// <summary>Clears the back buffer; a render target (3D, a stand-in) keeps nothing to clear.</summary>
        public void Clear(Color color)
        {
            // While a render target is set, Clear does nothing in this stub, unlike XNA, which
            // clears that target; a shadow pass clearing its target to white leaves the bitmap
            // unchanged.
            if (_renderTarget == null)
                BackBufferGraphics.Clear(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        /// <summary>
        /// The index is ignored and the target is only recorded, unlike XNA, which binds the
        /// surface at that index.
        /// </summary>
        public void SetRenderTarget(int index, RenderTarget2D target) { _renderTarget = target; }

        /// <summary>
        /// Draws nothing, unlike XNA, which rasterizes the primitives.
        /// </summary>
        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) { }
    }

    public class Texture { }

    public class Texture2D : Texture
    {
        internal readonly Bitmap Bitmap;

        internal Texture2D(Bitmap bitmap) { Bitmap = bitmap; }

        internal static Texture2D FromFile(string path)
        {
            using (Bitmap file = new Bitmap(path))
            {
                Bitmap bitmap = new Bitmap(file.Width, file.Height, PixelFormat.Format32bppPArgb);
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap)) g.DrawImage(file, 0, 0, file.Width, file.Height);
                return new Texture2D(bitmap);
            }
        }

        readonly Dictionary<System.Drawing.Rectangle, Bitmap> _parts = new Dictionary<System.Drawing.Rectangle, Bitmap>();

        /// <summary>The part of the texture in a source rectangle, kept: System.Drawing tints a whole image.</summary>
        internal Bitmap Part(System.Drawing.Rectangle source)
        {
            if (source.X == 0 && source.Y == 0 && source.Width == Bitmap.Width && source.Height == Bitmap.Height) return Bitmap;
            Bitmap part;
            if (!_parts.TryGetValue(source, out part)) _parts[source] = part = Bitmap.Clone(source, PixelFormat.Format32bppPArgb);
            return part;
        }

        public int Width { get { return Bitmap.Width; } }
        public int Height { get { return Bitmap.Height; } }
    }

    public class TextureCube : Texture { }

    public class RenderTarget2D
    {
        readonly Texture2D _texture;

        public RenderTarget2D(GraphicsDevice device, int width, int height, int levels, SurfaceFormat format)
        {
            // The device, level count and surface format are ignored; the target is a blank
            // default-format bitmap that no drawing ever fills, unlike XNA's single-float surface.
            _texture = new Texture2D(new Bitmap(width, height));
        }

        public Texture2D GetTexture() { return _texture; }

        public void Dispose() { _texture.Bitmap.Dispose(); }
    }

    public enum VertexElementFormat { Single, Vector2, Vector3 }
    public enum VertexElementMethod { Default }
    public enum VertexElementUsage { Position, PointSize, Color, TextureCoordinate }

    public struct VertexElement
    {
        public short Stream, Offset;
        public VertexElementFormat Format;
        public VertexElementMethod Method;
        public VertexElementUsage Usage;
        public byte UsageIndex;

        public VertexElement(short stream, short offset, VertexElementFormat format, VertexElementMethod method,
                             VertexElementUsage usage, byte usageIndex)
        {
            Stream = stream; Offset = offset; Format = format; Method = method; Usage = usage; UsageIndex = usageIndex;
        }
    }

    public class VertexDeclaration
    {
        /// <summary>
        /// The elements are ignored, unlike XNA, which builds a real vertex layout from them.
        /// </summary>
        public VertexDeclaration(GraphicsDevice device, VertexElement[] elements) { }
    }

    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;

        public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
        {
            Position = position;
            TextureCoordinate = textureCoordinate;
        }

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };
    }

    public class EffectParameter
    {
        public readonly string Name;
        internal object Value;

        internal EffectParameter(string name) { Name = name; }

        public void SetValue(float value) { Value = value; }
        public void SetValue(int value) { Value = value; }
        public void SetValue(Vector4 value) { Value = value; }
        public void SetValue(Matrix value) { Value = value; }
        public void SetValue(Texture value) { Value = value; }
    }

    public class EffectPass
    {
        public readonly string Name;

        internal EffectPass(string name) { Name = name; }

        /// <summary>
        /// Begin and End do nothing here, unlike XNA, which applies the pass's shaders and states.
        /// </summary>
        public void Begin() { }
        public void End() { }
    }

    public class EffectTechnique
    {
        public readonly string Name;
        public readonly List<EffectPass> Passes = new List<EffectPass>();

        internal EffectTechnique(string name) { Name = name; }
    }

    /// <summary>A name-indexed collection that gives null for a name it lacks, as XNA's effect collections do.</summary>
    public class EffectCollection<T> : List<T>
    {
        readonly Func<T, string> _name;

        internal EffectCollection(Func<T, string> name) { _name = name; }

        public T this[string name] { get { return Find(item => _name(item) == name); } }
    }

    public class Effect
    {
        public readonly EffectCollection<EffectTechnique> Techniques = new EffectCollection<EffectTechnique>(t => t.Name);
        public readonly EffectCollection<EffectParameter> Parameters = new EffectCollection<EffectParameter>(p => p.Name);

        public EffectTechnique CurrentTechnique { get; set; }

        protected Effect(GraphicsDevice device) { }

        static readonly Regex _technique = new Regex(@"^technique\s+(\w+)", RegexOptions.Multiline);
        static readonly Regex _pass = new Regex(@"\bpass\s+(\w+)");
        /// <summary>
        /// Only declarations at a line start of float types, int, bool, texture or sampler are
        /// found, unlike XNA, which exposes every parameter of the compiled effect.
        /// </summary>
        static readonly Regex _parameter = new Regex(@"^(?:float\w*|int|bool|texture|sampler)\s+(\w+)\s*[;=:]", RegexOptions.Multiline);

        /// <summary>Reads technique names, their passes and the top-level parameter names (at the line start).</summary>
        internal static Effect FromFile(GraphicsDevice device, string path)
        {
            string text = File.ReadAllText(path);
            Effect effect = new Effect(device);
            MatchCollection techniques = _technique.Matches(text);
            for (int i = 0; i < techniques.Count; i++)
            {
                EffectTechnique technique = new EffectTechnique(techniques[i].Groups[1].Value);
                int end = i + 1 < techniques.Count ? techniques[i + 1].Index : text.Length;
                foreach (Match pass in _pass.Matches(text.Substring(techniques[i].Index, end - techniques[i].Index)))
                    technique.Passes.Add(new EffectPass(pass.Groups[1].Value));
                effect.Techniques.Add(technique);
            }
            foreach (Match parameter in _parameter.Matches(text))
                effect.Parameters.Add(new EffectParameter(parameter.Groups[1].Value));
            effect.CurrentTechnique = effect.Techniques.Count > 0 ? effect.Techniques[0] : null;
            return effect;
        }

        public Effect Clone(GraphicsDevice device)
        {
            Effect clone = new Effect(device);
            foreach (EffectTechnique t in Techniques)
            {
                EffectTechnique copy = new EffectTechnique(t.Name);
                copy.Passes.AddRange(t.Passes);
                clone.Techniques.Add(copy);
                if (t == CurrentTechnique) clone.CurrentTechnique = copy;
            }
            foreach (EffectParameter p in Parameters)
                clone.Parameters.Add(new EffectParameter(p.Name) { Value = p.Value });
            return clone;
        }

        /// <summary>
        /// Begin and End do nothing here, unlike XNA, which starts and ends rendering with the
        /// current technique.
        /// </summary>
        public void Begin() { }
        public void End() { }
    }

    public class BasicDirectionalLight
    {
        public Vector3 Direction;
        public Vector3 DiffuseColor;
    }

    public class BasicEffect : Effect
    {
        public Vector3 AmbientLightColor, DiffuseColor, EmissiveColor;
        public Matrix World, View, Projection;
        public readonly BasicDirectionalLight DirectionalLight0 = new BasicDirectionalLight();
        internal bool LightingEnabled;

        public BasicEffect(GraphicsDevice device, object effectPool) : base(device)
        {
            EffectTechnique technique = new EffectTechnique("BasicEffect");
            technique.Passes.Add(new EffectPass("P0"));
            Techniques.Add(technique);
            CurrentTechnique = technique;
        }

        /// <summary>
        /// Only sets a flag, unlike XNA, which also sets up three directional lights and their
        /// colours.
        /// </summary>
        public void EnableDefaultLighting() { LightingEnabled = true; }
    }

    public class ModelBone
    {
        public readonly int Index;
        public readonly Matrix Transform = Matrix.Identity;

        internal ModelBone(int index) { Index = index; }
    }

    public class ModelMeshPart
    {
        public Effect Effect { get; set; }
    }

    public class ModelMesh
    {
        public readonly BoundingSphere BoundingSphere;
        public readonly ModelBone ParentBone;
        public readonly List<ModelMeshPart> MeshParts = new List<ModelMeshPart>();

        internal ModelMesh(BoundingSphere sphere, ModelBone bone) { BoundingSphere = sphere; ParentBone = bone; }

        /// <summary>The effects the parts hold now.</summary>
        public List<Effect> Effects { get { return MeshParts.ConvertAll(part => part.Effect); } }

        /// <summary>
        /// Draws nothing, unlike XNA, which renders each part with its effect.
        /// </summary>
        public void Draw() { }
    }

    public class Model
    {
        public readonly List<ModelBone> Bones = new List<ModelBone>();
        public readonly List<ModelMesh> Meshes = new List<ModelMesh>();

        /// <summary>Reads the vertices ("v x y z") of a Wavefront .obj: one mesh on one bone.</summary>
        internal static Model FromFile(GraphicsDevice device, string path)
        {
            List<Vector3> points = new List<Vector3>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length >= 4 && f[0] == "v")
                    points.Add(new Vector3(float.Parse(f[1], CultureInfo.InvariantCulture),
                        float.Parse(f[2], CultureInfo.InvariantCulture), float.Parse(f[3], CultureInfo.InvariantCulture)));
            }
            Vector3 min = points[0], max = points[0];
            foreach (Vector3 p in points)
            {
                min = new Vector3(Math.Min(min.X, p.X), Math.Min(min.Y, p.Y), Math.Min(min.Z, p.Z));
                max = new Vector3(Math.Max(max.X, p.X), Math.Max(max.Y, p.Y), Math.Max(max.Z, p.Z));
            }
            BoundingSphere sphere = new BoundingSphere((min + max) / 2, 0);
            foreach (Vector3 p in points) sphere.Radius = Math.Max(sphere.Radius, Vector3.Distance(p, sphere.Center));

            Model model = new Model();
            model.Bones.Add(new ModelBone(0));
            ModelMesh mesh = new ModelMesh(sphere, model.Bones[0]);
            mesh.MeshParts.Add(new ModelMeshPart { Effect = new BasicEffect(device, null) });
            model.Meshes.Add(mesh);
            return model;
        }

        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            // Copies each bone's own transform without combining it with any parent's, unlike XNA;
            // with the single identity bone this stub makes, the result is the same.
            foreach (ModelBone bone in Bones) destinationBoneTransforms[bone.Index] = bone.Transform;
        }
    }
}
