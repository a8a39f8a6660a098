/*
 * Keeps a rope between a fixed and a draggable anchor: every move updates both connection points,
 * a box collider spanning them and a buckle transform at the moving end. On release the anchor
 * snaps into a buckle-pocket collider within 0.5 units and raises onRopeBuckled, or else returns
 * to its start and raises onRopeReleased.
 */
using UnityEngine;
using Unity.Mathematics;
using RopeMinikit;
using ElvoDex;

public class RopeMaster : MonoBehaviour
{
    public delegate void OnRopeBuckled();
    public static OnRopeBuckled onRopeBuckled;
    public delegate void OnRopeReleased();
    public static OnRopeReleased onRopeReleased;

    [Header(" Components ")]
    [SerializeField] private RopeConnection fixedRopeConnection;
    [SerializeField] private RopeConnection moveableRopeConnection;
    [Header(" Anchors ")]
    [SerializeField] private Transform fixedAnchor;
    [SerializeField] private Transform moveableAnchor;

    private Vector3 initialMoveableAnchorPosition;

    [Header(" Collision ")]
    [SerializeField] private Transform ropeBoxCollider;

    [SerializeField] private LayerMask bucklePocketsLayer;

    private float ropeColliderInitialYScale;

    private bool isBuckled;

    private Collider linkedPocket;

    [Header(" Renderers ")] 
    [SerializeField] private Transform buckle;

    private void Start()
    {
        linkedPocket = null;

        //Storing rope box collider initial scale
        //This is required in order to be able to adjust the collider to the rope's changing lengths
        ropeColliderInitialYScale = ropeBoxCollider.lossyScale.y;
        initialMoveableAnchorPosition = moveableAnchor.position;

        UpdateRope();
    }

    private void Update()
    {

    }

    public void MoveMoveableAnchor(Vector3 targetPosition)
    {
        // Dragging out of a pocket re-enables that pocket's collider so it can be found again.
        if (linkedPocket != null)
        {
            linkedPocket.enabled = true;
            linkedPocket = null;
        }

        moveableAnchor.position = targetPosition;

        UpdateRope();
    }

    private void UpdateRope()
    {
        // Connection points use the anchors' local positions, converted to Unity.Mathematics
        // float3 for the rope component.
        fixedRopeConnection.localConnectionPoint = Vec3ToFloat3(fixedAnchor.localPosition);
        moveableRopeConnection.localConnectionPoint = Vec3ToFloat3(moveableAnchor.localPosition);

        //Positions
        ropeBoxCollider.position = (fixedAnchor.position + moveableAnchor.position) / 2;
        // Centred between the anchors with its up axis along the rope, so its y scale runs along
        // the rope's length.
        ropeBoxCollider.up = moveableAnchor.position - fixedAnchor.position;

        //Scale
        ropeBoxCollider.localScale = (Vector3.one * 0.3f).With(y: Vector3.Distance(moveableAnchor.position, fixedAnchor.position)) / ropeColliderInitialYScale;


        //Buckle
        buckle.forward = Vector3.back;
        // Right points from the moveable anchor toward the fixed one, so the buckle sits 0.2 units
        // beyond the moveable end, away from the fixed anchor.
        buckle.right = -ropeBoxCollider.up;
        buckle.position = moveableAnchor.position - buckle.right * 0.2f;
    }

    public void ReleaseCallback()
    {
        if(!CheckIfBuckled())
        {
            ResetPosition();
        }
    }

    private bool CheckIfBuckled()
    {
        // Takes the first overlap returned, snaps the anchor there and rebuilds the rope;
        // disabling that pocket keeps it out of later overlap checks.
        Collider[] closeColliders = Physics.OverlapSphere(moveableAnchor.position, 0.5f, bucklePocketsLayer);
        if(closeColliders.Length != 0)
        {
            linkedPocket = closeColliders[0];
            moveableAnchor.position = linkedPocket.transform.position;
            UpdateRope();

            linkedPocket.enabled = false;

            isBuckled = true;
            Taptic.Light();
            onRopeBuckled?.Invoke();
            return true;
        }

        return false;
    }

    private void ResetPosition()
    {
        // Returns the pocket; MoveMoveableAnchor below then finds it already null.
        if(linkedPocket != null)
        {
            linkedPocket.enabled = true;
            linkedPocket = null;
        }

        onRopeReleased?.Invoke();

        moveableAnchor.position = initialMoveableAnchorPosition;
        // Routes through MoveMoveableAnchor so the rope and collider are rebuilt at the start
        // position.
        MoveMoveableAnchor(initialMoveableAnchorPosition);

        isBuckled = false;
    }

    public bool IsBuckled()
    {
        return isBuckled;
    }

    private float3 Vec3ToFloat3(Vector3 vector)
    {
        return new float3(vector.x, vector.y, vector.z);
    }
}
