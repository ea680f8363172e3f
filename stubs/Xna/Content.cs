// Stand-in for XNA's ContentManager (Microsoft.Xna.Framework.Content): assets are read straight from files
// relative to the working folder: .png textures, .obj models, .fx effects. The same asset twice is the same object.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }

    public class ContentManager
    {
        readonly IServiceProvider _services;
        readonly Dictionary<string, object> _loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider) { _services = serviceProvider; }

        public T Load<T>(string assetName)
        {
            string name = assetName.Replace('\\', '/');
            string key = typeof(T).Name + ":" + name;
            object asset;
            if (_loaded.TryGetValue(key, out asset)) return (T)asset;

            GraphicsDevice device = ((IGraphicsDeviceService)_services.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
            string extension = typeof(T) == typeof(Model) ? ".obj" : typeof(T) == typeof(Effect) ? ".fx" : ".png";
            string path = name + extension;
            if (!File.Exists(path)) throw new ContentLoadException("File not found: " + path);

            // A TextureCube comes back empty without reading the file, unlike XNA, which loads its
            // image data.
            if (typeof(T) == typeof(Texture2D)) asset = Texture2D.FromFile(path);
            else if (typeof(T) == typeof(TextureCube)) asset = new TextureCube();
            else if (typeof(T) == typeof(Model)) asset = Model.FromFile(device, path);
            else if (typeof(T) == typeof(Effect)) asset = Effect.FromFile(device, path);
            else throw new ContentLoadException("Unknown asset type " + typeof(T).Name);
            _loaded[key] = asset;
            return (T)asset;
        }

        /// <summary>
        /// This only forgets the cache, whereas XNA's Unload also disposes the loaded assets.
        /// </summary>
        public void Unload() { _loaded.Clear(); }
    }
}
