/*
 * Two parameterless methods each switch the game to another scene by name, one to the gameplay
 * scene and one to the menu scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BlackFade : MonoBehaviour
{
    //================================================================================================================================
    //      Variables
    //================================================================================================================================

    #region Variables
    #endregion Variables

    //================================================================================================================================
    //      Main Methods
    //================================================================================================================================

    #region Main Methods

    #region LoadGameScene

    private void LoadGameScene()
    {
        // LoadScene with only a name uses single mode, so every loaded scene is unloaded; the name
        // must match a scene in the build settings.
        SceneManager.LoadScene("gameplay");
    }

    #endregion LoadGameScene

    #region LoadMainMenuScene

    private void LoadMainMenuScene()
    {
        // This is the same single-mode load, going to the menu scene.
        SceneManager.LoadScene("menu");
    }

    #endregion LoadMainMenuScene

    #endregion Main Methods
}
