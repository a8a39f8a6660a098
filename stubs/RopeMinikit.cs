// Stand-in for the rope kit: a connection holds its point; no rope simulation or drawing.
using Unity.Mathematics;
using UnityEngine;

namespace RopeMinikit
{
    public class RopeConnection : MonoBehaviour
    {
        public float3 localConnectionPoint;
    }
}
