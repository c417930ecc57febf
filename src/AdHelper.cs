/*
 * Defines the ad-service interface as overridable no-op members: by default nothing initializes,
 * both load checks return false, and show calls never run the reward callbacks.
 */
using UnityEngine;

public class AdHelper
{
    public GameController gameController;

    public AdHelper()
    { }

    public virtual void InitializeAdService()
    { }

    public virtual void UpdateAds()
    { }

    public virtual bool IsInterstitialLoaded()
    {
        return false;
    }

    public virtual void ShowInterstitialAd()
    { }

    public virtual bool IsRewardedLoaded()
    {
        return false;
    }

    public virtual void ShowRewardedAd(System.Action succesFunc, System.Action failedFunc)
    { }
}
