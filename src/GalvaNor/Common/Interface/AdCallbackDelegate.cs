/*
 * Callback signature for ad results: activity id, result code, message.
 */
namespace GalvaNor.Common.Interface
{
    public delegate void AdCallbackDelegate(int activityId, int result, string message);
}
