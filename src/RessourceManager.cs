using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Gravitron
{
    /// <summary>
    /// Shared resources: the models the objects ask for and the three effects
    /// </summary>
    public static class RessourceManager
    {
        public static Effect _EffectSeries;
        public static Effect _EffectVBomb;
        public static Effect _EffectOcean;

        /// <summary>
        /// model name => model, null until loaded
        /// </summary>
        private static Dictionary<string, Model> _models = new Dictionary<string, Model>();

        /// <summary>
        /// remember a model to be loaded by the next LoadResources
        /// </summary>
        /// <param name="name">asset name of the model</param>
        public static void AddModel(string name)
        {
            if (!_models.ContainsKey(name))
                _models.Add(name, null);
        }

        /// <summary>
        /// load every remembered model not loaded yet and the effects
        /// </summary>
        /// <param name="content">content manager</param>
        public static void LoadResources(ContentManager content)
        {
            foreach (string name in new List<string>(_models.Keys))
            {
                if (_models[name] == null)
                    _models[name] = content.Load<Model>(name);
            }
            _EffectSeries = content.Load<Effect>("Media\\Effects\\Series");
            _EffectVBomb = content.Load<Effect>("Media\\Effects\\VBomb");
            _EffectOcean = content.Load<Effect>("Media\\Effects\\Ocean");
        }

        /// <summary>
        /// give a loaded model
        /// </summary>
        /// <param name="name">asset name of the model</param>
        /// <param name="model">the model, unchanged when there is none</param>
        /// <returns>true if the model is loaded</returns>
        public static bool GetModel(string name, ref Model model)
        {
            Model loaded;
            if (!_models.TryGetValue(name, out loaded) || loaded == null)
                return false;
            model = loaded;
            return true;
        }
    }
}
