using UnityEngine;

namespace FIX.Zendano {
public partial class UIManager : MonoBehaviour {
    /// <summary>
    /// Where the boost panel sits at start; it is shaken around this point and put back on it.
    /// </summary>
    private Vector3 panelBoostOriginPos;
}
}
