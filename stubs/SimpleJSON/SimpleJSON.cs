// Stand-in for SimpleJSON's JSONNode/JSONObject/JSONNumber/JSONString (global namespace, as
// Garnodor/Analytics.cs uses them), built on System.Text.Json.Nodes; ToString gives compact JSON.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

public abstract class JSONNode
{
    private static readonly JsonSerializerOptions Compact =
        new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals
        };

    internal abstract JsonNode ToNode();

    public override string ToString()
    {
        return ToNode().ToJsonString(Compact);
    }
}

public class JSONObject : JSONNode
{
    private readonly JsonObject values = new JsonObject();

    // A key added again replaces the earlier value in its place.
    public void Add(string aKey, JSONNode aItem)
    {
        // A null key or item throws here, while SimpleJSON stores a null item as JSON null and
        // gives a null key a generated one.
        values[aKey] = aItem.ToNode();
    }

    internal override JsonNode ToNode()
    {
        return values.DeepClone();
    }
}

public class JSONNumber : JSONNode
{
    private readonly double value;

    public JSONNumber(double aData)
    {
        value = aData;
    }

    internal override JsonNode ToNode()
    {
        return JsonValue.Create(value);
    }
}

public class JSONString : JSONNode
{
    private readonly string value;

    public JSONString(string aData)
    {
        value = aData;
    }

    internal override JsonNode ToNode()
    {
        return JsonValue.Create(value);
    }
}
