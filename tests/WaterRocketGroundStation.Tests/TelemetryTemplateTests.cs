/*
 * Checks three things: that CustomTelemetryProfile's sample template parses into working fields,
 * that the parser rejects each kind of malformed profile, and that StationReadableJson changes
 * only layout, never string contents.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using WaterRocketGroundStation;
using Xunit;

public class TelemetryTemplateTests
{
    /// <summary>
    /// A minimal valid profile: one frame with a 12-byte payload and two fields. It sets neither
    /// Endian nor Scale on its fields.
    /// </summary>
    const string Good = "{\"Format\":\"WRGS-TELEMETRY 1\",\"Name\":\"t\",\"HeaderHex\":\"AA AA\",\"IdOffset\":2,\"LengthOffset\":3,\"LengthBytes\":1,\"LengthEndian\":\"big\",\"PayloadOffset\":4,\"Checksum\":\"sum8\",\"Frames\":[{\"Id\":1,\"PayloadLength\":12,\"Fields\":[{\"Target\":\"Angle.0\",\"Type\":\"i16\",\"Offset\":0},{\"Target\":\"Position.2\",\"Type\":\"i32\",\"Offset\":8}]}]}";

    [Fact]
    public void ExportedTemplateImportsAndAssignsSampleValues()
    {
        string json = CustomTelemetryProfile.Template();
        // Carriage returns are stripped so the check holds for either line ending.
        Assert.Contains("\n  \"Format\": \"WRGS-TELEMETRY 1\",", json.Replace("\r", ""));
        var p = CustomTelemetryProfile.Parse(json);
        Assert.Equal(new byte[] { 0xAA, 0xAA }, p.Header);
        Assert.Equal(1, p.TailBytes);
        var fields = p.Lookup[1].Fields;
        // Field widths follow their types: three 2-byte fields and one 4-byte field.
        Assert.Equal(new[] { 2, 2, 2, 4 }, fields.Select(f => f.Width));
        var sample = new Sample();
        fields[0].Assign(sample, 1.5); fields[3].Assign(sample, 2.5);
        Assert.Equal(1.5, sample.Angle[0]); Assert.Equal(2.5, sample.Position[2]);
    }

    [Fact]
    public void ParseRefusesBrokenProfiles()
    {
        var field = CustomTelemetryProfile.Parse(Good).Lookup[1].Fields[0];
        Assert.Equal("big", field.Endian); Assert.Equal(1.0, field.Scale);
        var cases = new[]
        {
            new[] { "WRGS-TELEMETRY 1", "wrgs-telemetry 1" },
            new[] { "AA AA", "AA ZZ" },
            new[] { "\"IdOffset\":2,\"LengthOffset\":3,\"LengthBytes\":1", "\"IdOffset\":3,\"LengthOffset\":2,\"LengthBytes\":2" },
            new[] { "\"PayloadLength\":12", "\"PayloadLength\":256" },
            new[] { "\"Offset\":8", "\"Offset\":9" },
            new[] { "Position.2", "Foo.2" },
            new[] { "Position.2", "Angle.3" },
            new[] { "Position.2", "angle.00" },
        };
        foreach (var c in cases) Assert.Throws<InvalidDataException>(() => CustomTelemetryProfile.Parse(Good.Replace(c[0], c[1])));
    }

    [Fact]
    public void ReadableJsonKeepsStringsIntact()
    {
        var serializer = new JavaScriptSerializer();
        string text = "a{b}[c],d:e\"f\\";
        // The key and the values contain braces, brackets, commas, colons, a quote and a
        // backslash, which a formatter must not treat as structure.
        string json = serializer.Serialize(new Dictionary<string, object> { { "k:{", text }, { "list", new object[] { 1, "x,y", new object[0] } } });
        string pretty = StationReadableJson.Format(json);
        Assert.Contains(serializer.Serialize(text), pretty);
        // Deserialising the pretty text and serialising it again reproduces the compact input
        // exactly, so only whitespace changed.
        Assert.Equal(json, serializer.Serialize(serializer.DeserializeObject(pretty)));
    }
}
