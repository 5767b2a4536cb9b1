// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: TextObject with {VARIABLE} substitution and MBTextManager's global variables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace TaleWorlds.Localization;

public partial class TextObject
{
    private readonly string _value;
    private readonly Dictionary<string, object> _attributes = new Dictionary<string, object>();

    public TextObject(string value = "", Dictionary<string, object> attributes = null)
    {
        _value = value ?? string.Empty;
        if (attributes != null)
        {
            foreach (KeyValuePair<string, object> attribute in attributes)
                _attributes[attribute.Key] = attribute.Value;
        }
    }

    public static TextObject Empty { get; } = new TextObject(string.Empty);

    // As in the game, a string variable is a text of its own, so its "{=id}" marker is dropped too.
    public TextObject SetTextVariable(string tag, string variable)
    {
        _attributes[tag] = new TextObject(variable);
        return this;
    }

    public TextObject SetTextVariable(string tag, TextObject variable)
    {
        _attributes[tag] = variable;
        return this;
    }

    public TextObject SetTextVariable(string tag, int variable)
    {
        _attributes[tag] = variable;
        return this;
    }

    public TextObject CopyTextObject() => new TextObject(_value, _attributes);

    public override string ToString() => Render(0);

    // Drops every "{=id}" marker and replaces each {NAME} with this text's variable of that name, else MBTextManager's
    // global one; a name with no value stays as written.
    private string Render(int depth)
    {
        StringBuilder result = new StringBuilder();
        int i = 0;
        while (i < _value.Length)
        {
            int close = _value[i] == '{' ? _value.IndexOf('}', i + 1) : -1;
            if (close < 0)
            {
                result.Append(_value[i++]);
                continue;
            }
            // Dropping a {=id} marker here keeps the default text. The game instead looks that id
            // up in the active language's strings and shows the translation when there is one.
            string token = _value.Substring(i + 1, close - i - 1);
            // A token with characters other than letters, digits, '_' or '.' is copied out as
            // written, braces included. So the game's conditional markup, such as {?NAME}, is left
            // unevaluated in this stub, while the game's text processor resolves it.
            if (IsVariableName(token) && TryGetVariable(token, out object variable))
                result.Append(Format(variable, depth));
            else if (!token.StartsWith("="))
                result.Append(_value, i, close - i + 1);
            i = close + 1;
        }
        return result.ToString();
    }

    private bool TryGetVariable(string name, out object variable) =>
        _attributes.TryGetValue(name, out variable) || MBTextManager.GlobalVariables.TryGetValue(name, out variable);

    private static string Format(object variable, int depth) => variable switch
    {
        null => string.Empty,
        TextObject text => depth < 16 ? text.Render(depth + 1) : string.Empty,
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        _ => variable.ToString(),
    };

    private static bool IsVariableName(string token)
    {
        if (token.Length == 0)
            return false;
        foreach (char c in token)
        {
            if (!char.IsLetterOrDigit(c) && c != '_' && c != '.')
                return false;
        }
        return true;
    }
}

public partial class MBTextManager
{
    public static Dictionary<string, object> GlobalVariables { get; } = new Dictionary<string, object>();

    public static void SetTextVariable(string variableName, string content, bool sendClients = false) => GlobalVariables[variableName] = new TextObject(content);
    public static void SetTextVariable(string variableName, TextObject content, bool sendClients = false) => GlobalVariables[variableName] = content;
    public static void SetTextVariable(string variableName, int content, bool sendClients = false) => GlobalVariables[variableName] = content;
}
