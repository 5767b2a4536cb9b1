// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: saving and loading a campaign. A save keeps what the
// behaviours' SyncData hand over, and of objects only the [SaveableField]/[SaveableProperty] members of the types the
// SaveableTypeDefiners declare (by save id), containers, values, game objects by StringId and the game's own value
// types whole. A load builds new objects from that XML (without running the saved classes' constructors).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.SaveSystem;

public class SaveDataStore : IDataStore
{
    private readonly Dictionary<Type, int> _classIds = AppDomain.CurrentDomain.GetAssemblies()
        .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(n => n.Name == typeof(SaveableTypeDefiner).Assembly.GetName().Name))
        .SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(SaveableTypeDefiner)) && !t.IsAbstract)
        .Select(t => (SaveableTypeDefiner)Activator.CreateInstance(t)).SelectMany(d => { d.DefineTypes(); return d.ClassDefinitions; })
        .ToDictionary(c => c.Type, c => c.Id);
    private readonly List<object> _objects = new List<object>();
    private readonly bool _isLoading;
    private XElement _current;

    private SaveDataStore(bool isLoading) => _isLoading = isLoading;

    public static XElement Save(Campaign campaign)
    {
        var store = new SaveDataStore(false);
        var save = new XElement("Save");
        foreach (CampaignBehaviorBase behavior in campaign.CampaignBehaviors)
        {
            save.Add(store._current = new XElement("Behavior", new XAttribute("type", behavior.GetType().FullName)));
            behavior.SyncData(store);
        }
        return save;
    }

    public static void Load(XElement save, Campaign campaign)
    {
        var store = new SaveDataStore(true);
        foreach (CampaignBehaviorBase behavior in campaign.CampaignBehaviors)
        {
            store._current = save.Elements("Behavior").FirstOrDefault(e => (string)e.Attribute("type") == behavior.GetType().FullName) ?? new XElement("Behavior");
            behavior.SyncData(store);
        }
    }

    public bool SyncData<T>(string key, ref T data)
    {
        if (!_isLoading)
        {
            _current.Add(Write(new XElement("Data", new XAttribute("key", key)), data));
            return true;
        }
        XElement element = _current.Elements("Data").FirstOrDefault(e => (string)e.Attribute("key") == key);
        if (element != null)
            data = (T)Read(element);
        return element != null;
    }

    // The members kept of a type: the saveable ones of a declared type, or every field of a game value type, each under
    // its declaring type's save id (or name) and its local save id (or field name).
    private IEnumerable<(string Key, MemberInfo Member)> Members(Type type, bool saveable)
    {
        for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
        {
            string owner = _classIds.TryGetValue(t, out int id) ? id.ToString() : t.Name;
            foreach (MemberInfo m in t.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                string local = !saveable ? (m as FieldInfo)?.Name
                    : (m.GetCustomAttribute<SaveableFieldAttribute>()?.LocalSaveId ?? m.GetCustomAttribute<SaveablePropertyAttribute>()?.LocalSaveId)?.ToString();
                if (local != null)
                    yield return (owner + "." + local, m);
            }
        }
    }

    private XElement Write(XElement e, object value)
    {
        if (value == null)
            return e;
        Type type = value.GetType();
        int index = _objects.FindIndex(o => ReferenceEquals(o, value));
        if (index >= 0)
        {
            e.Add(new XAttribute("ref", index));
            return e;
        }
        if (value is MBObjectBase || value is string || type.IsPrimitive || type.IsEnum)
        {
            e.Add(new XAttribute("type", type.AssemblyQualifiedName), value is MBObjectBase gameObject ? new XAttribute("object", gameObject.StringId)
                : (object)Convert.ToString(value, CultureInfo.InvariantCulture));
            return e;
        }
        if (!type.IsValueType)
            _objects.Add(value);
        bool isDeclared = _classIds.TryGetValue(type, out int id);
        e.Add(isDeclared ? new XAttribute("id", id) : new XAttribute("type", type.AssemblyQualifiedName));
        if (value is IDictionary dictionary)
            e.Add(dictionary.Keys.Cast<object>().Select(k => new XElement("Entry", Write(new XElement("Key"), k), Write(new XElement("Value"), dictionary[k]))));
        else if (value is IList list)
            e.Add(list.Cast<object>().Select(item => Write(new XElement("Item"), item)));
        else if (isDeclared || type.Assembly == typeof(MBObjectBase).Assembly)
            e.Add(Members(type, isDeclared).Select(m => Write(new XElement("Member", new XAttribute("key", m.Key)),
                m.Member is FieldInfo f ? f.GetValue(value) : ((PropertyInfo)m.Member).GetValue(value))));
        else
            throw new InvalidOperationException($"No SaveableTypeDefiner declares {type} (cannot save it).");
        return e;
    }

    private object Read(XElement e)
    {
        if (e.Attribute("ref") is XAttribute reference)
            return _objects[(int)reference];
        bool isDeclared = e.Attribute("id") != null;
        Type type = isDeclared ? _classIds.First(c => c.Value == (int)e.Attribute("id")).Key : e.Attribute("type") is XAttribute t ? Type.GetType((string)t, true) : null;
        if (type == null)
            return null;
        if (e.Attribute("object") is XAttribute stringId)
            return MBObjectManager.Instance.Objects.LastOrDefault(o => type.IsInstanceOfType(o) && o.StringId == (string)stringId);
        if (type == typeof(string))
            return e.Value;
        if (type.IsEnum)
            return Enum.Parse(type, e.Value);
        if (type.IsPrimitive)
            return Convert.ChangeType(e.Value, type, CultureInfo.InvariantCulture);
        bool isContainer = typeof(IList).IsAssignableFrom(type) || typeof(IDictionary).IsAssignableFrom(type);
        object value = isContainer ? Activator.CreateInstance(type) : FormatterServices.GetUninitializedObject(type);
        if (!type.IsValueType)
            _objects.Add(value);
        if (value is IDictionary dictionary)
            e.Elements("Entry").ToList().ForEach(entry => dictionary.Add(Read(entry.Element("Key")), Read(entry.Element("Value"))));
        else if (value is IList list)
            e.Elements("Item").ToList().ForEach(item => list.Add(Read(item)));
        else
            foreach ((string key, MemberInfo member) in Members(type, isDeclared))
            {
                if (e.Elements("Member").FirstOrDefault(m => (string)m.Attribute("key") == key) is XElement saved)
                {
                    if (member is FieldInfo field)
                        field.SetValue(value, Read(saved));
                    else
                        ((PropertyInfo)member).SetValue(value, Read(saved));
                }
            }
        return value;
    }
}
