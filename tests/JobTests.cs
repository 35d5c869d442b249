using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using ShipNavigator;
using ShipNavigator.Patches;
using UnityEngine;
using Xunit;

// The patches and the plug-in's state are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShipNavigator.Tests
{
    /// <summary>Each test loads the plug-in as the loader does, drives the stand-in game, then OnDestroy.</summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Relative, so it resolves against the working folder, the same file the stub's
        /// BaseUnityPlugin builds from the plug-in's GUID.
        /// </summary>
        private static readonly string ConfigPath = Path.Combine("BepInEx", "config", "CalteNor.Valheim.ShipNavigator.cfg");

        private ShipNavigator plugin;
        /// <summary>
        /// xUnit builds a new instance for each test, so these objects are fresh each time, while
        /// Player.m_localPlayer and GameCamera.instance are static and are reassigned in Start.
        /// </summary>
        private readonly Ship ship = new GameObject().AddComponent<Ship>();
        private readonly Player player = new GameObject().AddComponent<Player>();
        private readonly GameCamera camera = new GameObject().AddComponent<GameCamera>();
        private readonly Minimap minimap = new GameObject().AddComponent<Minimap>();
        private readonly Hud hud = new GameObject().AddComponent<Hud>();

        /// <summary>
        /// The config text is written before the plug-in is created because the stub's ConfigFile
        /// reads the file in its constructor; with null, no file exists, since Dispose deleted it,
        /// and the defaults apply.
        /// </summary>
        private void Start(string config = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            if (config != null)
                File.WriteAllText(ConfigPath, config);
            plugin = new GameObject().AddComponent<ShipNavigator>();
            plugin.Awake();
            // The game's own start-up, after the loader's.
            ship.Awake();
            minimap.Start();
            player.m_controlledShip = ship;
            Player.m_localPlayer = player;
            GameCamera.instance = camera;
        }

        public void Dispose()
        {
            // plugin is null when a test has already called OnDestroy itself, which keeps it from
            // running twice; File.Delete does not throw when the file is missing.
            plugin?.OnDestroy();
            File.Delete(ConfigPath);
        }

        private void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                plugin.Update();
                ship.ApplyMovementControlls(Vector3.zero);
                ship.FixedUpdate();
                camera.UpdateCamera(Time.fixedDeltaTime);
                Input.EndFrame();
            }
        }

        /// <summary>
        /// Degrees from world forward, positive toward +x: Vector3.right gives 90 and
        /// -Vector3.forward gives 180.
        /// </summary>
        private static float Heading(Vector3 direction) => Vector3.SignedAngle(Vector3.forward, direction, Vector3.up);

        private static void AssertNear(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"{expected} != {actual}");

        [Fact]
        public void Loading_PatchesAllFourClassesUntilOnDestroy()
        {
            Start();
            // Counting owners keeps a method only while a patch on it remains, so the same query
            // serves before and after OnDestroy.
            var patched = Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Count > 0);
            // Six methods over four classes, compared as sorted names.
            Assert.Equal(new[] { "GameCamera.UpdateCamera", "Hud.UpdateShipHud", "Minimap.Start", "Ship.ApplyMovementControlls", "Ship.Awake", "Ship.UpdateSail" },
                         patched.Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n));

            plugin.OnDestroy();
            plugin = null;
            Assert.DoesNotContain(Harmony.GetAllPatchedMethods(), m => Harmony.GetPatchInfo(m).Owners.Count > 0);
            hud.UpdateShipHud(player, Time.fixedDeltaTime);
            AssertNear(new Vector3(1720, 200, 0), hud.m_shipControlsRoot.transform.position);
        }

        [Fact]
        public void Settings_ComeFromTheFileAndReloadAtOnce()
        {
            // Horizontal 25 gives 0.25 and Vertical 150 gives 1, so the percentage is capped at
            // 100 before it reaches the field.
            Start("[General]\nSteering Mode = Manual\n[Optional Features]\nMast Parking = true\n[Ship HUD Position]\nHorizontal = 25\nVertical = 150\n");
            Assert.False(Ship_Patch.isAutoSteerOn);
            Assert.True(Ship_Patch.isParkingMast);
            Assert.Equal(0.25f, Hud_Patch.shipHudPosX);
            Assert.Equal(1f, Hud_Patch.shipHudPosY);

            // This file leaves out Mast Parking, and Reload sets only the entries the file names,
            // so isParkingMast stays true; the asserts follow Reload with no frame between.
            File.WriteAllText(ConfigPath, "[General]\nSteering Mode = Automatic\n[Ship HUD Position]\nHorizontal = 75\n");
            plugin.Config.Reload();
            Assert.True(Ship_Patch.isAutoSteerOn);
            Assert.Equal(0.75f, Hud_Patch.shipHudPosX);
            Assert.True(Ship_Patch.isParkingMast);
        }

        [Fact]
        public void ModeSwitchKey_TogglesAtTheHelmOnly()
        {
            Start();
            // The stub's Player.Message writes to the console, so capturing it records each mode
            // message.
            TextWriter console = Console.Out;
            var messages = new StringWriter();
            Console.SetOut(messages);
            try
            {
                // The first release turns automatic off and the second turns it back on, one
                // message each.
                Input.Release(KeyCode.LeftShift);
                Frames(1);
                Assert.False(Ship_Patch.isAutoSteerOn);
                Input.Release(KeyCode.LeftShift);
                Frames(1);
                Assert.True(Ship_Patch.isAutoSteerOn);

                // With no controlled ship the key changes nothing and prints nothing, so only two
                // messages are expected.
                player.m_controlledShip = null;
                Input.Release(KeyCode.LeftShift);
                Frames(1);
                Assert.True(Ship_Patch.isAutoSteerOn);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal(new[] { "Steering mode: Manual", "Steering mode: Automatic" }, messages.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void AutomaticSteering_HoldsTheCourseForwardAndBacking()
        {
            Start();
            // Below 0.5 speed the course is not steered: the rudder stays centred.
            Ship_Patch.steerDirection = Vector3.right;
            Frames(50);
            Assert.InRange(ship.GetRudderValue(), -0.05f, 0.05f);

            ship.m_speed = Ship.Speed.Full;
            // 750 frames at 0.02 s is 15 s; the next 10 s check that the heading stays within 3
            // degrees of 90.
            Frames(750);
            Assert.InRange(Heading(ship.transform.forward), 87f, 93f);
            Frames(500);
            Assert.InRange(Heading(ship.transform.forward), 87f, 93f);

            // Backing, the stern comes onto a course 30 degrees off it.
            ship.m_speed = Ship.Speed.Back;
            // A heading of -120 degrees; the stern, -forward, is expected within 3 degrees of it
            // after 40 s of backing at speed -2.
            Ship_Patch.steerDirection = Quaternion.AngleAxis(-120, Vector3.up) * Vector3.forward;
            Frames(2000);
            Assert.InRange(Heading(-ship.transform.forward), -123f, -117f);
        }

        [Fact]
        public void SteerToPointer_FollowsTheCameraWhileHeld()
        {
            Start();
            // A 90 degree yaw makes the camera look along +x, the course expected after one frame
            // with Mouse3 held.
            camera.transform.rotation = Quaternion.AngleAxis(90, Vector3.up);
            Input.Press(KeyCode.Mouse3);
            Frames(1);
            AssertNear(Vector3.right, Ship_Patch.steerDirection);
            Input.Release(KeyCode.Mouse3);
            // With the key up, turning the camera back leaves the course at +x.
            camera.transform.rotation = Quaternion.identity;
            Frames(1);
            AssertNear(Vector3.right, Ship_Patch.steerDirection);

            // Without a camera, holding the key leaves a zero course.
            GameCamera.instance = null;
            Input.Press(KeyCode.Mouse3);
            Frames(1);
            Input.Release(KeyCode.Mouse3);
            AssertNear(Vector3.zero, Ship_Patch.steerDirection);
        }

        [Fact]
        public void SteerViaMinimap_SetsTheCourseToTheClickOnlyWithTheKey()
        {
            Start();
            Ship_Patch.steerDirection = Vector3.right;
            // The mouse at (1060, 640) maps to world (200, 0, 200), so from the ship at (200, 0,
            // 0) the course is (0, 0, 200), normalized to forward; without LeftControl the click
            // leaves the course at +x.
            ship.transform.position = new Vector3(200, 0, 0);
            // The stand-in's large map: screen centre at the world's origin, 2 units a pixel.
            Input.mousePosition = new Vector3(960 + 100, 540 + 100, 0);
            UIInputHandler largeMap = minimap.m_mapImageLarge.GetComponent<UIInputHandler>();
            Frames(1);
            largeMap.m_onLeftUp(largeMap);
            AssertNear(Vector3.right, Ship_Patch.steerDirection);

            Input.Press(KeyCode.LeftControl);
            Frames(1);
            largeMap.m_onLeftUp(largeMap);
            Input.Release(KeyCode.LeftControl);
            AssertNear(Vector3.forward, Ship_Patch.steerDirection);
        }

        [Fact]
        public void CameraModeKey_StepsDefaultFrontTopDefault()
        {
            Start();
            // Set here because the mode is static and a previous test may have left it elsewhere.
            GameCamera_Patch.nextCameraMode = ShipCameraMode.Default;
            ship.transform.position = new Vector3(5, 0, 7);
            Vector3 size = ship.m_floatCollider.size;

            Input.Release(KeyCode.C);
            Frames(2);
            // The float collider is (2, 1.5, 8), so the camera should stand 1.7 ahead and 3 above
            // the ship, at (5, 3, 8.7).
            AssertNear(ship.transform.position + Vector3.forward * (size.x - 0.3f) + Vector3.up * 3, camera.transform.position);
            Assert.Equal(80, camera.m_fov);

            Input.Release(KeyCode.C);
            Frames(2);
            // 8 + 4 + 1.3 = 13.3 straight above the ship.
            AssertNear(ship.transform.position + Vector3.up * (size.z + camera.m_distance + 1.3f), camera.transform.position);
            Assert.Equal(80, camera.m_fov);

            Input.Release(KeyCode.C);
            Frames(2);
            Assert.Equal(ShipCameraMode.Default, GameCamera_Patch.nextCameraMode);
            Assert.Equal(65, camera.m_fov);
        }

        [Fact]
        public void ShipHud_StandsAtTheConfiguredFractionsOfTheScreen()
        {
            Start("[Ship HUD Position]\nHorizontal = 10\nVertical = 90\n");
            hud.UpdateShipHud(player, Time.fixedDeltaTime);
            // 0.1 * 1920 = 192 and 0.9 * 1080 = 972, right after Start with no frame run.
            AssertNear(new Vector3(192, 972, 0), hud.m_shipControlsRoot.transform.position);
        }

        [Fact]
        public void MastParking_LaysTheMastAlongTheShipWhenTheSailIsDown()
        {
            Start("[General]\nSteering Mode = Manual\n[Optional Features]\nMast Parking = true\n");
            Transform mast = ship.m_mastObject.transform;
            float OffTheShipsLine() => Quaternion.Angle(mast.rotation, Quaternion.LookRotation(ship.transform.right, ship.transform.up));
            Assert.InRange(OffTheShipsLine(), 0f, 0.1f);

            // With the sail up the game turns the mast to the wind, 90 degrees off the ship's line.
            ship.m_speed = Ship.Speed.Full;
            // At 45 degrees a second, 3 s turns the mast the full 90 degrees to face the wind; one
            // second with the sail down is expected to bring it back to 60 degrees off the line.
            ship.UpdateSail(3f);
            ship.m_speed = Ship.Speed.Stop;
            ship.UpdateSail(1f);
            Assert.InRange(OffTheShipsLine(), 59.9f, 60.1f);

            File.WriteAllText(ConfigPath, "[Optional Features]\nMast Parking = false\n");
            plugin.Config.Reload();
            // With parking off after the reload, a further second leaves the mast at 60 degrees.
            ship.UpdateSail(1f);
            Assert.InRange(OffTheShipsLine(), 59.9f, 60.1f);
        }
    }
}
