using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;

namespace ShipNavigator.Patches
{
    class Ship_Patch
    {
        /// <summary>
        /// Resolved once by reflection; stays null if the method is not found, which the
        /// null-conditional call tolerates.
        /// </summary>
        private static readonly MethodInfo UpdateSailSize = AccessTools.Method(typeof(Ship), "UpdateSailSize", new Type[] { typeof(float) });

        internal static Vector3 steerDirection;
        internal static bool isAutoSteerOn = false;
        internal static bool isParkingMast = false;

        [HarmonyPatch(typeof(Ship), "Awake")]
        [HarmonyPostfix]
        public static void Awake_Postfix(Ship __instance)
        {
            if (isParkingMast)
            {
                // Set the mast always facing front/back of the ship, so that it is easier to manouver when retracted in tights spaces
                // as it will stay along the projected ship's line, independently of where the ship is facing.
                __instance.m_mastObject.transform.rotation = Quaternion.LookRotation(__instance.transform.right, __instance.transform.up);
            }
        }
            

        [HarmonyPatch(typeof(Ship), "UpdateSail")]
        [HarmonyPrefix]
        public static void UpdateSail_Prefix(Ship __instance, float dt)
        {
            if (isParkingMast)
            {
                // Runs the sail sizing step itself before the mast rotation below.
                UpdateSailSize?.Invoke(__instance, new object[] { dt });

                // if the sail is lowered we, rotate the mast along the ship's front/back axis
                if (!__instance.IsSailUp())
                {
                    Quaternion direction = Quaternion.LookRotation(__instance.transform.right, __instance.transform.up);
                    // Limits the turn to 30 degrees per second, so the mast swings gradually
                    // rather than snapping.
                    __instance.m_mastObject.transform.rotation = Quaternion.RotateTowards(__instance.m_mastObject.transform.rotation, direction, 30 * dt);
                }
            }
        }

        /// <summary>
        /// Shared by all ships. Setpoint 0 with inverted output: a positive course error gives a
        /// negative rudder command, limited to -1..1.
        /// </summary>
        internal static PIDController rudderPID = new PIDController(10, 0.01, 0.9, 0f, -1f, 1f, true);

        [HarmonyPatch(typeof(Ship), "ApplyMovementControlls")]
        [HarmonyPrefix]
        public static void Prefix_Ship_ApplyMovementControlls(Ship __instance, ref Vector3 dir)
        {
            if (isAutoSteerOn)
            {
                // Rudder position is subtracted so the controller responds to the gap between
                // desired and current rudder. Uses the fixed timestep regardless of the frame's
                // real dt.
                dir.x = rudderPID.Update(
                    input: GetCourseError(__instance, steerDirection) - __instance.GetRudderValue(),
                    dt: Time.fixedDeltaTime);
            }
        }

        /// <summary>
        /// Returns a signed course error.
        /// -179 + 179 returns a course error of 2 instead of 358.
        /// 
        /// This is done to prevent flipping the ship by 180 at a random point.
        /// </summary>
        /// <returns>The signed course error.</returns>
        public static float GetCourseError(Ship ship, Vector3 direction)
        {
            // Below 0.5 speed the error is 0, so the controller only steers a moving ship.
            if (Math.Abs(ship.GetSpeed()) < 0.5f) //Do nothing when ship is no moving
                return 0;

            var forward = ship.transform.forward;
            // Flattening both vectors makes the angle depend on heading only, not pitch or a
            // vertical target.
            direction.y = forward.y = 0f;

            float angle = Vector3.SignedAngle(forward, direction, Vector3.up);

            if (ship.GetSpeedSetting() == Ship.Speed.Back)
            {
                // Reversing, the stern leads, so the angle is measured from the backward axis and
                // negated since the rudder acts mirrored.
                angle = -Vector3.SignedAngle(-forward, direction, Vector3.up);

                if (Math.Abs(angle) > 90)
                {
                    // Folds angles beyond 90 back, e.g. 150 becomes -30, so the ship never tries
                    // to turn fully around.
                    angle += angle < 0 ? 180 : -180;
                }
            }

            // Divides degrees into rudder units: 40 degrees gives 1, and 90 gives 2.25, later
            // clipped by the controller.
            return angle / 40; // we center on 0 (back) and get the + / - offset from direction, all done in % the rudder output is expected to be from -1 to 1
        }
    }
}
