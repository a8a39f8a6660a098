/*
 * Loads the saved level number, spawns the matching prefab under this object and aims the
 * Cinemachine camera at it; the next-level event increments and saves the number before
 * respawning, and the go button starts the spawned Truck before raising onGoButonPressed.
 */
using UnityEngine;
using ElvoDex;
using Cinemachine;

public class LevelManager : MonoBehaviour
{
    public delegate void OnGoButonPressed();
    public static OnGoButonPressed onGoButonPressed;

    [Header(" Settings ")]
    [SerializeField] private GameObject[] levelsPrefabs;

    private int level;

    private void Awake()
    {
        level = PlayerPrefs.GetInt("LEVEL");
        UIManager.onNextLevelButtonPressed += SpawnNextLevel;
    }

    private void OnDestroy()
    {
        UIManager.onNextLevelButtonPressed -= SpawnNextLevel;
    }

    private void Start()
    {
        SpawnLevel();
    }

    private void Update()
    {

    }

    private void SpawnLevel()
    {
        // Modulo cycles through the prefabs: with 3 prefabs, saved level 4 spawns index 1.
        int levelIndex = level % levelsPrefabs.Length;

        transform.Clear();
        GameObject instance = Instantiate(levelsPrefabs[levelIndex], transform);

        CinemachineVirtualCamera virtualCamera = FindObjectOfType<CinemachineVirtualCamera>();
        // Each level prefab must keep its camera target as child 0.
        virtualCamera.m_Follow = instance.transform.GetChild(0);
        virtualCamera.m_LookAt = instance.transform.GetChild(0);
    }

    private void SpawnNextLevel()
    {
        level++;
        PlayerPrefs.SetInt("LEVEL", level);
        SpawnLevel();
    }

    public void GoButtonPressed()
    {
        transform.GetChild(0).GetComponentInChildren<Truck>().StartMoving();
        onGoButonPressed?.Invoke();
    }
}
