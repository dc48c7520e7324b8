/*
 * Defines a Unity component with one public, parameterless Activate method.
 */
using UnityEngine;

using Sirenix.OdinInspector;
using Networking = UnityEngine.Networking;

/// <summary>
/// Derives from MonoBehaviour rather than NetworkBehaviour, so it carries no synced variables.
/// </summary>
public class NetworkSkillEmp : MonoBehaviour
{
    public void Activate(){

    }
}
