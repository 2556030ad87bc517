// Replaces the JSONObject plug-in: JSON text read with Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// A JSON value: its type, number, string, items and members by key. Text that is not JSON gives a NULL value;
/// strings are kept as written (dates are not converted).
/// </summary>
public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    readonly JToken token;

    public JSONObject(string str)
    {
        try
        {
            token = JToken.ReadFrom(new JsonTextReader(new StringReader(str)) { DateParseHandling = DateParseHandling.None });
        }
        catch (JsonException)
        {
        }
    }

    JSONObject(JToken token)
    {
        this.token = token;
    }

    public Type type
    {
        get
        {
            switch (token == null ? JTokenType.Null : token.Type)
            {
                case JTokenType.String:
                    return Type.STRING;
                case JTokenType.Integer:
                case JTokenType.Float:
                    return Type.NUMBER;
                case JTokenType.Object:
                    return Type.OBJECT;
                case JTokenType.Array:
                    return Type.ARRAY;
                case JTokenType.Boolean:
                    return Type.BOOL;
                default:
                    return Type.NULL;
            }
        }
    }

    /// <summary>The number (0 unless a NUMBER).</summary>
    public float n
    {
        get { return type == Type.NUMBER ? token.Value<float>() : 0f; }
    }

    /// <summary>The string (null unless a STRING).</summary>
    public string str
    {
        get { return type == Type.STRING ? token.Value<string>() : null; }
    }

    /// <summary>The items of an ARRAY or the member values of an OBJECT; null otherwise.</summary>
    public List<JSONObject> list
    {
        get
        {
            IEnumerable<JToken> items = token is JObject obj ? obj.PropertyValues() : token as JArray;
            return items == null ? null : items.Select(item => new JSONObject(item)).ToList();
        }
    }

    /// <summary>The member of an OBJECT with that key; null when there is none.</summary>
    public JSONObject this[string key]
    {
        get
        {
            JToken value = token is JObject obj ? obj[key] : null;
            return value == null ? null : new JSONObject(value);
        }
    }
}
