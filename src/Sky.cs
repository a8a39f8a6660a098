using UnityEngine;

public class Sky : MonoBehaviour
{
    [Header(" Settings ")]
    public Transform target;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // The sky is moved onto the target each frame so it follows the truck's movement.
        transform.position = target.position;
    }
}
