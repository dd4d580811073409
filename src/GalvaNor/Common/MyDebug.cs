/*
 * Sends plain and error messages to Unity's debug log, one call each.
 */
namespace GalvaNor.Common
{
    public static class MyDebug
    {
        public static void Log(string message)
        {
            UnityEngine.Debug.Log(message);
        }

        public static void LogError(string message)
        {
            UnityEngine.Debug.LogError(message);
        }
    }
}
