namespace Origin.Client.Core.Http;

internal static class Utils
{
    /// <summary>
    /// Joins URI parts with exactly one slash between each, e.g. ("https://a/", "/b") gives "https://a/b".
    /// </summary>
    public static string CombineUriParts(params string[] uriParts)
        => string.Join("/", uriParts.Where(p => !string.IsNullOrEmpty(p)).Select((p, i) => i == 0 ? p.TrimEnd('/') : p.Trim('/')));
}
