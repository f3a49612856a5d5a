/*
 * Feeds refiner configuration JSON to TreeRefiner.parseRefinerControlsAsJSON, which fills the
 * ordered list of property names and the per-property dictionaries passed by ref. The tests check
 * how the configured numbers and template paths turn into the words used when rendering. They also
 * check that cut-off JSON, an empty object or null throws.
 */
using System.Collections.Generic;
using Xunit;

namespace SemanticSearchWebparts.Tests
{
    public class RefinerJsonTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with empty collections
        /// that the parser fills through ref.
        /// </summary>
        private List<string> names = new List<string>();
        private Dictionary<string, string> displayNames = new Dictionary<string, string>();
        private Dictionary<string, string> selectionTypes = new Dictionary<string, string>();
        private Dictionary<string, string> sortBys = new Dictionary<string, string>();
        private Dictionary<string, string> sortOrders = new Dictionary<string, string>();
        private Dictionary<string, int> maxOptions = new Dictionary<string, int>();

        private void parse(string json)
        {
            SemanticSearch.TreeRefiner.TreeRefiner.parseRefinerControlsAsJSON(json, ref names, ref displayNames, ref selectionTypes, ref sortBys, ref sortOrders, ref maxOptions);
        }

        [Fact]
        public void MapsEachRefinerInOrder()
        {
            // As the assertions expect, the template Filter_MultiValue.js gives MULTI and
            // Filter_Default.js gives SINGLE. A sortBy of 1 gives NAME and 0 gives COUNT, and a
            // sortOrder of 1 gives ASC and 0 gives DESC.
            parse("{\"refinerConfigurations\":["
                + "{\"propertyName\":\"RefinableString06\",\"displayName\":\"Topics\",\"displayTemplate\":\"~sitecollection/_catalogs/masterpage/Display Templates/Filters/Filter_MultiValue.js\",\"sortBy\":1,\"sortOrder\":1,\"maxNumberRefinementOptions\":15},"
                + "{\"propertyName\":\"FileType\",\"displayName\":\"Result type\",\"displayTemplate\":\"~sitecollection/_catalogs/masterpage/Display Templates/Filters/Filter_Default.js\",\"sortBy\":0,\"sortOrder\":0,\"maxNumberRefinementOptions\":21}]}");

            // Names keep the order of the JSON array, while every other value is looked up by
            // property name.
            Assert.Equal(new[] { "RefinableString06", "FileType" }, names);
            Assert.Equal("Topics", displayNames["RefinableString06"]);
            Assert.Equal("Result type", displayNames["FileType"]);
            Assert.Equal("MULTI", selectionTypes["RefinableString06"]);
            Assert.Equal("SINGLE", selectionTypes["FileType"]);
            Assert.Equal("NAME", sortBys["RefinableString06"]);
            Assert.Equal("COUNT", sortBys["FileType"]);
            Assert.Equal("ASC", sortOrders["RefinableString06"]);
            Assert.Equal("DESC", sortOrders["FileType"]);
            Assert.Equal(15, maxOptions["RefinableString06"]);
            Assert.Equal(21, maxOptions["FileType"]);
        }

        /// <summary>
        /// The cases are JSON cut off inside an object, an object without refinerConfigurations,
        /// and null; any exception type is accepted.
        /// </summary>
        [Theory]
        [InlineData("{\"refinerConfigurations\":[{\"propertyName\":")]
        [InlineData("{}")]
        [InlineData(null)]
        public void ThrowsOnBadOrMissingJson(string json)
        {
            Assert.ThrowsAny<System.Exception>(() => parse(json));
        }
    }
}
