// The start, doing Unity's part: it builds the scene in code, then plays it with the mouse, frame by frame.
using System;
using System.Reflection;
using Cinemachine;
using ElvoDex;
using RopeMinikit;
using UnityEngine;
using Object = UnityEngine.Object;

// Components get Awake as they are added, but Start waits for the first frame. A behaviour added
// while a frame runs its Starts is started only on the next frame, so two frames run before the
// level is used.
Scene.Build();
LevelManager levelManager = Object.FindObjectOfType<LevelManager>();
Scene.Frames(2);
Report("Level loaded");

// The camera is at x = y = 0, so world x and y are screen points.
Vector3 start = Object.FindObjectOfType<RopeMaster>().transform.GetChild(0).position;
// The first held frame after a released one counts as a button press. The camera's ray from (x, y,
// -10) along +z passes through the strap end's collider, which is 0.3 wide.
Scene.Mouse(true, start);
// Held again at a new point, this is a drag, because the button was already held on the previous
// frame.
Scene.Mouse(true, new Vector3(3, 4, 0));
Report("Strap end dragged");
// The button is released while the last frame was held, so this frame reports a button-up.
Scene.Mouse(false, new Vector3(3, 4, 0));
Report("Let go far from the pocket");
Scene.Mouse(true, start);
// While the truck is at the origin the pocket sits at (1, 0, -1), so (1, 0.2) drops the end just
// above it.
Scene.Mouse(true, new Vector3(1, 0.2f, 0));
Scene.Mouse(false, new Vector3(1, 0.2f, 0));
Report("Let go on the pocket");

levelManager.GoButtonPressed();
// Runs at most 200 frames of 0.02 s, which is 4 s of play, and stops as soon as the state leaves
// Game.
for (int frame = 0; frame < 200 && UIManager.IsGame(); frame++) Scene.Frames(1);
Report("Truck drove off");

Object.FindObjectOfType<UIManager>().NextLevelButtonPressed();
Scene.Frames(2);
Report("Next level");
levelManager.GoButtonPressed();
// Runs ten frames, 0.2 s, into the drive; the tests expect the boxes to be free of the truck by
// then.
Scene.Frames(10);
// As the physics engine would when the loose box slides off onto the ground (the level's second child).
Collider ground = levelManager.transform.GetChild(0).GetChild(1).GetComponent<Collider>();
// The stub engine finds no collisions, so the message is sent by hand. SendMessage reaches every
// component on the box that has an OnCollisionEnter.
Object.FindObjectOfType<Box>().gameObject.SendMessage("OnCollisionEnter", new Collision { collider = ground });
// Runs sixty more frames, 1.2 s, so that whatever the ground contact sets off shows in the report.
Scene.Frames(60);
Report("A loose box touched the ground");

// Looks everything up again on each call, so it reports on whichever level is live.
static void Report(string step)
{
    Transform followed = Object.FindObjectOfType<CinemachineVirtualCamera>().m_Follow;
    RopeMaster strap = Object.FindObjectOfType<RopeMaster>();
    // followed.parent is the level copy that holds the truck, named like Level 2(Clone). LEVEL
    // reads 0 when no value has been saved.
    Console.WriteLine($"{step}: saved level {PlayerPrefs.GetInt("LEVEL")}, camera follows {followed.parent.name}'s {followed.name}, game {UIManager.IsGame()}\n"
        + $"  strap end {strap.transform.GetChild(0).position}, buckled {strap.IsBuckled()}; truck {followed.position}, sky {Object.FindObjectOfType<Sky>().transform.position}");
}

