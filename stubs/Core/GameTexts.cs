// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: game texts by id from an in-memory table, and key hyperlink texts.
using System.Collections.Generic;
using System.Xml.Linq;
using TaleWorlds.Localization;

namespace TaleWorlds.Core;

public static partial class GameTexts
{
    private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>();

    public static void SetText(string id, string text, string variation = null) => Texts[Key(id, variation)] = text;

    // Host side: a module's GameText file, <base><strings><string id="..." text="..."/></strings></base>.
    public static void LoadFile(string path)
    {
        foreach (XElement element in XDocument.Load(path).Descendants("string"))
        {
            SetText((string)element.Attribute("id"), (string)element.Attribute("text"));
        }
    }

    public static TextObject FindText(string id, string variation = null)
    {
        if (id != null && Texts.TryGetValue(Key(id, variation), out string text))
        {
            return new TextObject(text);
        }
        return new TextObject(variation == null
            ? $"ERROR: Text with id {id} doesn't exist!"
            : $"ERROR: Text with id {id} and variation {variation} doesn't exist!");
    }

    private static string Key(string id, string variation) => variation == null ? id : id + "." + variation;
}

public static partial class HyperlinkTexts
{
    public static string GetKeyHyperlinkText(string keyId) => $"[{keyId}]";
}
