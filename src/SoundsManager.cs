/*
 * Plays one AudioSource per game event (rope buckled, rope released, level complete), subscribing
 * in Awake and unsubscribing in OnDestroy so a destroyed instance does not stay on the static
 * delegates.
 */
using UnityEngine;
using ElvoDex;

public class SoundsManager : MonoBehaviour
{
    [Header(" Sounds ")]
    [SerializeField] private AudioSource buckleSound;
    [SerializeField] private AudioSource buckleReleasedSound;
    [SerializeField] private AudioSource levelCompleteSound;

    private void Awake()
    {
        RopeMaster.onRopeBuckled += PlayBuckleSound;
        RopeMaster.onRopeReleased += PlayBuckleReleaseSound;
        UIManager.onLevelCompleteSet += PlayLevelCompleteSound;
    }

    private void OnDestroy()
    {
        RopeMaster.onRopeBuckled -= PlayBuckleSound;
        RopeMaster.onRopeReleased -= PlayBuckleReleaseSound;
        UIManager.onLevelCompleteSet -= PlayLevelCompleteSound;
    }

    private void Start()
    {
    }

    private void Update()
    {

    }

    public void PlayBuckleSound()
    {
        buckleSound.Play();
    }

    public void PlayBuckleReleaseSound()
    {
        buckleReleasedSound.Play();
    }

    /// <summary>
    /// The int argument is unused; it is there to fit the onLevelCompleteSet delegate it is added
    /// to.
    /// </summary>
    public void PlayLevelCompleteSound(int none)
    {
        levelCompleteSound.Play();
    }
}
