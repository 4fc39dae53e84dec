// Stand-in for RazorEngine (package not served): writes a model type's name as C# source names it.
using System;
using System.Linq;

namespace RazorEngine.Compilation
{
    internal static class TypeNames
    {
        internal static string CSharpName(Type type)
        {
            if (type.IsArray)
            {
                return CSharpName(type.GetElementType()) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
            }

            var name = type.IsNested ? CSharpName(type.DeclaringType) + "." + type.Name : "global::" + type.FullName;
            if (!type.IsGenericType)
            {
                return name;
            }

            var tick = name.IndexOf('`');
            if (tick >= 0)
            {
                name = name.Substring(0, tick);
            }

            return name + "<" + string.Join(", ", type.GetGenericArguments().Select(CSharpName)) + ">";
        }
    }
}
