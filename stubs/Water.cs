// Stand-in for the water asset's classes (NWH.DWP2.DefaultWater): plain behaviours, for the
// displacement itself is in the asset's shader, which no renderer here runs.
namespace NWH.DWP2.DefaultWater
{
    using UnityEngine;

    public class WaterBase : MonoBehaviour
    {
    }

    public class Displace : MonoBehaviour
    {
    }
}
