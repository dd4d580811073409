using System;
internal static class SpareHelperB
{
    /// <summary>
    /// Base64 text of the given bytes.
    /// </summary>
    public static string ar(byte[] data)
    {
        return Convert.ToBase64String(data);
    }
}
