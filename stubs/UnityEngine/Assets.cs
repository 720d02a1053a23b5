// Stand-in for UnityEngine's asset and scene component types: Texture, Sprite, Material, CanvasGroup, colliders.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
    }

    public class Material : Object { }

    public class Texture2D : Texture { }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool isTrigger;

        private void Awake() => Physics.EnsureRunner();
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
    }
}
