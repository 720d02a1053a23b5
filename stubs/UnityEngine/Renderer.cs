// Stand-in for UnityEngine.Renderer: shown or hidden, and its material (the first read of .material gives the renderer its own copy, as in Unity).
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        /// <summary>The material the scene assigned (shared with other renderers until .material is read).</summary>
        [SerializeField] private Material m_Material;
        private bool _ownMaterial;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public Material material
        {
            get
            {
                if (!_ownMaterial && m_Material != null)
                {
                    string materialName = m_Material.name;
                    m_Material = Instantiate(m_Material);
                    m_Material.name = materialName + " (Instance)";
                }

                _ownMaterial = true;
                return m_Material;
            }
            set
            {
                m_Material = value;
                _ownMaterial = true;
            }
        }
    }
}
