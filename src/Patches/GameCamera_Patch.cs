/*
 * Overrides the game camera while the local player controls a ship, cycling through three views
 * each time the mode key is released. After the game has placed the camera, the postfix moves it
 * either ahead of the ship's bow or straight above it, and advances the shared nextCameraMode when
 * the plugin's Update has flagged a key release.
 */
using HarmonyLib;
using UnityEngine;

namespace ShipNavigator.Patches
{
    public enum ShipCameraMode
    {
        Default,
        Front,
        Top
    }

    class GameCamera_Patch
    {
        /// <summary>
        /// Advances Default to Front to Top and back to Default, one step per flagged key release.
        /// </summary>
        public static ShipCameraMode nextCameraMode;
        public static bool isCameraModeChanged = false;

        [HarmonyPatch(typeof(GameCamera), "UpdateCamera")]
        [HarmonyPostfix]
        public static void GameCamera_UpdateCamera_Postfix(GameCamera __instance, float ___m_distance)
        {
            Ship currentShip = Player.m_localPlayer?.GetControlledShip();
            if (currentShip)
            {
                Vector3 shipSize = currentShip.m_floatCollider.size;

                switch (nextCameraMode)
                {
                    case ShipCameraMode.Front:
                        // Set default camera Position relative to the ship's size
                        __instance.transform.position = currentShip.transform.position
                            + (currentShip.transform.forward * (shipSize.x - 0.3f))
                            + (currentShip.transform.up * 3);

                        __instance.m_fov = 80;

                        if (isCameraModeChanged)
                            nextCameraMode = ShipCameraMode.Top;

                        break;
                    case ShipCameraMode.Top:
                        // Set default camera Position relative to the ship's size
                        __instance.transform.position = currentShip.transform.position
                            + Vector3.up * (shipSize.z + ___m_distance + 1.3f);

                        __instance.m_fov = 80;

                        if (isCameraModeChanged)
                            nextCameraMode = ShipCameraMode.Default;
                        break;
                    // Default leaves the game's own camera placement and field of view untouched
                    // and only advances to Front.
                    default:
                        if (isCameraModeChanged)
                            nextCameraMode = ShipCameraMode.Front;
                        break;
                }
            }
        }
    }
}
