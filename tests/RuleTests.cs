/*
 * Pins down the numbers that PIDController and Ship_Patch.GetCourseError return: clamped and
 * optionally inverted output, a held integral, and course errors for a ship at rest, running ahead
 * and backing.
 */
using ShipNavigator.Patches;
using UnityEngine;
using Xunit;

namespace ShipNavigator.Tests
{
    public class RuleTests
    {
        [Fact]
        public void PIDController_HoldsOutputAndIntegralToTheRangeAndInverts()
        {
            // With only the first gain at 1, input 5 gives -5, which is held to -1.
            Assert.Equal(-1f, new PIDController(1, 0, 0, 0f, -1f, 1f).Update(5, 0.02));
            Assert.Equal(0.5f, new PIDController(1, 0, 0, 0f, -1f, 1f).Update(-0.5, 0.02));
            // The trailing true flips the sign.
            Assert.Equal(-0.5f, new PIDController(1, 0, 0, 0f, -1f, 1f, true).Update(-0.5, 0.02));

            // A wound-up integral of 100 is held at 1, so one step of error -1 brings it to 0.
            var integralOnly = new PIDController(0, 1, 0, 0f, -1f, 1f);
            Assert.Equal(1f, integralOnly.Update(-100, 1));
            Assert.Equal(0f, integralOnly.Update(1, 1));
        }

        [Fact]
        public void GetCourseError_IsSignedDegreesOver40_FoldedWhenBacking_ZeroWhenSlow()
        {
            Ship ship = new GameObject().AddComponent<Ship>();
            ship.Awake();
            Vector3 Course(float heading) => Quaternion.AngleAxis(heading, Vector3.up) * Vector3.forward;
            // At rest the error is zero.
            Assert.Equal(0f, Ship_Patch.GetCourseError(ship, Course(90)));

            ship.m_speed = Ship.Speed.Full;
            // 300 fixed steps at full speed get the ship moving.
            for (int i = 0; i < 300; i++)
                ship.FixedUpdate();
            // 90 degrees off gives 90/40 = 2.25, which is not clamped.
            Assert.Equal(2.25f, Ship_Patch.GetCourseError(ship, Course(90)), 3);
            Assert.Equal(-0.5f, Ship_Patch.GetCourseError(ship, Course(-20)), 3);

            // Backing, the angle is taken from the stern and mirrored; past 90 degrees it folds.
            ship.m_speed = Ship.Speed.Back;
            // 150 degrees is 30 off the stern, so 30/40 = 0.75.
            Assert.Equal(0.75f, Ship_Patch.GetCourseError(ship, Course(150)), 3);
            // 60 degrees gives -60/40 = -1.5.
            Assert.Equal(-1.5f, Ship_Patch.GetCourseError(ship, Course(60)), 3);
        }
    }
}
