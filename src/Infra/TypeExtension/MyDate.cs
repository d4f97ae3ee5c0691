using System;
using System.Globalization;

namespace Infra.TypeExtension {
public static class MyDate {
    public static DateTime Min (DateTime data1, DateTime data2) => data1 < data2 ? data1 : data2;
    /// <summary>
    /// Reads a typed date as dd/MM/yyyy, or as bare digits ddMMyyyy. Null, empty or invalid gives
    /// DateTime.MinValue, which means unset.
    /// </summary>
    public static DateTime FormatAndParse (this string texto) =>
        DateTime.TryParseExact(texto?.Trim(), new[] { "dd/MM/yyyy", "ddMMyyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data) ? data : DateTime.MinValue;
}
}
