/*
 * Turns mouse input into rope dragging while UIManager.IsGame() holds: a press picks an anchor,
 * holding moves it to where the ray meets the plane layer, and release hands it back to its
 * RopeMaster.
 */
using UnityEngine;
using ElvoDex;

public class Raycaster : MonoBehaviour
{
    [Header(" Raycasting ")]
    [SerializeField] private LayerMask moveableAnchorsLayer;
    [SerializeField] private LayerMask raycastPlaneLayer;

    private Camera mainCamera;

    private Transform currentMoveableAnchor;

    private void Start()
    {
        mainCamera = Camera.main;
    }

    private void Update()
    {
        if(!UIManager.IsGame()) 
            return;

        ManageInput();
    }

    private void ManageInput()
    {
        if(Input.GetMouseButtonDown(0))
        {
            // Rays reach 30 units; on a miss hit stays default, so its collider is null and
            // nothing is picked.
            Physics.Raycast(mainCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 30, moveableAnchorsLayer);
            if(hit.collider != null)
            {
                currentMoveableAnchor = hit.collider.transform;
            }
        }
        else if(Input.GetMouseButton(0) && currentMoveableAnchor != null)
        {
            Physics.Raycast(mainCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 30, raycastPlaneLayer);
            if(hit.collider != null)
            {
                // Keeps the anchor's depth: the hit point is taken with z replaced by the anchor's
                // current z.
                Vector3 movePosition = hit.point.With(z: currentMoveableAnchor.position.z);
                currentMoveableAnchor.GetComponentInParent<RopeMaster>().MoveMoveableAnchor(movePosition);
            }
        }
        else if(Input.GetMouseButtonUp(0) && currentMoveableAnchor != null)
        {
            ReleaseMoveableAnchor();
        }
    }

    private void ReleaseMoveableAnchor()
    {
        currentMoveableAnchor.GetComponentInParent<RopeMaster>().ReleaseCallback();

        // Cleared so the held and released branches ignore input until a new anchor is picked.
        currentMoveableAnchor = null;
    }
}
