using System.Linq;

namespace Infra.Type {
public static class MyString {
    /// <summary>
    /// True when every character is printable ASCII (32 to 126), as the tax authority's files accept.
    /// </summary>
    public static bool IsAsciiReceitaFederal (this string texto) => texto.All(c => c >= 32 && c <= 126);
}
}
