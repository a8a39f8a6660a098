/*
 * Keeps a box's Rigidbody kinematic from Start until the level's go event fires, then lets physics
 * move it; touching a collider tagged Ground invokes UIManager's game-over delegate.
 */
using UnityEngine;
using ElvoDex;


public class Box : MonoBehaviour
{
    private void Awake()
    {
        LevelManager.onGoButonPressed += EnablePhysics;
    }

    private void OnDestroy()
    {
        LevelManager.onGoButonPressed  -= EnablePhysics;
    }

    /// <summary>
    /// The null check lets the script sit on objects that have no Rigidbody.
    /// </summary>
    private void EnablePhysics()
    {
        if(GetComponent<Rigidbody>() != null)
        {
            GetComponent<Rigidbody>().isKinematic = false;
        }
    }

    private void Start()
    {
        if(GetComponent<Rigidbody>() != null)
        {
            GetComponent<Rigidbody>().isKinematic = true;
        }
    }

    private void Update()
    {

    }

    private void OnCollisionEnter(Collision collision)
    {
        if(collision.collider.CompareTag("Ground"))
        {
            UIManager.setGameoverDelegate?.Invoke();
        }
    }

}
