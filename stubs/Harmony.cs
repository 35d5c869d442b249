// Stand-in for the loader's own Harmony build, which has Harmony.PatchAll(Type); Lib.Harmony from
// NuGet lacks that overload, so it is handed on to the class processor here.
using System;

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        /// <summary>Applies the patches that the methods of one class declare.</summary>
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
