// Stand-in for the hidden string table, which is not part of this code: each id answers with its
// own decimal text, nothing is decoded.
internal static class TamperGuard
{
    public static string bc(int id)
    {
        return id.ToString();
    }
}
