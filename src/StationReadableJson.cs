using System.Text;
namespace WaterRocketGroundStation
{
    /// <summary>Indents one-line JSON for a person to edit; the inside of strings is copied as it is.</summary>
    internal static class StationReadableJson
    {
        internal static string Format(string json)
        {
            var sb = new StringBuilder(); int depth = 0; bool inString = false;
            for (int i = 0; i < json.Length; i++)
            {
                char c = json[i];
                if (inString)
                {
                    // An escape copies the next character too, so \" never ends the string.
                    sb.Append(c);
                    if (c == '\\' && i + 1 < json.Length) sb.Append(json[++i]);
                    else if (c == '"') inString = false;
                    continue;
                }
                switch (c)
                {
                    case '"': inString = true; sb.Append(c); break;
                    case '{': case '[':
                        sb.Append(c);
                        // An empty object or array stays on one line.
                        if (i + 1 < json.Length && (json[i + 1] == '}' || json[i + 1] == ']')) sb.Append(json[++i]);
                        else NewLine(sb, ++depth);
                        break;
                    case '}': case ']': NewLine(sb, --depth); sb.Append(c); break;
                    case ',': sb.Append(c); NewLine(sb, depth); break;
                    case ':': sb.Append(": "); break;
                    default: if (!char.IsWhiteSpace(c)) sb.Append(c); break;
                }
            }
            return sb.ToString();
        }
        static void NewLine(StringBuilder sb, int depth) { sb.AppendLine(); sb.Append(' ', depth * 2); }
    }
}
