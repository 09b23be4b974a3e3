/*
 * Checks the JSON parser by parsing text, reading typed values, printing and reparsing, and then
 * through the cue list and DataUtilities that consume its nodes. Missing members read as neutral
 * values and are attached only when written through or read as an array. Malformed text throws
 * FormatException, and a cue list loaded from it stays unloaded.
 */
using System;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class SimpleJSONTests : EngineTest
{
    /// <summary>
    /// A raw literal, so the backslash escapes reach the parser as written and it must decode them
    /// into a quoted word, a newline and é.
    /// </summary>
    private const string CueList = """
        { "services": [ { "type": "ConductorService", "secondIncrement": 5 } ],
          "chunks": [ 1 ],
          "syncpoints": [ { "label": "intro \"one\"\n\u00e9", "modules": [
            { "type": "Plane", "id": "p1", "label": "Red", "preDelay": 0.5, "postDelay": 1, "loop": true,
              "params": { "position": [1, 2.5, -3], "color": [false, 1, 0, 0, 1] },
              "webAssets": [] } ] } ] }
        """;

    [Fact]
    public void CueListParsesReadsPrintsAndParsesBack()
    {
        JSONNode root = JSON.Parse(CueList);
        Assert.Equal("intro \"one\"\n\u00e9", (string)root["syncpoints"][0]["label"]);
        Assert.Equal(5, root["services"][0]["secondIncrement"].AsInt);
        Assert.Equal(-3f, root["syncpoints"][0]["modules"][0]["params"]["position"][2].AsFloat);
        Assert.True(root["syncpoints"][0]["modules"][0]["loop"].AsBool);

        // Printing, reparsing and printing again must give identical text, and the other ToString
        // overload must parse back to the same tree.
        JSONNode again = JSON.Parse(root.ToString());
        Assert.Equal(root.ToString(), again.ToString());
        Assert.Equal(root.ToString(), JSON.Parse(root.ToString("")).ToString());
        // Members without a key, as the clients' vectors {x,y,z} come, are kept and read by index.
        Assert.Equal(0.1f, JSON.Parse("{0.2, 0.1, 1}")[1].AsFloat);

        // Through the project's own callers: the module and its parameters.
        QList q = Load(again.ToString());
        // The cue list is built from the printed text, so a value lost in printing would fail
        // here.
        Plane plane = (Plane)q.GetModuleByID("p1");
        Assert.Equal("Red", plane.Label);
        Assert.Equal(0.5f, plane.Timings.Predelay);
        Assert.True(plane.Loop);
        Assert.Equal(new Vector3(1, 2.5f, -3), plane.transform.position);
        // The four numbers after the leading false become red, green, blue and alpha.
        Assert.Equal(new Color(1, 0, 0, 1), (Color)DataUtilities.Parse("color", again["syncpoints"][0]["modules"][0]["params"]["color"]));
        Assert.Equal(0.25f, (float)DataUtilities.Parse("Volume", new JSONData(0.25f)));
    }

    [Fact]
    public void MissingMembersReadAsNullAndCreateOnWrite()
    {
        JSONClass node = (JSONClass)JSON.Parse("{\"a\": \"x\", \"n\": 7, \"t\": true, \"w\": \"word\"}");
        Assert.True(node["missing"] == null);
        Assert.False(node["a"] == null);
        Assert.Null((string)node["missing"]);
        Assert.Equal("", node["missing"].Value);
        Assert.Equal(0, node["missing"].AsInt);
        Assert.False(node["missing"].AsBool);
        Assert.True(node["a"] == "x");
        Assert.True(node["n"] != "8");

        // A text that is not a number or bool gives 0 and false; a number that is not 0 is true.
        Assert.Equal(0, node["w"].AsInt);
        Assert.False(node["w"].AsBool);
        Assert.True(node["n"].AsBool);
        Assert.True(node["t"].AsBool);

        // AsArray on a missing member attaches an empty array, as AudioPlay's Volume check needs.
        Assert.Equal(0, node["Volume"].AsArray.Count);
        // The four members from the text plus Volume from AsArray make five, so the earlier reads
        // of missing added nothing.
        Assert.Equal(5, node.Count);
        // Writing through a missing member creates it as an object, and Add on a missing one
        // creates an array.
        node["deep"]["x"] = "1";
        Assert.Equal(1, node["deep"]["x"].AsInt);
        node["list"].Add(new JSONData(3));
        Assert.Equal(3, node["list"][0].AsInt);
    }

    [Fact]
    public void BadTextThrowsAndTheCueListStaysUnloaded()
    {
        Assert.Throws<FormatException>(() => JSON.Parse("{\"a\": "));
        Assert.Throws<FormatException>(() => JSON.Parse("[1, 2] x"));
        // Load does not throw on text it cannot parse; the cue list is left with no syncpoints.
        QList q = Load("not json");
        Assert.False(q.IsLoaded);
        Assert.Empty(q.GetSyncpoints());
    }
}
