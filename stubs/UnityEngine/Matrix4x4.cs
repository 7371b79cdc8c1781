// Stand-in for the Unity engine (stubs/UnityEngine): a transform matrix that only records its parts.
namespace UnityEngine
{
    public struct Matrix4x4
    {
        internal Vector3 translation;
        internal Quaternion rotation;
        internal Vector3 scale;

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Matrix4x4 m;
            m.translation = pos;
            m.rotation = q;
            m.scale = s;
            return m;
        }
    }
}
