/*
 * Moves the truck along world +z once StartMoving is called, shaping speed with an animation curve
 * over a set duration, then invokes UIManager's level-complete delegate if the game is still
 * running.
 */
using UnityEngine;
using ElvoDex;

[RequireComponent(typeof(Rigidbody))]
public class Truck : MonoBehaviour
{
    public enum TruckState { Idle, Moving, Checking }
    private TruckState truckState;

    [Header(" Rigidbody ")]
    [SerializeField] private float truckSpeed;
    [SerializeField] private AnimationCurve speedCurve;

    [SerializeField] private float moveSequenceDuration;
    private float moveTimer;

    private Rigidbody rig;

    private void Awake()
    {
        rig = GetComponent<Rigidbody>();
        truckState = TruckState.Idle;
    }

    private void Start()
    {
    }

    private void Update()
    {
        ManageTruckState();
    }

    private void ManageTruckState()
    {
        switch(truckState)
        {
            case TruckState.Idle:
                break;
            case TruckState.Moving:
                moveTimer += Time.deltaTime;

                // Curve is sampled on normalised time: with a 4 s duration at 1 s it reads
                // speedCurve at 0.25, times truckSpeed.
                rig.velocity = speedCurve.Evaluate(moveTimer / moveSequenceDuration) * Vector3.forward * truckSpeed;

                // The state stays Moving, so past the duration this check repeats each frame, with
                // the IsGame test deciding whether to invoke.
                if(moveTimer >= moveSequenceDuration)
                {
                    CheckIfLevelComplete();
                }

                break;
            case TruckState.Checking:
                break;
        }
    }

    public void StartMoving()
    {
        truckState = TruckState.Moving;
        moveTimer = 0;
    }

    private void CheckIfLevelComplete()
    {
        if (!UIManager.IsGame())
            return;

        UIManager.setLevelCompleteDelegate?.Invoke(3);
    }
}
