/*
 * Moves the object back and forth along moveDir around its Start position, up to moveScaleDelta
 * units each way, using unscaled time so it keeps moving when timeScale is zero.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class UICosMover : MonoBehaviour
{
    public float moveScaleDelta = 10f;
    public float speed = 10f;

    public UICosMover()
    {
        moveDir = Vector3.up;
    }

    private void Start()
    {
        originPos = transform.position;
    }

    private void Update()
    {
        transform.position = originPos + moveDir * moveScaleDelta * Mathf.Cos(Time.unscaledTime * speed);
    }
}
