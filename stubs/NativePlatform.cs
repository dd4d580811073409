// Stand-in for the device's native side (its ad SDK and its network state), which this machine
// lacks. No real ads are shown: each call answers at once.
using System;
using GalvaNor;
using GalvaNor.Common.Interface;

public static class NativePlatform
{
    public static bool networkConnected = true;

    private static bool tutorial = false;

    public static bool isNetworkConnected()
    {
        return networkConnected;
    }

    public static void setTutorialState(bool enabled)
    {
        tutorial = enabled;
    }

    public static bool enterScene(string name, AdCallbackDelegate callback)
    {
        if (tutorial)
        {
            return false;
        }
        callback(0, (int)AdManager.AdResult.Show, name);
        return true;
    }

    public static bool onOpenDialog(string name)
    {
        return !tutorial;
    }

    public static bool onCloseDialog(string name)
    {
        return !tutorial;
    }

    public static bool showRewardVideoAd(AdCallbackDelegate callback)
    {
        if (tutorial)
        {
            return false;
        }
        callback(0, (int)AdManager.AdResult.Reward, string.Empty);
        return true;
    }

    public static bool isRewardVideoReady()
    {
        return true;
    }

    public static bool isAdReady(int adPoint)
    {
        return true;
    }

    public static void showAd(int adPoint, AdCallbackDelegate callback)
    {
        if (tutorial)
        {
            callback(adPoint, (int)AdManager.AdResult.Fail, string.Empty);
            return;
        }
        Console.WriteLine("ad " + adPoint + " shown");
        callback(adPoint, (int)AdManager.AdResult.Show, string.Empty);
    }

    public static void hideAd(int adPoint)
    {
        Console.WriteLine("ad " + adPoint + " hidden");
    }
}
