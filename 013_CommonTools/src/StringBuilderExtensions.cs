using System.Text;

/// <summary>
///     Методы для Append-я с пробелом между строками
/// </summary>
public static class StringBuilderExtensions
{
    /// <summary>
    ///     Добавляет к строке пробел
    /// </summary>
    public static StringBuilder AppendWithSpace(this StringBuilder initial, string toAppend)
    {
        initial.Append(toAppend);
        initial.Append(' ');
        return initial;
    }
}
