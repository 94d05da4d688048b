using Newtonsoft.Json;
using Peak.Tools;
using Peak.Tools.Serialization;

namespace Peak.Tools.Tests;

public class SerializerTests
{
    public class Item
    {
        [JsonProperty("n")]
        public int Count { get; set; }

        public string Label { get; set; }
    }

    public class Document
    {
        public string Name { get; set; }

        public double Ratio { get; set; }

        public List<Item> Items { get; set; } = new();
    }

    private static Document Sample() => new()
    {
        Name = "form",
        Ratio = 2.0,
        Items = { new Item { Count = 1, Label = "a" }, new Item { Count = 7, Label = "b" } }
    };

    [Fact]
    public void Serialize_deserialize_and_copy_keep_the_document()
    {
        var json = PeakSerializer.Serialize(Sample());
        var read = PeakSerializer.Deserialize<Document>(json);
        var copy = PeakSerializer.Copy(read);
        var deepCopy = read.DeepCopy();

        Assert.Contains("\"$type\"", json);
        Assert.Contains("\"n\":7", json);
        Assert.Contains("\"Ratio\":2,", json);
        Assert.NotSame(read, copy);
        Assert.Equal(7, copy.Items[1].Count);
        Assert.Equal("b", deepCopy.Items[1].Label);
        Assert.True(PeakSerializer.JsonEquals(json, PeakSerializer.Serialize(copy), out _));
    }

    [Fact]
    public void Values_are_read_and_patched_by_path_and_by_lambda()
    {
        var serializer = new Serializer();
        var json = serializer.Serialize(Sample());

        Assert.Equal(7, serializer.GetValue<int>("Items[1].n", json));
        Assert.Equal(7, serializer.GetValue((Document d) => d.Items[1].Count, json));
        Assert.Equal("\"a\"", serializer.GetSerializedValue("Items[0].Label", json));
        Assert.Equal("{\"n\":1,\"Label\":\"a\"}", serializer.GetSerializedValue((Document d) => d.Items[0], json));
        Assert.Equal("{\"n\":7,\"Label\":\"b\"}", serializer.GetSerializedValue("Items[1]", json));

        var patched = serializer.SetValue("Items[1].Label", "z", json);
        Assert.Equal("z", serializer.Deserialize<Document>(patched).Items[1].Label);
        patched = serializer.SetValue((Document d) => d.Name, "renamed", patched);
        Assert.Equal("renamed", serializer.Deserialize<Document>(patched).Name);

        var removed = serializer.GetAndRemoveProperty("Name", json, out string name);
        Assert.Equal("form", name);
        Assert.DoesNotContain("Name", removed);
        Assert.True(serializer.IsJsonFormatValid(removed));

        var values = serializer.GetValues(new[] { new JsonPath("Ratio", typeof(double)), JsonPath.Create((Document d) => d.Items[0].Label) }, json);
        Assert.Equal(2.0, values[new JsonPath("Ratio")]);
        Assert.Equal("a", values[new JsonPath("Items[0].Label")]);
    }

    [Theory]
    [InlineData("\n")]
    [InlineData("\r\n")]
    public void Values_are_patched_in_json_on_several_lines(string newLine)
    {
        var serializer = new Serializer();
        var json = $"{{{newLine}  \"Name\": \"form\",{newLine}  \"Ratio\": 2{newLine}}}";

        var patched = serializer.SetValue("Ratio", 3, json);

        Assert.Equal(3.0, serializer.Deserialize<Document>(patched).Ratio);
        Assert.Equal("form", serializer.Deserialize<Document>(patched).Name);
    }

    [Fact]
    public void Missing_paths_and_invalid_json_give_defaults()
    {
        var serializer = new Serializer();
        Assert.Equal(0, serializer.GetValue<int>("Items[5].n", "{\"Items\":[]}"));
        Assert.Null(serializer.GetValue<string>("a", "not json"));
        Assert.Equal("{\"a\":1}", serializer.SetValue("b", 2, "{\"a\":1}"));
        Assert.False(serializer.IsJsonFormatValid("{\"a\":"));
    }

    [Theory]
    [InlineData("a.b[0].c", new[] { "a", "b", "0", "c" }, "a.b[0].c")]
    [InlineData("['x y'].z", new[] { "x y", "z" }, "['x y'].z")]
    [InlineData("[2]", new[] { "2" }, "[2]")]
    public void Paths_are_split_into_segments_in_the_reader_form(string path, string[] segments, string readerPath)
    {
        var jsonPath = new JsonPath(path);
        Assert.Equal(segments, jsonPath.Segments);
        Assert.Equal(readerPath, jsonPath.Path);
        Assert.Equal(jsonPath, new JsonPath(readerPath));
    }

    [Fact]
    public void Numbers_are_written_like_javascript_and_compared_with_tolerance()
    {
        var serializer = new Serializer();
        Assert.Equal("[2,2.5,null]", serializer.Serialize(new double?[] { 2.0, 2.5, null }));
        Assert.Equal(new[] { 3.0, 0.25 }, serializer.Deserialize<double[]>("[3,\"0.25\"]"));

        Assert.True(serializer.JsonEquals("{\"a\":1,\"d\":\"2020-01-01T00:00:00Z\"}", "{\"a\":1.00001,\"d\":\"2020-01-01T00:00:00+00:00\"}", out _));
        Assert.False(serializer.JsonEquals("{\"a\":{\"b\":1}}", "{\"a\":{\"b\":2}}", out var diffAtPath));
        Assert.Equal("a.b", diffAtPath);
    }

    [Fact]
    public void Tolerant_enum_and_size_converters_read_what_strict_reading_rejects()
    {
        var settings = new JsonSerializerSettings { Converters = { new TolerantStringEnumConverter(), new SizeFJsonConverter() } };
        Assert.Equal(DayOfWeek.Monday, JsonConvert.DeserializeObject<DayOfWeek>("\"Monday\"", settings));
        Assert.Equal(default, JsonConvert.DeserializeObject<DayOfWeek>("\"Funday\"", settings));
        Assert.Null(JsonConvert.DeserializeObject<DayOfWeek?>("{\"a\":[1]}", settings));
        Assert.Equal("{\"Width\":1.2346,\"Height\":2.0}", JsonConvert.SerializeObject(new System.Drawing.SizeF(1.234567f, 2f), settings));
    }
}
