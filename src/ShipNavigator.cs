/*
 * Plugin entry point that loads its settings, applies the four Harmony patch classes, and on each
 * frame turns key input into the static flags those patches read. Config values are copied into
 * the patches' static fields by UpdateSettings, once at load and again whenever a watched setting
 * changes, so the patches never read the config themselves. Key handling runs only while the local
 * player controls a ship, and the patches are removed when the plugin object is destroyed.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using ShipNavigator.Patches;
using System;
using UnityEngine;

namespace ShipNavigator
{
    internal enum SteeringMode
    {
        Manual,
        Automatic
    }

    [BepInPlugin("CalteNor.Valheim.ShipNavigator", "Ship Navigator", "1.0.1")]
    [BepInProcess("valheim.exe")]
    public class ShipNavigator : BaseUnityPlugin
    {
        /// <summary>
        /// Static so OnDestroy can unpatch by the same random owner id that was used for patching.
        /// </summary>
        private static Harmony self = null;

        private ConfigEntry<SteeringMode> steeringMode;
        private ConfigEntry<bool> applyMastParking;
        private ConfigEntry<KeyboardShortcut> SteeringModeSwitchKey;
        private ConfigEntry<KeyboardShortcut> SteerToPointerKey;
        private ConfigEntry<KeyboardShortcut> SteerViaMinimapKey;
        private ConfigEntry<KeyboardShortcut> ShipCameraModeKey;
        private ConfigEntry<int> ShipHudPosHorizontal;
        private ConfigEntry<int> ShipHudPosVertical;

        public void Awake()
        {
            LoadSettings();

            // gracefully unpatching any older version of ourselves before we patch
            // this is needed as we can't rely on absolute patch unloading on older BepInEx unity versions
            // this is related to https://github.com/BepInEx/BepInEx/issues/244

            // we initialize the Harmony object with a random string
            // because in case a previous ShipNavigator instance is still there,
            // its prefixes and postfixes have to be unpatched.
            // Harmony checks the owner argument and takes it as "only unpatch those of this".
            self = new Harmony($"CalteNor.Valheim.ShipNavigator.{Guid.NewGuid()}");
            self.PatchAll(typeof(Ship_Patch));
            self.PatchAll(typeof(GameCamera_Patch));
            self.PatchAll(typeof(Minimap_Patch));
            self.PatchAll(typeof(Hud_Patch));
        }

        public void Update()
        {
            // While no ship is controlled, none of the flags below are updated and they keep their
            // last values.
            if (Player.m_localPlayer?.GetControlledShip())
            {
                // IsUp holds only on the frame the key is released, so each press toggles once;
                // the toggle is overwritten by the configured mode whenever that setting changes.
                if (SteeringModeSwitchKey.Value.IsUp())
                {
                    Ship_Patch.isAutoSteerOn = !Ship_Patch.isAutoSteerOn;
                    Player.m_localPlayer.Message(MessageHud.MessageType.Center,
                                                $"Steering mode: {(Ship_Patch.isAutoSteerOn ? "Automatic" : "Manual")}");
                }

                // IsPressed holds on every frame while the key is down, so the target heading
                // follows the camera's forward vector until release and then stays at the last
                // one.
                if (SteerToPointerKey.Value.IsPressed())
                {
                    Ship_Patch.steerDirection = GameCamera.instance ?
                        GameCamera.instance.transform.forward :
                        Vector3.zero;
                }

                // Set again on every frame, so the minimap click handler acts only while the
                // modifier is held.
                Minimap_Patch.isAllowedSetDirection = SteerViaMinimapKey.Value.IsPressed();

                // True only on the release frame; the camera postfix advances its mode when it
                // sees it.
                GameCamera_Patch.isCameraModeChanged = ShipCameraModeKey.Value.IsUp();
            }
        }

        public void OnDestroy()
        {
            // Passing its own id removes only the patches this instance applied.
            self.UnpatchAll(self.Id);
        }

        private void LoadSettings()
        {
            // Bound only so it shows in the config file; its value is never read here.
            Config.Bind("General", "NexusID", 885, new ConfigDescription("Nexus mod ID for updates"));
            steeringMode = Config.Bind("General", "Steering Mode", SteeringMode.Automatic, new ConfigDescription("Default steering mode when starting the game.\nAutomatic: Use the auto steering mode\nManual: Old fashioned way to control your boat"));
            applyMastParking = Config.Bind("Optional Features", "Mast Parking", false, new ConfigDescription("If enabled, when the sails are lowered, it turning the mast along the ship's deck line, might make it easier to maneuver in really small spaces."));

            SteerToPointerKey = Config.Bind(
                "Key Bindings", "Auto Steer to Pointer",
                new KeyboardShortcut(KeyCode.Mouse3),
                new ConfigDescription("If steering mode set to [Automatic], while click / holding this button, your ship will turn automatically in the way you look and try to keep this direction after."));

            SteeringModeSwitchKey = Config.Bind(
                "Key Bindings", "Switch Steering Mode",
                new KeyboardShortcut(KeyCode.LeftShift),
                new ConfigDescription("Allow to switch steering mode on the fly (Doesn't affect default steering mode setting)"));

            ShipCameraModeKey = Config.Bind(
                "Key Bindings", "Ship Camera Mode",
                new KeyboardShortcut(KeyCode.C),
                new ConfigDescription("Change camera mode while steering."));

            SteerViaMinimapKey = Config.Bind(
                "Key Bindings", "Auto Steer via Minimap",
                new KeyboardShortcut(KeyCode.LeftControl),
                new ConfigDescription("If steering mode set to [Automatic], hold this button and click on the world map to turn your ship towards this point."));

            // The value range keeps accepted values within 0..100 before they are scaled to screen
            // fractions.
            ShipHudPosHorizontal = Config.Bind("Ship HUD Position", "Horizontal", 50, new ConfigDescription("Horizontal position on screen (%)\n0 to 100 (Left - Right)", new AcceptableValueRange<int>(0, 100)));
            ShipHudPosVertical = Config.Bind("Ship HUD Position", "Vertical", 20, new ConfigDescription("Vertical position on screen (%)\n0 to 100 (Bottom - Top)", new AcceptableValueRange<int>(0, 100)));

            ShipHudPosHorizontal.SettingChanged += (object sender, EventArgs args) => { UpdateSettings(); };
            ShipHudPosVertical.SettingChanged += (object sender, EventArgs args) => { UpdateSettings(); };
            applyMastParking.SettingChanged += (object sender, EventArgs args) => { UpdateSettings(); };
            steeringMode.SettingChanged += (object sender, EventArgs args) => { UpdateSettings(); };
            // Applies the loaded values once, since SettingChanged fires only on later changes.
            UpdateSettings();
        }

        private void UpdateSettings()
        {
            // Percent to fraction, e.g. 20 becomes 0.2, which the HUD patch multiplies by the
            // screen height.
            Hud_Patch.shipHudPosX = ShipHudPosHorizontal.Value / 100.0f;
            Hud_Patch.shipHudPosY = ShipHudPosVertical.Value / 100.0f;
            // Resets the live steering toggle to the configured mode.
            Ship_Patch.isAutoSteerOn = steeringMode.Value == SteeringMode.Automatic;
            Ship_Patch.isParkingMast = applyMastParking.Value;
        }
    }
}
