/*
 * Once at start, sets a GUIText font size from the screen height divided by a factor clamped to at
 * least 1.
 */
using UnityEngine;

public class FontSize : MonoBehaviour
{
    [SerializeField]
    private GUIText _guiText;

    public float fontSizeFixFactor = 20f;

    private void Start()
    {

        if (fontSizeFixFactor < 1)
        {
            fontSizeFixFactor = 1;
        }

        // Check if we have a GUI element component.      
        if (!_guiText) return; 
        // Example: a 1080 px screen with factor 20 gives a font size of 54.
        _guiText.fontSize = Mathf.RoundToInt(Screen.height / fontSizeFixFactor);
    }

  
}
