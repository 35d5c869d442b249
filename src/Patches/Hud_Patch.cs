/*
 * Moves the ship controls HUD to a screen position given as fractions of the screen size, e.g. 0.5
 * and 0.2 on a 1920x1080 screen put it at (960, 216).
 */
using HarmonyLib;
using UnityEngine;

namespace ShipNavigator.Patches
{
    class Hud_Patch
    {
        internal static float shipHudPosX;
        internal static float shipHudPosY;

        [HarmonyPatch(typeof(Hud), "UpdateShipHud")]
        [HarmonyPostfix]
        public static void Hud_UpdateShipHud_Postfix(Hud __instance)
        {
            __instance.m_shipControlsRoot.transform.position = new Vector3(
                    x: Screen.width * shipHudPosX,
                    y: Screen.height * shipHudPosY,
                    z: 0);
        }
    }
}
