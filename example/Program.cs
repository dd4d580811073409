/*
 * Loads AdManager with three ad points and a check-rate policy, then calls each of its ad and
 * product methods once and prints what comes back. Ids are boxed as strings and types and rates as
 * longs, as a JSON parser gives them. init runs first so the lookups and rate checks that follow
 * have points to read.
 */
using System;
using System.Collections.Generic;
using GalvaNor;
using GalvaNor.Common;

// Does the game's part: builds the server data as a JSON parser hands it over, then calls each job.
Dictionary<string, object> Point(string id, long type, string label)
{
    // Each point is a map with its id as text, its SDK type and a label.
    return new Dictionary<string, object> { { "point_id", id }, { "ad_sdk_type", type }, { "pos_id", label } };
}

Dictionary<string, object> deployData = new Dictionary<string, object> { { DeployData.INTERFERE, false } };
Dictionary<string, object> adData = new Dictionary<string, object>
{
    { "ad_points", new List<object> { Point("101", AdManager.Banner, "home_banner"), Point("102", AdManager.Interstitial, "level_end"), Point("103", AdManager.RewardVideo, "bonus_video") } }
};
// Rate 100 holds for every type but interstitials, which get 0, so point 101 passes testAdChance
// and point 102 fails.
Dictionary<string, object> policyData = new Dictionary<string, object>
{
    { "default_check_rate", 100L },
    { "rate_list", new List<object> { new Dictionary<string, object> { { "ad_sdk_type", (long)AdManager.Interstitial }, { "default_check_rate", 0L } } } }
};

AdManager ads = AdManager.Instance;
ads.init(deployData, adData, policyData);

// With the tutorial flag on, enterScene is expected to return false and skip its callback; once
// the flag is off, it calls back with the scene name.
ads.setTutorialState(true);
Console.WriteLine("enterScene (tutorial on): " + ads.enterScene("menu", (id, result, message) => Console.WriteLine("enterScene callback: " + result + " " + message)));
ads.setTutorialState(false);
Console.WriteLine("enterScene (tutorial off): " + ads.enterScene("menu", (id, result, message) => Console.WriteLine("enterScene callback: " + result + " " + message)));
Console.WriteLine("onOpenDialog: " + ads.onOpenDialog("shop"));
Console.WriteLine("onCloseDialog: " + ads.onCloseDialog("shop"));
Console.WriteLine("isRewardVideoReady: " + ads.isRewardVideoReady());
Console.WriteLine("showRewardVideoAd: " + ads.showRewardVideoAd((id, result, message) => Console.WriteLine("showRewardVideoAd callback: " + result)));
Console.WriteLine("isAdReady(101): " + ads.isAdReady(101));
// Gives 101, the banner point; Splash has no point here, so its lookup gives -1.
int bannerPoint = ads.getAdPointId(AdManager.Banner);
Console.WriteLine("getAdPointId(Banner): " + bannerPoint);
Console.WriteLine("getAdPointId(Splash): " + ads.getAdPointId(AdManager.Splash));
Console.WriteLine("testAdChance(101, rate 100): " + ads.testAdChance(101));
Console.WriteLine("testAdChance(102, rate 0): " + ads.testAdChance(102));
ads.showAd(bannerPoint, result => Console.WriteLine("showAd(" + bannerPoint + "): " + (AdManager.AdResult)result));
// 999 matches no loaded point.
ads.showAd(999, result => Console.WriteLine("showAd(999): " + (AdManager.AdResult)result));
ads.hideAd(bannerPoint);

ads.addProduct(new AdManager.AdProduct("gems", 10, 1, "Gems"));
Console.WriteLine("getProduct(gems): " + ads.getProduct("gems").name);
ads.clearAllProducts();
Console.WriteLine("getProduct(gems) after clearAllProducts: " + (ads.getProduct("gems") == null ? "null" : "found"));
