/*
 * Parses KeyValues text with a stack of open blocks, with the root at the bottom, and one pending
 * key. The next word after a key becomes its value in the top block's Data. A brace after a key
 * instead makes a child block under that key in SubData and pushes it. For example, "a" { "b" "c"
 * } gives root.SubData["a"].Data["b"] = "c". Errors name the 1-based line.
 */
using SourceUtils.Data;

namespace SourceUtils.Serializer;

/// <summary>
/// Reads Valve KeyValues text: quoted or bare keys and values, "{ ... }" blocks and "//" comments.
/// </summary>
public static class VdfSerializer
{
    /// <summary>
    /// Returns a root whose SubData holds the text's top-level blocks.
    /// </summary>
    public static VdfData Deserialize(string text)
    {
        var root = new VdfData();
        var open = new Stack<VdfData>();
        open.Push(root);
        // The pending key survives line ends, so a key and its value or brace may sit on separate
        // lines.
        string? key = null;
        int lineNumber = 0;
        // Only '\n' splits lines; a trailing '\r' from CRLF text is skipped as whitespace.
        foreach (var line in text.Split('\n'))
        {
            lineNumber++;
            int i = 0;
            while (i < line.Length)
            {
                char c = line[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '/' && i + 1 < line.Length && line[i + 1] == '/')
                {
                    // Only a // that starts a token is a comment; inside a quoted or bare word it
                    // stays as text.
                    break;
                }
                else if (c == '{')
                {
                    if (key == null)
                    {
                        throw Error(ExceptionMessages.NoHeaderSubData, lineNumber);
                    }
                    var block = new VdfData();
                    open.Peek().SubData[key] = block;
                    open.Push(block);
                    key = null;
                    i++;
                }
                else if (c == '}')
                {
                    if (key != null)
                    {
                        throw Error(ExceptionMessages.UnusedHeader, lineNumber);
                    }
                    // A single open block is the root alone, so this brace closes nothing.
                    if (open.Count == 1)
                    {
                        throw Error(ExceptionMessages.InvalidBracket, lineNumber);
                    }
                    open.Pop();
                    i++;
                }
                else
                {
                    string word;
                    if (c == '"')
                    {
                        // There are no escapes: a quoted word ends at the next quote on its line
                        // and cannot span lines.
                        int end = line.IndexOf('"', i + 1);
                        if (end < 0)
                        {
                            throw Error(ExceptionMessages.InvalidQuotationEnd, lineNumber);
                        }
                        word = line[(i + 1)..end];
                        i = end + 1;
                    }
                    else
                    {
                        int start = i;
                        // A bare word stops at whitespace, a quote or a brace. A quote right after
                        // it, as in ab"c, fails, while a brace ends it, so key{ opens a block.
                        while (i < line.Length && !char.IsWhiteSpace(line[i]) && line[i] is not ('"' or '{' or '}'))
                        {
                            i++;
                        }
                        if (i < line.Length && line[i] == '"')
                        {
                            throw Error(ExceptionMessages.InvalidCharacter, lineNumber);
                        }
                        word = line[start..i];
                    }

                    if (key == null)
                    {
                        key = word;
                    }
                    else
                    {
                        open.Peek().Data[key] = word;
                        key = null;
                    }
                }
            }
        }

        // A leftover key or an open block is reported at the last line's number.
        if (key != null)
        {
            throw Error(ExceptionMessages.UnusedHeader, lineNumber);
        }
        if (open.Count > 1)
        {
            throw Error(ExceptionMessages.InvalidBracket, lineNumber);
        }
        return root;
    }

    private static VdfSerializerException Error(string message, int lineNumber) =>
        new(string.Format(message, lineNumber));
}
