// Stand-in for the engine's Renderer, MeshRenderer and MeshFilter: which mesh and material an object shows.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }

        // The first read gives this renderer its own copy of the shared material, as the engine does.
        public Material material
        {
            get
            {
                var m = sharedMaterial;
                if (m != null && !ReferenceEquals(m.InstanceOwner, this))
                    sharedMaterial = new Material(m) { name = m.name + " (Instance)", InstanceOwner = this };
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
