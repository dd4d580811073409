/*
 * xUnit tests that drive the shared AdManager singleton through init, the lock flag, the tutorial
 * state, showing ads and products, and check its answers with NativePlatform as the native side.
 * Deploy and Points build the same boxed dictionaries that server JSON would give, and Points
 * takes id, type and label three at a time. Parallel runs are off for the assembly, since the
 * tests share the singleton and the native tutorial flag, and one of them redirects Console.Out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GalvaNor;
using GalvaNor.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// AdManager keeps its points across tests (init appends), so each test uses its own ids and types.
public class AdManagerTests
{
    private static Dictionary<string, object> Deploy(bool locked)
    {
        return new Dictionary<string, object> { { DeployData.INTERFERE, locked } };
    }

    private static Dictionary<string, object> Points(params object[] idTypeLabel)
    {
        List<object> points = new List<object>();
        // Expects a multiple of three arguments; a leftover one or two would throw
        // IndexOutOfRangeException.
        for (int i = 0; i < idTypeLabel.Length; i += 3)
        {
            points.Add(new Dictionary<string, object> { { "point_id", idTypeLabel[i] }, { "ad_sdk_type", idTypeLabel[i + 1] }, { "pos_id", idTypeLabel[i + 2] } });
        }
        return new Dictionary<string, object> { { "ad_points", points } };
    }

    [Fact]
    public void InitReadsPointsAndCheckRates()
    {
        // Default rate 100, with type 2 overridden to 0.
        Dictionary<string, object> policy = new Dictionary<string, object>
        {
            { "default_check_rate", 100L },
            { "rate_list", new List<object> { new Dictionary<string, object> { { "ad_sdk_type", 2L }, { "default_check_rate", 0L } } } }
        };
        AdManager.Instance.init(Deploy(false), Points("11", 1L, "init_a", "12", 2L, "init_b"), policy);

        Assert.Equal(11, AdManager.Instance.getAdPointId(1));
        Assert.Equal(12, AdManager.Instance.getAdPointId(2));
        // A thousand tries show the rates act as certainties: 100 always passes, 0 never does.
        for (int i = 0; i < 1000; i++)
        {
            Assert.True(AdManager.Instance.testAdChance(11));
            Assert.False(AdManager.Instance.testAdChance(12));
        }
        // A deploy map without the lock key and a null policy must still load the new point.
        AdManager.Instance.init(new Dictionary<string, object>(), Points("13", 7L, "init_c"), null);
        Assert.Equal(13, AdManager.Instance.getAdPointId(7));
    }

    [Fact]
    public void LockAnswersFalseUntilInitUnlocks()
    {
        // Locked deploy data: every call below must answer false or never call back.
        AdManager.Instance.init(Deploy(true), Points("21", 4L, "lock_a"), null);
        bool called = false;

        Assert.False(AdManager.Instance.isAdReady(21));
        Assert.False(AdManager.Instance.testAdChance(21));
        Assert.False(AdManager.Instance.enterScene("scene", (id, result, message) => called = true));
        Assert.False(AdManager.Instance.onOpenDialog("dialog"));
        AdManager.Instance.showAd(21, result => called = true);
        Assert.False(called);

        // Null points and policy with an unlocked deploy only lift the lock; point 21 stays
        // loaded.
        AdManager.Instance.init(Deploy(false), null, null);
        Assert.True(AdManager.Instance.isAdReady(21));
    }

    [Fact]
    public void ProductsAreAddedFoundAndCleared()
    {
        // getProduct finds a product by its first constructor argument and gives null for an
        // unknown one.
        AdManager.Instance.addProduct(new AdManager.AdProduct("p1", 1, 10, "one"));
        AdManager.Instance.addProduct(new AdManager.AdProduct("p2", 2, 20, "two"));

        Assert.Equal("two", AdManager.Instance.getProduct("p2").name);
        Assert.Null(AdManager.Instance.getProduct("none"));
        AdManager.Instance.clearAllProducts();
        Assert.Null(AdManager.Instance.getProduct("p1"));
    }

    [Fact]
    public void TutorialStateStopsSceneAds()
    {
        // Unlocks first, since test order is not fixed and an earlier test may have left the lock
        // set.
        AdManager.Instance.init(Deploy(false), null, null);
        int seen = -1;
        string scene = null;

        // With the tutorial on, the callback must not run, so seen keeps -1.
        AdManager.Instance.setTutorialState(true);
        Assert.False(AdManager.Instance.enterScene("town", (id, result, message) => seen = result));
        Assert.Equal(-1, seen);

        AdManager.Instance.setTutorialState(false);
        Assert.True(AdManager.Instance.enterScene("town", (id, result, message) => { seen = result; scene = message; }));
        // 1 and 3 are the result codes the native side reports for AdResult.Show and
        // AdResult.Reward.
        Assert.Equal(1, seen);
        Assert.Equal("town", scene);
        // The callback runs before the call returns, so seen is already set when checked.
        AdManager.Instance.showRewardVideoAd((id, result, message) => seen = result);
        Assert.Equal(3, seen);
    }

    [Fact]
    public void ShowAdCountsLoadsPerLabel()
    {
        AdManager.Instance.init(Deploy(false), Points("31", 5L, "stat_label"), null);
        // Console.Out is swapped for a StringWriter to capture what showAd prints, and restored in
        // finally even if an assertion fails.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            AdManager.Instance.showAd(31, result => { });
            // Two shows on one point must print its label with load counts 1, then 2.
            AdManager.Instance.showAd(31, result => { });
            string shown = output.ToString();
            // Cleared so that only the output for the unknown id remains to be checked.
            output.GetStringBuilder().Clear();
            AdManager.Instance.showAd(998, result => { });

            // [\s\S]* spans the line breaks between the two printed lines.
            Assert.Matches("stat_label load_count=1[\\s\\S]*stat_label load_count=2", shown);
            Assert.DoesNotContain("load_count", output.ToString());
        }
        finally
        {
            Console.SetOut(console);
        }
    }

    [Fact]
    public void ShowAdReachesThePointIdOfItsType()
    {
        AdManager.Instance.init(Deploy(false), Points("41", 6L, "slip_a"), null);
        int seen = -1;

        // The id looked up for type 6 must reach point 41 and report Show (1).
        AdManager.Instance.showAd(AdManager.Instance.getAdPointId(6), result => seen = result);
        Assert.Equal(1, seen);
        // An unknown type gives -1, and an unknown point fails the chance test.
        Assert.Equal(-1, AdManager.Instance.getAdPointId(99));
        Assert.False(AdManager.Instance.testAdChance(997));
        // A null callback must not throw.
        AdManager.Instance.showAd(41, null);
    }
}
