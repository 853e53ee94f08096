// Stand-in for UnityEngine.Scripting.PreserveAttribute: keeps code from Unity's linker stripping; nothing is stripped here.
using System;

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public class PreserveAttribute : Attribute { }
}
