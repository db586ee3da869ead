using HarmonyLib;

namespace SoDQuickRest;

// The killer's cover-up call: set up during a murder, it rings a little later at the phone chosen.
[HarmonyPatch]
internal static class CoverUpCall
{
    // True while a murder runs whose killer has set up a call that will ring where the player is.
    internal static bool CallToYouAtMurder;
    static bool murdering;
    static TelephoneController.PhoneCall call;

    static void Log(string what)
    {
        if (Plugin.LogCoverUpCall.Value) Plugin.L.LogInfo($"[RESTCALL] {what} (resting: {Rest.Resting})");
    }

    static bool Ours(TelephoneController.PhoneCall c)
        => c != null && call != null && c.Pointer == call.Pointer;

    [HarmonyPatch(typeof(MurderController), nameof(MurderController.OnVictimKilled))]
    [HarmonyPrefix]
    static void MurderStarts()
    {
        murdering = true;
        CallToYouAtMurder = false;
    }

    // Runs after every other postfix of the murder, Patches.Killed among them.
    [HarmonyPatch(typeof(MurderController), nameof(MurderController.OnVictimKilled))]
    [HarmonyPostfix]
    [HarmonyPriority(Priority.Last)]
    static void MurderEnds()
    {
        murdering = false;
        CallToYouAtMurder = false;
    }

    [HarmonyPatch(typeof(TelephoneController), nameof(TelephoneController.CreateNewCall))]
    [HarmonyPostfix]
    static void SetUp(Telephone to, TelephoneController.PhoneCall __result)
    {
        if (!murdering || __result == null) return;
        call = __result;
        bool here = Patches.Here(to?.location);
        CallToYouAtMurder = here;
        Log("the killer's call is set up, it will ring " + (here ? "here" : "elsewhere"));
    }

    // Runs before every other postfix of the call, so Patches.Call has not woken the player yet.
    [HarmonyPatch(typeof(TelephoneController), nameof(TelephoneController.AddActiveCall))]
    [HarmonyPostfix]
    [HarmonyPriority(Priority.First)]
    static void Rings(TelephoneController.PhoneCall newCall)
    {
        if (Ours(newCall)) Log("the killer's call rings");
    }

    [HarmonyPatch(typeof(TelephoneController), nameof(TelephoneController.AnswerCall))]
    [HarmonyPostfix]
    static void Answered(TelephoneController.PhoneCall call)
    {
        if (Ours(call)) Log("the killer's call is answered");
    }

    [HarmonyPatch(typeof(TelephoneController), nameof(TelephoneController.EndCall))]
    [HarmonyPostfix]
    static void Ended(TelephoneController.PhoneCall call)
    {
        if (!Ours(call)) return;
        Log("the killer's call has ended");
        CoverUpCall.call = null;
    }
}
