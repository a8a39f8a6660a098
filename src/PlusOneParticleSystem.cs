/*
 * Holds one shared particle system that other code plays at a world position through a static
 * call; a second copy destroys its own GameObject in Awake.
 */
using UnityEngine;

public class PlusOneParticleSystem : MonoBehaviour
{
    private static PlusOneParticleSystem instance;

    [Header(" Particle Systems ")]
    public ParticleSystem plusOneParticleSystem;

    private void Awake()
    {
        if(instance == null)
            instance = this;
        else
            Destroy(gameObject);
    }

    public static void PlayPlusOneParticles(Vector3 position)
    {
        instance.plusOneParticleSystem.transform.position = position;
        instance.plusOneParticleSystem.Play();
    }
}
