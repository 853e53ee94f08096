// Stand-in for UnityEngine.ScriptableObject and TextAsset: data assets (made in code or loaded by Resources).
using System;
using System.Text;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.Enable();
            return so;
        }

        internal void Enable()
        {
            var m = Messages.For(GetType());
            Messages.Call(this, m.Awake);
            Messages.Call(this, m.OnEnable);
        }

        internal override void DestroyNow()
        {
            var m = Messages.For(GetType());
            Messages.Call(this, m.OnDisable);
            Messages.Call(this, m.OnDestroy);
            base.DestroyNow();
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public byte[] bytes => (byte[])m_Bytes.Clone();

        public string text
        {
            get
            {
                var hasBom = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF;
                return hasBom ? Encoding.UTF8.GetString(m_Bytes, 3, m_Bytes.Length - 3) : Encoding.UTF8.GetString(m_Bytes);
            }
        }

        public override string ToString() => text;
    }
}
