/// <summary>
/// Null-tolerant emptiness checks, a Format shortcut, and Substring variants that clip to the
/// string instead of throwing.
/// </summary>
public static class StringExtensions
{

    public static bool IsEmpty(this string stringValue)
    {
        return string.IsNullOrEmpty(stringValue); 
    }
    
    public static bool IsNotEmpty(this string stringValue)
    {
        return !string.IsNullOrEmpty(stringValue);
    }

    public static string ToFormat(this string stringFormat, params object[] args)
    {
        return string.Format(stringFormat,args);
    }
    /// <summary>
    /// When the range runs past the end, returns the tail from startIndex, or an empty string if
    /// startIndex is at or beyond the length; "abc".SafeSubstring(1,5) gives "bc".
    /// </summary>
    public static string SafeSubstring(this string input, int startIndex,int length)
    {
        if (input.Length < startIndex + length)
            return input.Length > startIndex ? input.Substring(startIndex) : string.Empty;

        return input.Substring(startIndex, length);
    }
    public static string SafeSubstring(this string input, int startIndex)
    {

        return input.Length > startIndex ? input.Substring(startIndex) : string.Empty;


    }
}
