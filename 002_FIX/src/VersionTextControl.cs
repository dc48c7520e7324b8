/*
 * On Awake, shows the application version with a leading v, so version 1.0.3 displays as v1.0.3.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionTextControl : MonoBehaviour
{
    public Text VersionText;

    private void Awake()
    {
        VersionText.text = $"v{Application.version}";
    }
}
