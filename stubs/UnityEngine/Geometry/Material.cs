// Stand-in for the engine's Material, Shader and Texture: render assets that keep their properties to read back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> Found = new Dictionary<string, Shader>();

        Shader(string name) { this.name = name; }

        public static Shader Find(string name)
        {
            if (!Found.TryGetValue(name, out var shader)) Found[name] = shader = new Shader(name);
            return shader;
        }
    }

    public class Texture : Object
    {
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> _offsets = new Dictionary<string, Vector2>();

        public Material(Shader shader)
        {
            name = "";
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            _textures = new Dictionary<string, Texture>(source._textures);
            _offsets = new Dictionary<string, Vector2>(source._offsets);
        }

        /// <summary>
        /// Read-only here, whereas Unity's Material.shader can also be assigned.
        /// </summary>
        public Shader shader { get; }
        internal Renderer InstanceOwner; // the renderer whose own copy this is (not copied by Instantiate)

        public Color color { get; set; } = Color.white;

        public void SetTexture(string property, Texture value) => _textures[property] = value;

        public void SetTextureOffset(string property, Vector2 value) => _offsets[property] = value;
    }
}
