/*
 * Lets a click on the large map set the autopilot heading: once the minimap starts, a left-button
 * release on the map image is routed to SetDirection, which, only while the plugin reports the
 * modifier key held, turns the cursor into a world point and stores the normalized direction from
 * the ship.
 */
using HarmonyLib;
using System;
using UnityEngine;

namespace ShipNavigator.Patches
{
    class Minimap_Patch
    {
        private delegate Vector3 ScreenToWorldPointDelegate(Vector3 screenPos);
        private static ScreenToWorldPointDelegate ScreenToWorldPoint = null;
        internal static bool isAllowedSetDirection = false;

        [HarmonyPatch(typeof(Minimap), "Start")]
        [HarmonyPostfix]
        public static void Postfix_Minimap_Start(Minimap __instance)
        {
            // Look at the part with `m_mapImageLarge` of the minimap for reference
            ScreenToWorldPoint = (ScreenToWorldPointDelegate)Delegate.CreateDelegate(typeof(ScreenToWorldPointDelegate), __instance, "ScreenToWorldPoint");

            __instance.m_mapImageLarge.GetComponent<UIInputHandler>().m_onLeftUp += (sender) => SetDirection();
        }

        private static void SetDirection()
        {
            if (isAllowedSetDirection)
            {
                Ship currentShip = Player.m_localPlayer?.GetControlledShip();
                // Without a controlled ship the world origin is used as the starting point.
                Vector3 shipPos = currentShip ? currentShip.transform.position : Vector3.zero;

                Vector3 clickedPos = ScreenToWorldPoint != null ? ScreenToWorldPoint(Input.mousePosition) : Vector3.zero;

                Ship_Patch.steerDirection = (clickedPos - shipPos).normalized;
            }
        }
    }
}
