/*
 * Stores the mover's direction and its starting position.
 */
using UnityEngine;

public partial class UICosMover : MonoBehaviour
{
    private Vector3 moveDir;
    private Vector3 originPos;
}
