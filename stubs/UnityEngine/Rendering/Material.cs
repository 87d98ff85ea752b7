// Stand-in for Unity's engine (UnityEngine): Material, Shader and MaterialPropertyBlock, keeping their property values.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _floats = new Dictionary<string, float>(source._floats);
            _colors = new Dictionary<string, Color>(source._colors);
            _textures = new Dictionary<string, Texture>(source._textures);
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetFloat(string name, float value)
        {
            _floats[name] = value;
        }

        public float GetFloat(string name)
        {
            _floats.TryGetValue(name, out var value);
            return value;
        }

        public void SetColor(string name, Color value)
        {
            _colors[name] = value;
        }

        public Color GetColor(string name)
        {
            return _colors.TryGetValue(name, out var value) ? value : Color.white;
        }

        public void SetTexture(string name, Texture value)
        {
            _textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            _textures.TryGetValue(name, out var value);
            return value;
        }
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public void SetFloat(string name, float value)
        {
            _floats[name] = value;
        }

        public float GetFloat(string name)
        {
            _floats.TryGetValue(name, out var value);
            return value;
        }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            _floats.Clear();
            foreach (var pair in other._floats)
            {
                _floats[pair.Key] = pair.Value;
            }
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, Vector4> _globals = new Dictionary<string, Vector4>();

        // There are no shader assets: Find hands out one Shader per name.
        public static Shader Find(string name)
        {
            // Unity's Shader.Find returns null for a name with no matching shader. This version
            // never returns null, so a misspelt name goes unnoticed here.
            if (!_shaders.TryGetValue(name, out var shader))
            {
                shader = new Shader { name = name };
                _shaders[name] = shader;
            }
            return shader;
        }

        public static void SetGlobalFloat(string name, float value)
        {
            _globals[name] = new Vector4(value, 0f, 0f, 0f);
        }

        public static void SetGlobalVector(string name, Vector4 value)
        {
            _globals[name] = value;
        }

        public static float GetGlobalFloat(string name)
        {
            return GetGlobalVector(name).x;
        }

        public static Vector4 GetGlobalVector(string name)
        {
            _globals.TryGetValue(name, out var value);
            return value;
        }

        /// <summary>
        /// Does nothing here, whereas Unity's WarmupAllShaders loads all shaders up front.
        /// </summary>
        public static void WarmupAllShaders()
        {
        }
    }
}
