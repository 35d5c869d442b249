// Stand-in for the game's own classes that the plug-in hooks or calls: Player, MessageHud, Ship,
// GameCamera, Minimap, UIInputHandler and Hud. Not the game: a plain ship model with the members
// the plug-in uses, driven by the host. Each method the plug-in patches is kept from inlining, so
// the JIT cannot inline it past the patches.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    /// <summary>The ship whose helm the player holds, set by the host; null on foot.</summary>
    public Ship m_controlledShip;

    public Ship GetControlledShip() => m_controlledShip;

    public void Message(MessageHud.MessageType type, string msg) => Console.WriteLine(msg);
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        Center
    }
}

public class Ship : MonoBehaviour
{
    public enum Speed
    {
        Stop,
        Back,
        Slow,
        Half,
        Full
    }

    // Rates of this stand-in: heading degrees a second per rudder unit and unit of speed, rudder
    // units a second at full input, speed change a second, mast degrees a second.
    private const float m_turnRate = 3f;
    private const float m_rudderRate = 0.5f;
    private const float m_acceleration = 2f;
    private const float m_mastTurnRate = 45f;
    // The wind blows toward the world's forward.
    private static readonly Vector3 m_windDir = Vector3.forward;

    public BoxCollider m_floatCollider;
    public GameObject m_mastObject;
    /// <summary>The speed lever, set by the host.</summary>
    public Speed m_speed = Speed.Stop;
    private float m_sailSize;
    private float m_rudderValue;
    private float m_currentSpeed;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_floatCollider = gameObject.AddComponent<BoxCollider>();
        m_floatCollider.size = new Vector3(2f, 1.5f, 8f);
        m_mastObject = new GameObject();
        m_mastObject.transform.rotation = transform.rotation;
    }

    public bool IsSailUp() => m_speed == Speed.Half || m_speed == Speed.Full;

    /// <summary>Signed: negative while backing.</summary>
    public float GetSpeed() => m_currentSpeed;

    public Speed GetSpeedSetting() => m_speed;

    public float GetRudderValue() => m_rudderValue;

    /// <summary>The helm's input of one frame: dir.x turns the rudder.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyMovementControlls(Vector3 dir)
    {
        m_rudderValue = Math.Clamp(m_rudderValue + dir.x * m_rudderRate * Time.fixedDeltaTime, -1f, 1f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSail(float dt)
    {
        UpdateSailSize(dt);
        if (IsSailUp())
        {
            m_mastObject.transform.rotation = Quaternion.RotateTowards(m_mastObject.transform.rotation,
                Quaternion.LookRotation(m_windDir, Vector3.up), m_mastTurnRate * dt);
        }
    }

    private void UpdateSailSize(float dt)
    {
        m_sailSize = Math.Clamp(m_sailSize + (IsSailUp() ? dt : -dt), 0f, 1f);
    }

    public void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        UpdateSail(dt);
        // Rowing backs or creeps; the sail gives Half and Full as far as it is set.
        float target = m_speed switch
        {
            Speed.Back => -2f,
            Speed.Slow => 2f,
            Speed.Half => 5f * m_sailSize,
            Speed.Full => 8f * m_sailSize,
            _ => 0f
        };
        m_currentSpeed += Math.Clamp(target - m_currentSpeed, -m_acceleration * dt, m_acceleration * dt);
        // The rudder acts through the water flowing past, so backing mirrors it.
        transform.rotation = Quaternion.AngleAxis(m_rudderValue * m_currentSpeed * m_turnRate * dt, Vector3.up) * transform.rotation;
        transform.position += transform.forward * (m_currentSpeed * dt);
    }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    public float m_fov = 65f;
    public float m_distance = 4f;

    /// <summary>The game's own placement: m_distance behind the local player along where the
    /// camera looks; the host's mouse look sets the rotation.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCamera(float dt)
    {
        m_fov = 65f;
        if (Player.m_localPlayer)
            transform.position = Player.m_localPlayer.transform.position - transform.forward * m_distance;
    }
}

public class Minimap : MonoBehaviour
{
    // World units a screen pixel on the large map.
    private const float m_largeMapScale = 2f;

    public GameObject m_mapImageLarge;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        m_mapImageLarge = new GameObject();
        m_mapImageLarge.AddComponent<UIInputHandler>();
    }

    /// <summary>The large map covers the screen, its centre on the world's origin.</summary>
    private Vector3 ScreenToWorldPoint(Vector3 screenPos) => new Vector3(
        (screenPos.x - Screen.width / 2f) * m_largeMapScale,
        0f,
        (screenPos.y - Screen.height / 2f) * m_largeMapScale);
}

public class UIInputHandler : MonoBehaviour
{
    /// <summary>Fired by the host on a left-click release over the element.</summary>
    public Action<UIInputHandler> m_onLeftUp;
}

public class Hud : MonoBehaviour
{
    public GameObject m_shipControlsRoot = new GameObject();

    /// <summary>The game's own spot for the ship controls: near the bottom right corner.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateShipHud(Player player, float dt)
    {
        m_shipControlsRoot.transform.position = new Vector3(Screen.width - 200f, 200f, 0f);
    }
}
