/*
 * Finds and caches the assemblies holding game scripts, editor scripts and the framework, which is
 * the assembly that defines GameSystem. It also works out which editor assembly goes with the
 * framework, depending on whether the framework shares Assembly-CSharp.
 */
using UnityEngine;
using System.Reflection;

namespace Melvezo
{
    public class UnityAssembly
    {
        static Assembly scriptAssembly;
        static Assembly editorScriptAssembly;
        static Assembly frameworkAssembly;
        static Assembly editorFrameworkAssembly;

        public static Assembly Script
        {
            // The ?? operator caches only non-null results, so a failed FindAssembly is retried on
            // each access.
            get { return scriptAssembly ?? (scriptAssembly = AssemblyEx.FindAssembly("Assembly-CSharp")); }
        }

        public static Assembly EditorScript
        {
            get { return editorScriptAssembly ?? (editorScriptAssembly = AssemblyEx.FindAssembly("Assembly-CSharp-Editor")); }
        }

        public static Assembly Framework
        {
            get { return frameworkAssembly ?? (frameworkAssembly = Assembly.GetAssembly(typeof(GameSystem))); }
        }

        public static Assembly EditorFramework
        {
            get
            {
                if (editorFrameworkAssembly == null)
                {
                    // Unity compiles Plugins folders into the firstpass assemblies. When the
                    // framework is not Assembly-CSharp, its editor code is looked up in
                    // Assembly-CSharp-Editor-firstpass; otherwise it shares
                    // Assembly-CSharp-Editor.
                    editorFrameworkAssembly = IsFrameworkInPlugin ? AssemblyEx.FindAssembly("Assembly-CSharp-Editor-firstpass") : EditorScript;
                }

                return editorFrameworkAssembly;
            }
        }

        public static bool IsFrameworkInPlugin
        {
            // This compares assembly references.
            get { return Framework != Script; }
        }
    }
}
