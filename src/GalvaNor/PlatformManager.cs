/*
 * A lazily created singleton passes each tutorial, scene, dialog, ad and network call straight to
 * NativePlatform and returns its answer unchanged. Results of showing ads arrive only when the
 * native side invokes the callback it was given. A nested helper computes an HMAC-SHA1 over UTF-8
 * text with a UTF-8 key.
 */
using System.Security.Cryptography;
using System.Text;
using GalvaNor.Common.Interface;

namespace GalvaNor
{
    /// <summary>
    /// Bridge to the device's native side: its ad SDK and its network state.
    /// </summary>
    public class PlatformManager
    {
        private static PlatformManager _instance;

        public static PlatformManager Instance
        {
            get
            {
                // Built on first use; later reads return that same instance.
                if (_instance == null)
                {
                    _instance = new PlatformManager();
                }
                return _instance;
            }
        }

        public static class Crypto
        {
            /// <summary>
            /// Gives the raw 20-byte digest, not text; any Base64 or hex form is up to the caller.
            /// </summary>
            public static byte[] hmacSHA1(string text, string key)
            {
                // The using block disposes the HMAC object after the single hash.
                using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(key)))
                {
                    return hmac.ComputeHash(Encoding.UTF8.GetBytes(text));
                }
            }
        }

        /// <summary>
        /// Only forwards the flag; whether scenes, dialogs and ads then refuse is decided on the
        /// native side.
        /// </summary>
        public void setTutorialState(bool enabled)
        {
            NativePlatform.setTutorialState(enabled);
        }

        public bool enterScene(string name, AdCallbackDelegate callback)
        {
            return NativePlatform.enterScene(name, callback);
        }

        public bool onOpenDialog(string name)
        {
            return NativePlatform.onOpenDialog(name);
        }

        public bool onCloseDialog(string name)
        {
            return NativePlatform.onCloseDialog(name);
        }

        public bool showRewardVideoAd(AdCallbackDelegate callback)
        {
            return NativePlatform.showRewardVideoAd(callback);
        }

        public bool isRewardVideoReady()
        {
            return NativePlatform.isRewardVideoReady();
        }

        public bool isAdReady(int adPoint)
        {
            return NativePlatform.isAdReady(adPoint);
        }

        /// <summary>
        /// Returns nothing; the outcome comes only through the callback.
        /// </summary>
        public void showAd(int adPoint, AdCallbackDelegate callback)
        {
            NativePlatform.showAd(adPoint, callback);
        }

        public void hideAd(int adPoint)
        {
            NativePlatform.hideAd(adPoint);
        }

        public bool isNetworkConnected()
        {
            return NativePlatform.isNetworkConnected();
        }
    }
}
