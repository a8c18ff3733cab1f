// Stand-in for the JSONObject library (JSONObject, JSONTemplates): written from its callers in src/.
// Parsing is done by System.Text.Json (JsonDocument); the tree and the printer are our own.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;
using UnityEngine;

public class JSONObject
{
    public enum Type
    {
        NULL,
        STRING,
        NUMBER,
        OBJECT,
        ARRAY,
        BOOL
    }

    // Lenient like the data it reads: the sample config in src/CPStateController.cs has trailing commas.
    private static readonly JsonDocumentOptions _parseOptions = new JsonDocumentOptions
    {
        AllowTrailingCommas = true,
        CommentHandling = JsonCommentHandling.Skip
    };

    public Type type = Type.NULL;
    // Always non-null: object field names (in order) and, in the same order, their values; for an
    // array, list holds the items and keys stays empty.
    public List<string> keys = new List<string>();
    public List<JSONObject> list = new List<JSONObject>();
    public string str;
    public float n;
    public long i;
    public bool b;
    // True when the number is an integer (printed from i), false when it is printed from n.
    private bool _isInteger;

    public JSONObject()
    {
    }

    private JSONObject(Type t)
    {
        type = t;
    }

    // Invalid or empty JSON gives a null object (IsNull), never an exception.
    public JSONObject(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return;
        }
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(json, _parseOptions))
            {
                Load(doc.RootElement);
            }
        }
        catch (Exception e) when (e is JsonException || e is ArgumentException)
        {
            // ArgumentException: text that is not valid UTF-16, such as a lone surrogate.
            Reset(Type.NULL);
        }
    }

    public static JSONObject obj
    {
        get { return new JSONObject(Type.OBJECT); }
    }

    public static JSONObject arr
    {
        get { return new JSONObject(Type.ARRAY); }
    }

    public static JSONObject StringObject(string val)
    {
        JSONObject result = new JSONObject();
        if (val != null)
        {
            result.type = Type.STRING;
            result.str = val;
        }
        return result;
    }

    private static JSONObject Create(bool val)
    {
        JSONObject result = new JSONObject(Type.BOOL);
        result.b = val;
        return result;
    }

    private static JSONObject Create(float val)
    {
        JSONObject result = new JSONObject(Type.NUMBER);
        result.n = val;
        result.i = (long)val;
        return result;
    }

    public bool IsNull { get { return type == Type.NULL; } }
    public bool IsObject { get { return type == Type.OBJECT; } }
    public bool IsNumber { get { return type == Type.NUMBER; } }

    public JSONObject this[string name]
    {
        get { return GetField(name); }
    }

    public JSONObject GetField(string name)
    {
        if (type != Type.OBJECT)
        {
            return null;
        }
        int index = keys.IndexOf(name);
        return index < 0 ? null : list[index];
    }

    public bool HasField(string name)
    {
        return type == Type.OBJECT && keys.Contains(name);
    }

    public void AddField(string name, JSONObject value)
    {
        if (type != Type.OBJECT)
        {
            // An array keeps its items under their index as key; other kinds hold no children.
            keys.Clear();
            if (type == Type.ARRAY)
            {
                for (int index = 0; index < list.Count; index++)
                {
                    keys.Add(index.ToString(CultureInfo.InvariantCulture));
                }
            }
            else
            {
                list.Clear();
            }
            type = Type.OBJECT;
            str = null;
        }
        keys.Add(name);
        list.Add(value ?? new JSONObject());
    }

    public void AddField(string name, string value)
    {
        AddField(name, StringObject(value));
    }

    public void AddField(string name, bool value)
    {
        AddField(name, Create(value));
    }

    public void AddField(string name, float value)
    {
        AddField(name, Create(value));
    }

    public void SetField(string name, JSONObject value)
    {
        int index = type == Type.OBJECT ? keys.IndexOf(name) : -1;
        if (index < 0)
        {
            AddField(name, value);
        }
        else
        {
            list[index] = value ?? new JSONObject();
        }
    }

    /// <summary>
    /// Empties only the children: the type and the scalar values stay, whereas the JSONObject
    /// library's Clear also turns the object into NULL and resets str, n and b.
    /// </summary>
    public void Clear()
    {
        keys.Clear();
        list.Clear();
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        Print(sb);
        return sb.ToString();
    }

    private void Reset(Type t)
    {
        type = t;
        keys.Clear();
        list.Clear();
        str = null;
        n = 0;
        i = 0;
        b = false;
        _isInteger = false;
    }

    private void Load(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                type = Type.OBJECT;
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    JSONObject child = new JSONObject();
                    child.Load(property.Value);
                    keys.Add(property.Name);
                    list.Add(child);
                }
                break;
            case JsonValueKind.Array:
                type = Type.ARRAY;
                foreach (JsonElement item in element.EnumerateArray())
                {
                    JSONObject child = new JSONObject();
                    child.Load(item);
                    list.Add(child);
                }
                break;
            case JsonValueKind.String:
                type = Type.STRING;
                str = element.GetString();
                break;
            case JsonValueKind.Number:
                type = Type.NUMBER;
                long whole;
                if (element.TryGetInt64(out whole))
                {
                    i = whole;
                    n = whole;
                    _isInteger = true;
                }
                else
                {
                    double real;
                    if (!element.TryGetDouble(out real))
                    {
                        real = double.Parse(element.GetRawText(), NumberStyles.Float, CultureInfo.InvariantCulture);
                    }
                    n = (float)real;
                    i = (long)real;
                }
                break;
            case JsonValueKind.True:
            case JsonValueKind.False:
                type = Type.BOOL;
                b = element.ValueKind == JsonValueKind.True;
                break;
            default:
                type = Type.NULL;
                break;
        }
    }

    private void Print(StringBuilder sb)
    {
        switch (type)
        {
            case Type.OBJECT:
                sb.Append('{');
                for (int index = 0; index < list.Count; index++)
                {
                    if (index > 0)
                    {
                        sb.Append(',');
                    }
                    PrintString(sb, index < keys.Count ? keys[index] : index.ToString(CultureInfo.InvariantCulture));
                    sb.Append(':');
                    PrintChild(sb, list[index]);
                }
                sb.Append('}');
                break;
            case Type.ARRAY:
                sb.Append('[');
                for (int index = 0; index < list.Count; index++)
                {
                    if (index > 0)
                    {
                        sb.Append(',');
                    }
                    PrintChild(sb, list[index]);
                }
                sb.Append(']');
                break;
            case Type.STRING:
                PrintString(sb, str ?? string.Empty);
                break;
            case Type.NUMBER:
                if (_isInteger)
                {
                    sb.Append(i.ToString(CultureInfo.InvariantCulture));
                }
                else if (float.IsFinite(n))
                {
                    sb.Append(n.ToString("R", CultureInfo.InvariantCulture));
                }
                else
                {
                    // NaN and infinities have no JSON form.
                    sb.Append("null");
                }
                break;
            case Type.BOOL:
                sb.Append(b ? "true" : "false");
                break;
            default:
                sb.Append("null");
                break;
        }
    }

    private static void PrintChild(StringBuilder sb, JSONObject child)
    {
        if (child == null)
        {
            sb.Append("null");
        }
        else
        {
            child.Print(sb);
        }
    }

    private static void PrintString(StringBuilder sb, string value)
    {
        sb.Append('"');
        foreach (char c in value)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\b': sb.Append("\\b"); break;
                case '\f': sb.Append("\\f"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                default:
                    if (c < ' ')
                    {
                        sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        sb.Append(c);
                    }
                    break;
            }
        }
        sb.Append('"');
    }
}

public static class JSONTemplates
{
    public static JSONObject FromVector3(Vector3 v)
    {
        JSONObject result = JSONObject.obj;
        result.AddField("x", v.x);
        result.AddField("y", v.y);
        result.AddField("z", v.z);
        return result;
    }

    // Missing or non-numeric components read as 0.
    public static Vector3 ToVector3(JSONObject obj)
    {
        return new Vector3(Component(obj, "x"), Component(obj, "y"), Component(obj, "z"));
    }

    private static float Component(JSONObject obj, string name)
    {
        JSONObject field = obj == null ? null : obj.GetField(name);
        return field != null && field.IsNumber ? field.n : 0f;
    }
}
