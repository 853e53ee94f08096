/*
 * Marks methods and tells JetBrains code inspection to treat each as implicitly used.
 */
using System;

namespace Melvezo
{
    [JetBrains.Annotations.MeansImplicitUseAttribute(JetBrains.Annotations.ImplicitUseKindFlags.Access)]
    [AttributeUsage(AttributeTargets.Method)]
    public class DynDispatchAttribute : Attribute { }

}
