/*
 * Declares an empty Displace subclass that needs WaterBase and runs in edit mode.
 */
#pragma warning disable 1591
namespace NWH.DWP2.DefaultWater
{
    using UnityEngine;

    [ExecuteInEditMode]
    [RequireComponent(typeof(WaterBase))]
    public class GerstnerDisplace : Displace
    {
    }
}
#pragma warning restore 1591
