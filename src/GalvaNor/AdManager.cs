/*
 * Holds the ad point settings and the reward products, and passes most ad calls on to
 * PlatformManager unless a lock flag is set. init reads the lock flag from deploy data, builds the
 * ad point list from ad data, and registers each point label with StatisticsManager. It then
 * replaces every point's show chance with the policy rates. testAdChance and showAd only find
 * points after init has loaded them. While _isLocked is true, the gated methods return false or do
 * nothing; setTutorialState and hideAd are not gated. Products are a separate list that is only
 * added to, cleared and searched by id.
 */
using System;
using System.Collections.Generic;
using GalvaNor;
using GalvaNor.Common;

namespace GalvaNor
{
    public class AdManager
    {
        /// <summary>
        /// 广告sdk类型，服务端记录的，不可修改
        /// </summary>
        public const int InvalidType = 0;
        public const int Banner = 1;
        public const int Interstitial = 2;
        public const int RewardVideo = 3;

        public const int Native = 4;

        public const int FullScreenVideo = 5;

        public const int NativeBanner = 6;
        public const int NativeInterstitial = 7;
        public const int Splash = 8;
        public const int NativeFloat = 9;

        public class AdProduct
        {
            /// <summary>
            /// 物品id
            /// </summary>
            public string id;
            /// <summary>
            /// 物品名称
            /// </summary>
            public string name;
            /// <summary>
            /// 物品数量
            /// </summary>
            public int amount;
            /// <summary>
            /// 物品价格
            /// </summary>
            public int priceCount;
            /// <summary>
            /// 视频观看次数
            /// </summary>
            public int viewCount;

            public AdProduct(string _id, int _amount, int _price, string _name)
            {
                this.id = _id;
                this.amount = _amount;
                this.priceCount = _price;
                this.name = _name;

                // viewCount always starts at zero because the constructor takes no value for it.
                this.viewCount = 0;
            }
        }

        /// <summary>
        /// 由于不同的接口方式区别，仅对外部了解一些常见的广告结果类型。
        /// </summary>
        public enum AdResult
        {
            /// <summary>
            /// 广告失败
            /// </summary>
            Fail = 0,
            /// <summary>
            /// 广告显示
            /// </summary>
            Show = 1,
            /// <summary>
            /// 广告点击
            /// </summary>
            Click = 2,
            /// <summary>
            /// 奖励
            /// </summary>
            Reward = 3,
            /// <summary>
            /// 广告关闭
            /// </summary>
            Close = 4
        }

        /// <summary>
        /// One configured ad point. PointKey holds the point id as text and is matched against int
        /// ids after ToString. Chance is the percentage that testAdChance checks.
        /// </summary>
        private sealed class AdPointInfo
        {
            public string PointKey;
            public int AdType;
            public string Label;
            public int Chance;
        }

        /// <summary>
        /// Created on the first read of Instance and reused after that, so init data set on it
        /// stays for the life of the process.
        /// </summary>
        private static AdManager _instance;

        public static AdManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AdManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Filled only through addProduct; getProduct scans it in insertion order.
        /// </summary>
        private List<AdProduct> adProductList = new List<AdProduct>();

        /// <summary>
        /// Filled by init and searched linearly by getLocalAdPoint and getAdPointId.
        /// </summary>
        private List<AdPointInfo> mAdPoints = new List<AdPointInfo>();

        /// <summary>
        /// When true, the gated methods short-circuit before reaching PlatformManager; it stays
        /// false unless deploy data sets it.
        /// </summary>
        private bool _isLocked = false;

