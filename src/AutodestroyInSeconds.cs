/*
 * Removes the game object carrying this component a set number of seconds after the component
 * starts; the delay comes from the Inspector and defaults to eight seconds.
 */
using UnityEngine;

public class AutodestroyInSeconds : MonoBehaviour
{
    //================================================================================================================================
    //      Variables
    //================================================================================================================================

    #region Variables

    [SerializeField]
    private float _timeToDestroeObject = 8f;

    #endregion Variables

    //================================================================================================================================
    //      Main Methods
    //================================================================================================================================

    #region Main Methods

    #region Start

    private void Start()
    {
        // Destroy with a delay only schedules the removal, so the countdown begins when Start runs
        // rather than when the object is created.
        Destroy(gameObject, _timeToDestroeObject);
    }

    #endregion Start

    #endregion Main Methods
}
