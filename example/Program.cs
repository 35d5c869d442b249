// Plays the host's part: loads the plug-in as the mod loader does, sets up what the game would and
// runs the game's frames under a fixed script of input with the default keys.
using System;
using UnityEngine;

// The loader: the plug-in as a component on a GameObject, then Awake. Its Config reads
// BepInEx/config/CalteNor.Valheim.ShipNavigator.cfg under the working folder when it is there.
var plugin = new GameObject().AddComponent<ShipNavigator.ShipNavigator>();
plugin.Awake();

// The game: the local player at the helm of a ship, the camera, the minimap and the hud.
Ship ship = new GameObject().AddComponent<Ship>();
ship.Awake();
Player player = new GameObject().AddComponent<Player>();
player.m_controlledShip = ship;
Player.m_localPlayer = player;
GameCamera camera = new GameObject().AddComponent<GameCamera>();
GameCamera.instance = camera;
Minimap minimap = new GameObject().AddComponent<Minimap>();
minimap.Start();
Hud hud = new GameObject().AddComponent<Hud>();

void Frames(int count)
{
    for (int i = 0; i < count; i++)
    {
        float dt = Time.fixedDeltaTime;
        plugin.Update();
        // The player touches no steering key; in automatic mode the plug-in steers.
        ship.ApplyMovementControlls(Vector3.zero);
        ship.FixedUpdate();
        player.transform.position = ship.transform.position;
        camera.UpdateCamera(dt);
        hud.UpdateShipHud(player, dt);
        Input.EndFrame();
    }
}

float Heading(Vector3 direction) => Vector3.SignedAngle(Vector3.forward, direction, Vector3.up);
int second = (int)(1 / Time.fixedDeltaTime);

Console.WriteLine("Sail set to Full; Mouse3 held with the camera turned 90° to starboard");
ship.m_speed = Ship.Speed.Full;
Frames(2 * second);
camera.transform.rotation = Quaternion.AngleAxis(90, Vector3.up);
Input.Press(KeyCode.Mouse3);
Frames(1);
Input.Release(KeyCode.Mouse3);
for (int s = 1; s <= 8; s++)
{
    Frames(second);
    Console.WriteLine($"  {s} s: heading {Heading(ship.transform.forward):F1}°");
}

Vector3 mapClick = new Vector3(760, 840, 0);
Console.WriteLine($"LeftControl held, left click on the large map at screen {mapClick}");
Input.mousePosition = mapClick;
Input.Press(KeyCode.LeftControl);
Frames(1);
UIInputHandler largeMap = minimap.m_mapImageLarge.GetComponent<UIInputHandler>();
largeMap.m_onLeftUp?.Invoke(largeMap);
Input.Release(KeyCode.LeftControl);
// The stand-in's large map puts the screen's centre at the world's origin, 2 units a pixel.
Vector3 target = new Vector3((mapClick.x - Screen.width / 2f) * 2, 0, (mapClick.y - Screen.height / 2f) * 2);
for (int s = 1; s <= 12; s++)
{
    Frames(second);
    Console.WriteLine($"  {s} s: heading {Heading(ship.transform.forward):F1}°, bearing to {target} {Heading(target - ship.transform.position):F1}°");
}

Console.WriteLine("LeftShift released twice");
Input.Release(KeyCode.LeftShift);
Frames(1);
Input.Release(KeyCode.LeftShift);
Frames(1);

Console.WriteLine("C released three times");
for (int i = 0; i < 3; i++)
{
    Input.Release(KeyCode.C);
    Frames(2);
    Console.WriteLine($"  camera at {camera.transform.position - ship.transform.position} from the ship, field of view {camera.m_fov}");
}

Console.WriteLine($"Ship HUD at {hud.m_shipControlsRoot.transform.position} on a {Screen.width}x{Screen.height} screen");

Console.WriteLine("Sail lowered");
ship.m_speed = Ship.Speed.Stop;
for (int s = 1; s <= 4; s++)
{
    Frames(second);
    Quaternion shipLine = Quaternion.LookRotation(ship.transform.right, ship.transform.up);
    Console.WriteLine($"  {s} s: mast {Quaternion.Angle(ship.m_mastObject.transform.rotation, shipLine):F1}° off the ship's line");
}

plugin.OnDestroy();