        /// <summary>
        /// Returns the first point whose key equals pointId.ToString(), or null. For example, 7
        /// matches the key "7" but not "07".
        /// </summary>
        private AdPointInfo getLocalAdPoint(int pointId)
        {
            string key = pointId.ToString();
            foreach (AdPointInfo p in mAdPoints)
            {
                if (p.PointKey == key)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// 初始化广告接口
        /// </summary>
        public void init(Dictionary<string, object> deployData, Dictionary<string,object> adData, Dictionary<string,object> policyData)
        {

            // A null deployData leaves _isLocked at its current value, false on the first call.
            if(deployData!=null)
            {
                // An absent key leaves loaded null, so it reaches the error log like a non-bool value.
                object loaded;
                deployData.TryGetValue(DeployData.INTERFERE, out loaded);
                // The is-bool test already rejects null, so only a real bool changes the lock.
                if(loaded!=null && loaded is bool)
                {
                    _isLocked=(bool)loaded;
                    MyDebug.Log("初始化广告接口 干涉 _isLocked="+_isLocked);
                }
                else
                {
                    MyDebug.LogError("初始化广告接口 干涉 Error="+loaded);
                }
            }
            else
            {
                MyDebug.LogError("初始化广告接口 deployData is null");
            }

            // 获取ad 数据
            if(adData!=null)
            {
                // If ad_points holds something other than a List<object>, points is null and no
                // point is loaded.
                List<object> points = adData["ad_points"] as List<object>;
                if(points!=null)
                {
                    foreach (object val in points)
                    {
                        Dictionary<string, object> d = val as Dictionary<string,object>;
                        if (d != null)
                        {
                            // Each entry has its own try, so a malformed entry is logged and
                            // skipped while the others still load. A malformed entry is one with a
                            // missing key or a value of another boxed type.
                            try
                            {
                                AdPointInfo point = new AdPointInfo();
                                point.PointKey = (string)d["point_id"];
                                // The boxed value must be a long. It is unboxed as long and then
                                // narrowed, because unboxing a boxed long straight to int throws
                                // InvalidCastException.
                                point.AdType = (int)(long)d["ad_sdk_type"];
                                point.Label = (string)d["pos_id"];
                                // 100 makes testAdChance always pass until policy data gives a
                                // lower rate.
                                point.Chance = 100;
                                // Points are appended, so a second init call adds duplicates, and
                                // lookups keep returning the earlier entry.
                                mAdPoints.Add(point);
                                // Registering the label here lets showAd's addCount find an entry;
                                // a label that is never registered is not counted.
                                StatisticsManager.Instance.register(point.AdType, point.Label);
                                MyDebug.Log("初始化广告 adPoint.pos_id="+point.PointKey+" | adPoint.ad_sdk_type="+point.AdType+" | adPoint.pos_id="+point.Label+" | ");
                            }
                            catch(Exception e)
                            {
                                MyDebug.LogError("adDateList Exception="+e.ToString());
                            }
                        }
                    }
                }
            }

            if (policyData != null)
            {
                // One try covers all policy reading. If default_check_rate fails, every chance
                // stays 100. If rate_list fails partway, the rates applied before the failure
                // remain.
                try
                {
                    int defaultCheckRate = (int)(long)policyData["default_check_rate"];
                    MyDebug.Log("获取广告检查概率="+defaultCheckRate);
                    
                    foreach (AdPointInfo p in mAdPoints)
                    {
                        // The default is applied first so the per-type rates below override it.
                        // Example: default 50 and a rate_list entry of type 3 with 80 leave type-3
                        // points at 80 and all others at 50.
                        p.Chance = defaultCheckRate;
                    }

                    List<object> rates=policyData["rate_list"] as List<object>;
                    if (rates != null)
                    {
                        foreach (object val in rates)
                        {
                            Dictionary<string, object> d = val as Dictionary<string,object>;
                            if (d != null)
                            {
                                int adType=(int)(long)d["ad_sdk_type"];
                                int checkRate=(int)(long)d["default_check_rate"];
                                // Every point whose AdType matches gets the per-type rate.
                                for(int i=0;i<mAdPoints.Count;i++)
                                {
                                    AdPointInfo p=mAdPoints[i];
                                    if (p.AdType == adType)
                                    {
                                        p.Chance = checkRate;
                                        // The log shows the list index i, not the PointKey.
                                        MyDebug.Log("广告检查概率="+checkRate+"|pointId="+i);
                                    }
                                }
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    MyDebug.LogError("广告检查概率获取Exception="+e.ToString());
                }
            }

        }

        /// <summary>
        /// 设置是否教程中
        /// </summary>
        /// <param name="enabled"></param>
        public void setTutorialState(bool enabled)
        {
            MyDebug.Log("设置是否教程中="+enabled);
            // This call ignores _isLocked and always reaches the platform.
            PlatformManager.Instance.setTutorialState(enabled);
        }

        /// <summary>
        /// 场景接口
        /// </summary>
        /// <param name="name"></param>
        /// <param name="callback"></param>
        public bool enterScene(string name, Common.Interface.AdCallbackDelegate callback)
        {
            // When locked, the platform is never called and the caller gets false.
            return _isLocked?false:PlatformManager.Instance.enterScene(name, callback);
        }

        public bool onOpenDialog(string name) 
        {
            return _isLocked?false:PlatformManager.Instance.onOpenDialog(name);
        }

        public bool onCloseDialog(string name)
        {
            return _isLocked?false:PlatformManager.Instance.onCloseDialog(name);
        }

        public bool showRewardVideoAd(Common.Interface.AdCallbackDelegate callback)
        {
            return _isLocked?false:PlatformManager.Instance.showRewardVideoAd(callback);
        }

        public bool isRewardVideoReady()
        {
            return _isLocked?false:PlatformManager.Instance.isRewardVideoReady();
        }

        public bool isAdReady(int adPoint) 
        {
            return _isLocked?false:PlatformManager.Instance.isAdReady(adPoint);
        }

        /// <summary>
        /// 获取广告点的主键
        /// </summary>
        /// <param name="adType"></param>
        /// <returns></returns>
        public int getAdPointId(int adType)
        {
            // Returns the PointKey of the first point of this type as an int; -1 when none matches.
            for (int i = 0; i < mAdPoints.Count; i++)
            {
                if (adType == mAdPoints[i].AdType)
                {
                    // int.Parse throws FormatException if the matching PointKey is not a number.
                    return int.Parse(mAdPoints[i].PointKey);
                }
            }
            return -1;
        }

        public bool testAdChance(int adPoint)
        {
            if (_isLocked)
            {
                return false;
            }

            // An unknown point id is logged and counts as a failed test instead of throwing.
            AdPointInfo point = getLocalAdPoint(adPoint);
            if (point == null)
            {
                MyDebug.LogError("广告展示无法找到拉取数据pointId="+adPoint+"，展示无效");
                return false;
            }
            System.Random random = new System.Random();
            // Random.Next(0, 100) yields 0..99 and the test is strict, so Chance is a percentage:
            // Chance 0 never passes and Chance 100 always does. Example: Chance 30 passes on draws
            // 0..29, 30 of 100.
            return point.Chance > random.Next(0, 100);
        }

        /// <summary>
        /// When locked, it returns without invoking callback, so a caller waiting on the callback
        /// gets nothing.
        /// </summary>
        public void showAd(int adPoint, Action<int> callback)
        {
            if (_isLocked)
            {
                return;
            }

            AdPointInfo point = getLocalAdPoint(adPoint);

            if(point==null)
            {
                MyDebug.LogError("广告展示无法找到拉取数据pointId="+adPoint+"，展示无效");
                // An unknown point reports AdResult.Fail as its int value 0 through the callback.
                if(callback!=null)
                {
                    callback((int)AdResult.Fail);
                }
            }
            else
            {
                MyDebug.Log("广告展示pointId="+adPoint);
                // load_count goes up before the platform call, whatever the platform then reports.
                StatisticsManager.Instance.addCount(point.Label, StatisticsManager.StatType.load_count, 1);
                // The platform result is passed straight to the caller.
                PlatformManager.Instance.showAd(adPoint, (int activityId, int viewResult, string message) =>
                {
                    if(callback!=null)
                    {
                        callback(viewResult);
                    }
                });
            }
        }

        /// <summary>
        /// Not gated by _isLocked, so hiding works even when showing is blocked.
        /// </summary>
        public void hideAd(int adPoint)
        {
            PlatformManager.Instance.hideAd(adPoint);
        }

        /// <summary>
        /// Duplicates are not checked; getProduct returns the earliest product with a given id.
        /// </summary>
        public void addProduct(AdProduct product)
        {
            adProductList.Add(product);
        }

        public void clearAllProducts()
        {
            adProductList.Clear();
        }

        /// <summary>
        /// Ids are compared with ordinal string equality; null is returned when none matches.
        /// </summary>
        public AdProduct getProduct(string product_id)
        {
            foreach (AdProduct p in adProductList)
            {
                if (p.id == product_id)
                {
                    return p;
                }
            }
            return null;
        }
    }
}
