/*
 * Checks the data filter against one fixed JSON document of three items. The three cases are a
 * direct path match that ignores case, a recursive key search through nested arrays and objects,
 * and exclusion of the matching items. Each test builds a filter with Filter and runs
 * Func_ExecuteFilter on the Apps text. It then compares the ids of the returned tokens in order,
 * so both the chosen items and their order matter.
 */
using System.Collections.Generic;
using System.Linq;
using Allavex.Framework.Core.DataFiltering;
using Newtonsoft.Json.Linq;
using Xunit;
using static VRWARE.Cloud.Example.SceneKit;

namespace VRWARE.Cloud.Launcher.Tests
{
    public class JsonFilterTests
    {
        /// <summary>
        /// Each case selects a different subset of these items. Two of them share the "education"
        /// category, and only the third has a platform of "web".
        /// </summary>
        private const string Apps = @"{ ""data"": [
            { ""id"": ""vrware_cloud_launcher"", ""category"": [""launcher""], ""platforms"": [ { ""platform"": ""windows"", ""support_type"": ""managed"" } ] },
            { ""id"": ""vrware_edu"", ""category"": [""education"", ""coding""], ""platforms"": [ { ""platform"": ""windows"", ""support_type"": ""external"" } ] },
            { ""id"": ""vrware_web"", ""category"": [""education""], ""platforms"": [ { ""platform"": ""web"", ""support_type"": ""web"" } ] } ] }";

        /// <summary>
        /// Casts the filter's result to List&lt;JToken&gt; and reads each item's "id". A result of
        /// any other type throws InvalidCastException here, which fails the test.
        /// </summary>
        private static string[] Ids(object result) =>
            ((List<JToken>)result).Select(token => (string)token["id"]).ToArray();

        [Fact]
        public void DirectPathMatchesTheExactValueIgnoringCase()
        {
            Assert.Equal(new[] { "vrware_cloud_launcher" },
                Ids(Filter("Test", SearchMode.DirectPath, "id", false, "VRWARE_Cloud_Launcher").Func_ExecuteFilter(Apps)));
        }

        [Fact]
        public void RecursiveFindsTheKeyInNestedModelsAndArrays()
        {
            Assert.Equal(new[] { "vrware_edu", "vrware_web" },
                Ids(Filter("Test", SearchMode.Recursive, "category", false, "education").Func_ExecuteFilter(Apps)));
            // The "platform" key sits in objects inside each item's platforms array, one level
            // deeper than category. Only the third item holds "web" there, so it alone is
            // returned.
            Assert.Equal(new[] { "vrware_web" },
                Ids(Filter("Test", SearchMode.Recursive, "platform", false, "web").Func_ExecuteFilter(Apps)));
        }

        [Fact]
        public void ExcludeKeepsOnlyTheItemsThatDoNotMatch()
        {
            Assert.Equal(new[] { "vrware_edu", "vrware_web" },
                Ids(Filter("Test", SearchMode.DirectPath, "id", true, "vrware_cloud_launcher").Func_ExecuteFilter(Apps)));
        }
    }
}
