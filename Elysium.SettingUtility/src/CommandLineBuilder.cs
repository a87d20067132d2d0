using System.Linq;
using System.Text.RegularExpressions;

namespace Elysium.SettingUtility;

/// <summary>
/// Each argument is wrapped in quotes so spaces survive; an empty argument becomes "" rather than
/// vanishing.
/// </summary>
public static class CommandLineBuilder
{
    public static string Build(string[] args)
    {
        return string.Join(" ",
            args.Select(arg => $"\"{Escape(arg)}\""));
    }

    private static string Escape(string arg)
    {
        // Backslashes are doubled where they precede a quote or the closing quote.
        string escaped = Regex.Replace(arg, "(\\\\*)\"", m => m.Groups[1].Value + m.Groups[1].Value + "\\\"");
        // Trailing backslashes are doubled so the closing quote added by Build is not escaped;
        // e.g. a\ becomes "a\\".
        return Regex.Replace(escaped, "(\\\\+)$", m => m.Groups[1].Value + m.Groups[1].Value);
    }
}
