// Stand-in for UnityEngine.Animator: parameters kept by name hash and humanoid bones found by name; it has no clips, so it gives no root motion (and sends no OnAnimatorMove).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HumanBodyBones { LeftEye }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> _parameters = new Dictionary<int, object>();

        public bool applyRootMotion;

        /// <summary>Where root motion would take the object: with no clips, where it is.</summary>
        public Vector3 rootPosition => transform.position;

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261u;
                foreach (char c in name) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);

        public void SetBool(int id, bool value) => _parameters[id] = value;

        public bool GetBool(int id) => _parameters.TryGetValue(id, out object value) && value is bool b && b;

        public void SetFloat(string name, float value) => _parameters[StringToHash(name)] = value;

        /// <summary>The descendant named after the bone (e.g. "LeftEye"), as an avatar mapped by name; null if none.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => FindBone(transform, humanBoneId.ToString());

        private static Transform FindBone(Transform parent, string boneName)
        {
            foreach (Transform child in parent)
            {
                if (child.name == boneName) return child;
                Transform found = FindBone(child, boneName);
                if (found != null) return found;
            }

            return null;
        }
    }
}