/// <summary>
/// Builds in code what Unity would load from a scene, and fills private serialized fields the way
/// the inspector would.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Mask turns each of these into a one-bit mask: 6 gives 64, 7 gives 128 and 8 gives 256.
    /// </summary>
    public const int AnchorsLayer = 6, PlaneLayer = 7, PocketsLayer = 8;

    // A UI, sounds, the camera with its raycaster, the drag plane and the levels; returns these roots.
    public static GameObject[] Build()
    {
        GameObject ui = new("UI");
        ui.AddComponent<UIManager>();

        GameObject sounds = new("Sounds");
        // The three sounds become children 0, 1 and 2 in this order, and the tests use that order
        // to find them.
        Set(sounds.AddComponent<SoundsManager>(), ("buckleSound", Sound(sounds, "Buckle")),
            ("buckleReleasedSound", Sound(sounds, "Buckle released")), ("levelCompleteSound", Sound(sounds, "Level complete")));

        GameObject camera = new("Main Camera");
        // ScreenPointToRay in the stub adds x and y to the camera's position and aims along +z, so
        // a screen point names a world x and y directly.
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
        camera.AddComponent<CinemachineVirtualCamera>();
        Set(camera.AddComponent<Raycaster>(), ("moveableAnchorsLayer", Mask(AnchorsLayer)), ("raycastPlaneLayer", Mask(PlaneLayer)));

        // A thin wall at z = 0, 100 by 100, so every camera ray through a point within 50 of the
        // centre hits it on the plane layer.
        GameObject plane = Child(null, "Drag plane", default, PlaneLayer, new Vector3(100, 100, 0.1f)).gameObject;
        plane.AddComponent<Collider>();

        GameObject levels = new("Levels");
        // Each prefab is only a name and a build. Instantiate runs Level on the fresh copy, which
        // gives one box to the first level and two to the second.
        GameObject[] prefabs = { new("Level 1", level => Level(level, 1)), new("Level 2", level => Level(level, 2)) };
        Set(levels.AddComponent<LevelManager>(), ("levelsPrefabs", prefabs));
        // Tests index this array: entry 1 is the sounds and entry 3 is the drag plane.
        return new[] { ui, sounds, camera, plane, levels };
    }

    // The truck first, carrying its boxes, a strap (its anchors, each with its rope connection, then
    // the rope collider) and a pocket; then the ground and the sky.
    private static void Level(GameObject level, int boxes)
    {
        // Truck, Ground and Sky are added in this order, so they are the level's children 0, 1 and
        // 2.
        Transform truck = Child(level.transform, "Truck", default);
        truck.gameObject.AddComponent<Rigidbody>();
        // Speed 5, a curve rising linearly from 0 to 1 over time 0 to 1, and a sequence lasting 1
        // s.
        Set(truck.gameObject.AddComponent<Truck>(), ("truckSpeed", 5f), ("speedCurve", AnimationCurve.Linear(0, 0, 1, 1)), ("moveSequenceDuration", 1f));
        for (int i = 0; i < boxes; i++)
        {
            // Boxes stack one unit apart, starting at y = 1.
            GameObject box = Child(truck, "Box", new Vector3(0, 1 + i, 0)).gameObject;
            box.AddComponent<Rigidbody>();
            box.AddComponent<Collider>();
            box.AddComponent<Box>();
        }

        Transform strap = Child(truck, "Strap", new Vector3(0, 0, -1));
        // This is the strap's first child, so GetChild(0) is the end that is dragged. At y = 2 +
        // boxes it sits at (0, 3, -1) on level 1 and at (0, 4, -1) on level 2.
        Transform moveableAnchor = Child(strap, "Movable anchor", new Vector3(0, 2 + boxes, 0), AnchorsLayer, Vector3.one * 0.3f);
        moveableAnchor.gameObject.AddComponent<Collider>();
        Transform fixedAnchor = Child(strap, "Fixed anchor", new Vector3(-1, 0, 0));
        // The strap's third child; the tests expect it midway between the fixed anchor and the
        // end.
        Transform ropeBoxCollider = Child(strap, "Rope collider", default);
        ropeBoxCollider.gameObject.AddComponent<Collider>();
        Set(strap.gameObject.AddComponent<RopeMaster>(), ("fixedRopeConnection", fixedAnchor.gameObject.AddComponent<RopeConnection>()),
            ("moveableRopeConnection", moveableAnchor.gameObject.AddComponent<RopeConnection>()), ("fixedAnchor", fixedAnchor),
            ("moveableAnchor", moveableAnchor), ("ropeBoxCollider", ropeBoxCollider), ("bucklePocketsLayer", Mask(PocketsLayer)),
            ("buckle", Child(strap, "Buckle", default)));
        // Added after the boxes and the strap, so it is child 2 of the truck on level 1 and child
        // 3 on level 2.
        Child(truck, "Pocket", new Vector3(1, 0, -1), PocketsLayer, Vector3.one * 0.3f).gameObject.AddComponent<Collider>();

        // Flat and wide, one unit below the truck, and tagged so that box contacts can tell it
        // apart from other colliders.
        Transform ground = Child(level.transform, "Ground", new Vector3(0, -1, 0), 0, new Vector3(100, 0.1f, 100));
        ground.gameObject.tag = "Ground";
        ground.gameObject.AddComponent<Collider>();
        Child(level.transform, "Sky", default).gameObject.AddComponent<Sky>().target = truck;
    }

    /// <summary>
    /// One call is one frame: the pointer is set, Update sees it, and press and release are found
    /// by comparing with the frame before.
    /// </summary>
    public static void Mouse(bool held, Vector3 screenPoint)
    {
        Input.SetPointer(held, screenPoint);
        Engine.Frame();
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.Frame();
    }

    /// <summary>
    /// The child is parented before its local position is set, so the position is relative to the
    /// parent; a null parent makes a root.
    /// </summary>
    private static Transform Child(Transform parent, string name, Vector3 localPosition, int layer = 0, Vector3? scale = null)
    {
        GameObject child = new(name) { layer = layer };
        child.transform.SetParent(parent);
        child.transform.localPosition = localPosition;
        child.transform.localScale = scale ?? Vector3.one;
        return child.transform;
    }

    private static AudioSource Sound(GameObject sounds, string name) => Child(sounds.transform, name, default).gameObject.AddComponent<AudioSource>();

    private static LayerMask Mask(int layer) => new() { value = 1 << layer };

    // As the inspector sets serialized fields.
    private static void Set(object target, params (string field, object value)[] fields)
    {
        // Each name must be a non-public instance field of the target's type, and private fields
        // of a base class are not found. For any other name GetField gives null, and SetValue then
        // throws.
        foreach ((string field, object value) in fields)
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
