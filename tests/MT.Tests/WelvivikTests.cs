/*
 * Tests that JSON parsed by SimpleJSON is turned into typed result objects through two entry
 * points, NXPResultBuilder.GenerateResult<T> and NPResult.GenerateObject, which each theory runs
 * on the same Sample class. A full answer is checked field by field, covering primitives, a long
 * past the int range, arrays, lists, nested objects and dictionaries. Sparse answers are checked
 * to leave fields at their initial values, and NXPToyMapResult is checked to keep "result" as raw
 * JSON.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using WELVIVIK;
using Xunit;

namespace MT.Tests
{
    // The SDK layer turns the native side's JSON answers into typed results by their public fields:
    // NXPResultBuilder.GenerateResult<T> and NPResult.GenerateObject walk the same way.
    public class WelvivikTests
    {
        public class Sample : NXPResult
        {
            public class Item
            {
                public string name;
                public int count;
            }

            public class ResultSet
            {
                public string title;
                public int level;
                public long npsn;
                public bool valid;
                public float rate;
                public double ratio;
                public int[] scores;
                public List<string> tags;
                public List<Item> items;
                public Dictionary<string, int> counts;
                public Item best;
                /// <summary>
                /// A non-null initial value, so the missing-field cases can show that it is left
                /// untouched rather than reset.
                /// </summary>
                public string note = "kept";
            }

            /// <summary>
            /// Initialised here, so r.result is the same non-null instance when the JSON has no
            /// "result" key at all.
            /// </summary>
            public ResultSet result = new ResultSet();
        }

        private static Sample Build(bool viaNPResult, string json)
        {
            JSONNode node = JSON.Parse(json);
            // GenerateObject takes the type at run time, so its answer is cast back to Sample;
            // both paths read the same parsed node.
            return viaNPResult ? (Sample)NPResult.GenerateObject(typeof(Sample), node) : NXPResultBuilder.GenerateResult<Sample>(node);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void BuildsTypedResultFromJson(bool viaNPResult)
        {
            // npsn 12345678901 exceeds int.MaxValue (2147483647), so it only fits because the
            // field is a long; the second item has no "count".
            Sample r = Build(viaNPResult, @"{""errorCode"":3,""errorText"":""late"",""requestTag"":5,""result"":{
                ""title"":""Hi"",""level"":7,""npsn"":12345678901,""valid"":true,""rate"":1.5,""ratio"":0.25,
                ""scores"":[1,2,3],""tags"":[""a"",""b""],""items"":[{""name"":""x"",""count"":2},{""name"":""y""}],
                ""counts"":{""gold"":10,""gem"":2},""best"":{""name"":""z"",""count"":9}}}");

            Assert.Equal(3, r.errorCode);
            Assert.Equal("late", r.errorText);
            // The numeric requestTag 5 is read into the enum and is expected as GetUserInfo.
            Assert.Equal(NPRequestTypeTag.GetUserInfo, r.requestTag);
            // The raw parsed JSON stays reachable beside the typed fields.
            Assert.Equal(7, r.resultJson["result"]["level"].AsInt);
            Assert.Equal("Hi", r.result.title);
            Assert.Equal(7, r.result.level);
            Assert.Equal(12345678901L, r.result.npsn);
            Assert.True(r.result.valid);
            Assert.Equal(1.5f, r.result.rate);
            Assert.Equal(0.25, r.result.ratio);
            Assert.Equal(new[] { 1, 2, 3 }, r.result.scores);
            Assert.Equal(new List<string> { "a", "b" }, r.result.tags);
            Assert.Equal(2, r.result.items.Count);
            Assert.Equal("x", r.result.items[0].name);
            Assert.Equal(2, r.result.items[0].count);
            // The missing "count" leaves the int at 0 instead of failing the whole list.
            Assert.Equal(0, r.result.items[1].count);
            Assert.Equal(new Dictionary<string, int> { { "gold", 10 }, { "gem", 2 } }, r.result.counts);
            Assert.Equal("z", r.result.best.name);
            Assert.Equal(9, r.result.best.count);
        }

        // a field the JSON lacks keeps the value the class gives it
        [Theory]
        [InlineData(false, @"{""errorCode"":0}")]
        [InlineData(true, @"{""errorCode"":0}")]
        [InlineData(false, @"{""errorCode"":0,""result"":{""level"":null}}")]
        [InlineData(true, @"{""errorCode"":0,""result"":{""level"":null}}")]
        public void MissingFieldKeepsItsInitialValue(bool viaNPResult, string json)
        {
            Sample r = Build(viaNPResult, json);

            Assert.Equal(0, r.errorCode);
            // errorText is absent in every case and still reads as an empty string, not null.
            Assert.Equal("", r.errorText);
            Assert.NotNull(r.result);
            Assert.Equal("kept", r.result.note);
            Assert.Null(r.result.title);
            // An explicit JSON null for level counts as missing, so the int stays 0.
            Assert.Equal(0, r.result.level);
            Assert.Null(r.result.items);
            Assert.Null(r.result.best);
        }

        // NXPToyMapResult keeps "result" as JSON; its missing fields read as empty and zero
        [Fact]
        public void MapResultKeepsResultAsJson()
        {
            JSONNode node = JSON.Parse(@"{""errorCode"":0,""requestTag"":2,""result"":{""landInfo"":""shop"",""count"":4}}");

            NXPToyMapResult r = NXPResultBuilder.GenerateResult<NXPToyMapResult>(node);

            Assert.Equal(0, r.errorCode);
            Assert.Equal(NPRequestTypeTag.Login, r.requestTag);
            Assert.Equal("", r.errorText);
            Assert.Equal("shop", r.result["landInfo"].Value);
            Assert.Equal(4, r.result["count"].AsInt);
            // SimpleJSON answers an absent key with a node that compares equal to null only
            // through its == operator, so the check uses == rather than Assert.Null.
            Assert.True(r.result["absent"] == null);
            // resultJson is the very node passed in, not a copy.
            Assert.Same(node, r.resultJson);

            // An empty object gives zero, empty strings and a null "result".
            NXPToyMapResult empty = NXPResultBuilder.GenerateResult<NXPToyMapResult>(JSON.Parse("{}"));
            Assert.Equal(0, empty.errorCode);
            Assert.Equal("", empty.errorDetail);
            Assert.True(empty.result == null);
        }
    }
}
