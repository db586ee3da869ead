using HarmonyLib;

namespace SoDQuickRest;

[HarmonyPatch]
internal static class CoverUpCall
{
    internal static bool CallToYouAtMurder;
}
