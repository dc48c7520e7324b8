using UnityEngine;

namespace FIX.Zendano
{
    /// <summary>
    /// Marks the model child of a shape that pulses when it is hit.
    /// </summary>
    public class PunchScale : MonoBehaviour
    {
    }
}
