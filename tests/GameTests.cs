/*
 * Runs the game scripts on the stub engine through xUnit. Each test saves a starting level, builds
 * the scene with Scene.Build, runs frames and mouse events, and checks positions, state and
 * sounds. The constructor subscribes to level-complete notices so that completions records each
 * value. Dispose unsubscribes, destroys the built roots and releases the mouse, so the next test
 * starts with no objects left alive and the button up.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using ElvoDex;
using RopeMinikit;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The scripts share statics: one class, so the tests run one at a time, each destroying its scene.
public class GameTests : IDisposable
{
    /// <summary>
    /// strapStart is level 1's strap end: 2 + 1 box up, at the strap's z of -1, with the truck at
    /// the origin.
    /// </summary>
    private static readonly Vector3 strapStart = new(0, 3, -1), farAway = new(3, 4, 0);
    private readonly List<int> completions = new();
    private GameObject[] roots = Array.Empty<GameObject>();

    /// <summary>
    /// The list's Add is subscribed, so each level-complete value is recorded in order.
    /// </summary>
    public GameTests() => UIManager.onLevelCompleteSet += completions.Add;

    public void Dispose()
    {
        UIManager.onLevelCompleteSet -= completions.Add;
        foreach (GameObject root in roots) Object.Destroy(root);
        // A released frame leaves the previous input state unheld, so the next test's first held
        // frame counts as a press.
        Scene.Mouse(false, default);
    }

    private LevelManager Load(int savedLevel)
    {
        // The value is written to a file beside the test assembly and outlives the test, so each
        // Load sets it first.
        PlayerPrefs.SetInt("LEVEL", savedLevel);
        roots = Scene.Build();
        Scene.Frames(2);
        return Object.FindObjectOfType<LevelManager>();
    }

    private AudioSource Sound(int index) => roots[1].transform.GetChild(index).GetComponent<AudioSource>();

    [Fact]
    public void LevelLoadWrapsAndTheCameraFollowsTheTruck()
    {
        // A saved 3 with only two prefabs is expected to load the second one.
        Transform level = Load(3).transform.GetChild(0);
        CinemachineVirtualCamera camera = Object.FindObjectOfType<CinemachineVirtualCamera>();
        Assert.Equal("Level 2(Clone)", level.name);
        Assert.Same(level.GetChild(0), camera.m_Follow);
        Assert.Same(level.GetChild(0), camera.m_LookAt);
    }

    [Fact]
    public void NextLevelIsSavedSpawnedAndResumed()
    {
        Transform levels = Load(0).transform;
        // Game over comes first, so the next-level press has to restore the Game state by itself.
        UIManager.setGameoverDelegate();
        Object.FindObjectOfType<UIManager>().NextLevelButtonPressed();
        Assert.True(UIManager.IsGame());
        Assert.Equal(1, PlayerPrefs.GetInt("LEVEL"));
        Assert.Equal(1, levels.childCount);
        Assert.Equal("Level 2(Clone)", levels.GetChild(0).name);

        // The scene is rebuilt without touching the saved value, so the saved 1 must load Level 2;
        // one frame is enough for the level to appear.
        Dispose();
        roots = Scene.Build();
        Scene.Frames(1);
        Assert.Equal("Level 2(Clone)", Object.FindObjectOfType<LevelManager>().transform.GetChild(0).name);
    }

    [Fact]
    public void DragMovesTheStrapEndOnlyInGame()
    {
        Load(0);
        RopeMaster strap = Object.FindObjectOfType<RopeMaster>();
        Transform end = strap.transform.GetChild(0);
        Scene.Mouse(true, strapStart);
        Scene.Mouse(true, new Vector3(2, 1, 0));
        // The end keeps its own z of -1 while the screen point's z is 0. Its connection point (2,
        // 1, 0) is that position minus the strap's (0, 0, -1).
        Assert.Equal(new Vector3(2, 1, -1), end.position);
        Assert.Equal(new float3(2, 1, 0), end.GetComponent<RopeConnection>().localConnectionPoint);
        // The rope collider, child 2, is expected midway between the fixed anchor at (-1, 0, -1)
        // and the end at (2, 1, -1).
        Assert.Equal(new Vector3(0.5f, 0.5f, -1), strap.transform.GetChild(2).position);

        Scene.Mouse(false, farAway);
        // Out of the Game state, the same drag must leave the end where it is.
        UIManager.setGameoverDelegate();
        Scene.Mouse(true, strapStart);
        Scene.Mouse(true, new Vector3(2, 1, 0));
        Assert.Equal(strapStart, end.position);
    }

    [Fact]
    public void ReleaseBucklesNearAPocketElseSpringsBack()
    {
        Load(0);
        RopeMaster strap = Object.FindObjectOfType<RopeMaster>();
        Transform end = strap.transform.GetChild(0);
        // On level 1 the truck's children are the box, the strap and the pocket, so child 2 is the
        // pocket.
        Collider pocket = strap.transform.parent.GetChild(2).GetComponent<Collider>();
        Scene.Mouse(true, strapStart);
        Scene.Mouse(true, new Vector3(1, 0.2f, 0));
        Scene.Mouse(false, default);
        Assert.True(strap.IsBuckled());
        Assert.Equal(pocket.transform.position, end.position);
        // The pocket's collider is off while the strap is buckled, and it is expected back on as
        // soon as the end is dragged out.
        Assert.False(pocket.enabled);
        Assert.True(Sound(0).isPlaying);

        Scene.Mouse(true, end.position);
        Scene.Mouse(true, farAway);
        Assert.True(pocket.enabled);
        Scene.Mouse(false, farAway);
        Assert.False(strap.IsBuckled());
        Assert.Equal(strapStart, end.position);
        Assert.True(Sound(1).isPlaying);
    }

    [Fact]
    public void GoDrivesTheTruckAndFreesTheBoxes()
    {
        LevelManager levelManager = Load(0);
        Rigidbody box = Object.FindObjectOfType<Box>().GetComponent<Rigidbody>();
        Assert.True(box.isKinematic);
        levelManager.GoButtonPressed();
        Scene.Frames(10);
        Assert.False(box.isKinematic);
        Transform truck = levelManager.transform.GetChild(0).GetChild(0);
        Assert.Equal(1, truck.GetComponent<Rigidbody>().velocity.z, 3); // 0.2 s into the 1 s curve from 0 to 1, at speed 5
    }

    [Fact]
    public void TheLevelCompletesOnceAfterTheDrive()
    {
        Load(0).GoButtonPressed();
        // 45 frames are 0.9 s, still within the drive; by 65 frames, 1.3 s, the drive must have
        // completed.
        Scene.Frames(45);
        Assert.True(UIManager.IsGame());
        Scene.Frames(20);
        Assert.False(UIManager.IsGame());
        // Expects exactly one completion, with the value 3.
        Assert.Equal(new[] { 3 }, completions);
        Assert.True(Sound(2).isPlaying);
    }

    [Fact]
    public void OnlyGroundEndsTheRun()
    {
        LevelManager levelManager = Load(0);
        levelManager.GoButtonPressed();
        GameObject box = Object.FindObjectOfType<Box>().gameObject;
        // The drag plane's collider is not tagged Ground, so this contact must not end the run;
        // the ground's contact, next, does.
        box.SendMessage("OnCollisionEnter", new Collision { collider = roots[3].transform.GetComponent<Collider>() });
        Assert.True(UIManager.IsGame());
        box.SendMessage("OnCollisionEnter", new Collision { collider = levelManager.transform.GetChild(0).GetChild(1).GetComponent<Collider>() });
        Assert.False(UIManager.IsGame());
        Scene.Frames(60);
        // After the run has ended on the ground, no completion may follow.
        Assert.Empty(completions);
    }

    [Fact]
    public void PlusOneParticlesKeepTheFirstInstance()
    {
        GameObject first = new("Plus one"), second = new("Second plus one");
        roots = new[] { first };
        ParticleSystem particles = first.AddComponent<ParticleSystem>();
        first.AddComponent<PlusOneParticleSystem>().plusOneParticleSystem = particles;
        second.transform.SetParent(first.transform);
        second.AddComponent<PlusOneParticleSystem>();
        // The second instance is expected to have removed its object from under the first by the
        // end of its Awake.
        Assert.Equal(0, first.transform.childCount);

        // The static call is expected to move the first instance's object to the point and play
        // its particles.
        PlusOneParticleSystem.PlayPlusOneParticles(new Vector3(1, 2, 3));
        Assert.Equal(new Vector3(1, 2, 3), first.transform.position);
        Assert.True(particles.isPlaying);
    }

    [Fact]
    public void TheSkyFollowsTheTruck()
    {
        Transform truck = Load(0).transform.GetChild(0).GetChild(0);
        truck.position = new Vector3(1, 2, 3);
        Scene.Frames(1);
        // One frame of Update is expected to bring the sky onto the truck's new position.
        Assert.Equal(truck.position, Object.FindObjectOfType<Sky>().transform.position);
    }
}
