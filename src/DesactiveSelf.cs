/*
 * Exposes one public method that immediately deactivates the game object carrying this component.
 */
using UnityEngine;

public class DesactiveSelf : MonoBehaviour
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

    #region InstantDesactiveSelf

    public void InstantDesactiveSelf()
    {
        // SetActive(false) also deactivates every child and stops this object's updates. The
        // object is kept rather than destroyed, so it can be reactivated.
        gameObject.SetActive(false);
    }

    #endregion InstantDesactiveSelf

    #endregion Main Methods
}
