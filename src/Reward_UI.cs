/*
 * Initializes Unity Ads in Awake when the platform supports ads. ShowAd then plays the rewarded
 * placement, and the outcome is reported only through log messages.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class Reward_UI : MonoBehaviour
{
    string gameId = "YOUR_GAME_ID";
    string placementId = "rewardedVideo";

    private void Awake()
    {
        Setup();
    }

    private void Setup()
    {
        if (Advertisement.isSupported)
        {
            // The second argument, false, turns off test mode.
            Advertisement.Initialize(gameId, false);
        }
    }

    public void ShowAd()
    {
        ShowOptions options = new ShowOptions()
        {
            resultCallback = HandleShowResult        
        };

        Advertisement.Show(placementId, options);
    }

    /// <summary>
    /// Every outcome is only logged. Nothing in this method grants a reward, even when the video
    /// finishes.
    /// </summary>
    private void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Failed:
                Debug.LogError("Video failed to show");
                break;
            case ShowResult.Skipped:
                Debug.LogWarning("Video was skipped - Do NOT reward the player");
                break;
            case ShowResult.Finished:
                Debug.Log("Video completed - Offer a reward to the player");
                break;
        }
    }
}
