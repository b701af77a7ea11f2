/*
 * Holds a flag that UI button events set on press and clear on release.
 */
using UnityEngine;

/// <summary>
/// Utilizza UI
/// </summary>
public class CheckInput : MonoBehaviour
{
    public bool isButtonPressed;

    public void ButtonPressed()
    {
        isButtonPressed = true;
    }

    public void ButtonNotPressed()
    {
        isButtonPressed = false;
    }
}
