/// <summary>
/// Formats floats with a "." decimal separator, using a shared NumberFormatInfo that Initialize
/// must create first.
/// </summary>
public static class FloatFormatting {
    private static System.Globalization.NumberFormatInfo format;
    public static void Initialize() {
        format = new System.Globalization.NumberFormatInfo();
        format.NumberDecimalSeparator = ".";
    }
    public static string ToInvariantString(this float value) {
        // If Initialize hasn't run, format is null and the current culture's separator applies.
        return value.ToString(format);
    }
}
