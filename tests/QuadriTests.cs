/*
 * Drives the Quadri proxies against the fixture's services. QuadriDCMProxy is configured by
 * address, port and credentials, and QuadriCloudProxy by an address that may carry a path plus an
 * access token. The tests cover the task type tree and its tag filter, including the node limit
 * that the fixture's project 900 exceeds, the change log's date window, each GetFeatures overload,
 * and the messages for missing settings or an unknown schema.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using AldaBex.QuadriDCM;
using AldaBex.QuadriDCM.Models;
using Xunit;

namespace AldaBex.Tests
{
    [Collection("stubs")]
    public class QuadriTests
    {
        private readonly QuadriDCMProxy proxy = new QuadriDCMProxy { Address = "localhost", Port = "52745", UserName = "ada", Password = "secret" };
        private readonly QuadriCloudProxy cloud = new QuadriCloudProxy { Address = "localhost:52746", AccessToken = "cloud-token-ada" };

        /// <summary>
        /// Collects the ID of every Feature element at any depth, in document order.
        /// </summary>
        private static string[] Ids(XElement features)
        {
            return features.Descendants("Feature").Select(f => (string)f.Attribute("ID")).ToArray();
        }

        [Fact]
        public async Task TaskTypesComeAsTheNestedTreeAndTheFilterKeepsTheTaggedOnes()
        {
            // The project comes back as a single root node whose direct children are 101 and 104.
            QuadriDCMTaskType project = Assert.Single(await proxy.GetTaskTypes(100, "NVDB"));
            Assert.Equal(new[] { "101", "104" }, project.QuadriDCMTaskTypes.Select(t => t.ID));
            QuadriDCMTaskType design = project.QuadriDCMTaskTypes[0];
            Assert.True(design.HasChildren);
            Assert.Equal(new[] { "102", "103" }, design.QuadriDCMTaskTypes.Select(t => t.ID));
            // The value read from the LastExecuted attribute must equal the expected UTC instant.
            Assert.Equal(new DateTime(2021, 6, 10, 12, 0, 0, DateTimeKind.Utc), design.LastExcecuted);
            // TotalNodeCount counts the root and all descendants: 100, 101, 102, 103 and 104 make
            // 5.
            Assert.Equal(5, proxy.TotalNodeCount(new[] { project }));

            // The filter returns one top node, tagged DESIGN, holding only 103 of its two
            // children. Node 102 is dropped.
            QuadriDCMTaskType tagged = Assert.Single(await proxy.GetTaskTypesWithFilter(100, "NVDB"));
            Assert.Equal("DESIGN", tagged.TAG);
            Assert.Equal("103", Assert.Single(tagged.QuadriDCMTaskTypes).ID);

            // The fixture builds project 900 as one node with 5000 children. The filter rejects
            // the 1 + 5000 = 5001 nodes with a message giving that count.
            var error = await Assert.ThrowsAsync<QuadriDCMException>(() => proxy.GetTaskTypesWithFilter(900, "NVDB"));
            Assert.Equal("Too many tasks to display (5001)", error.Message);
        }

        [Fact]
        public async Task ChangeLogLeavesOutTransactionsOutsideTheDates()
        {
            // Null bounds return every transaction.
            var all = await proxy.GetChangeLog(100, "NVDB", null, null);
            Assert.Equal(new[] { "7", "8" }, all.Select(t => t.ID));

            // Inside the window only transaction 7 remains. Its parsed time, its update counts and
            // its lists must all agree.
            QuadriDCMTransaction june = Assert.Single(await proxy.GetChangeLog(100, "NVDB", new DateTime(2021, 6, 1), new DateTime(2021, 6, 30)));
            Assert.Equal("7", june.ID);
            Assert.Equal(new DateTime(2021, 6, 10, 12, 0, 0, DateTimeKind.Utc), june.PrivateDateTime);
            Assert.Equal(1, june.TaskUpdatesCount);
            Assert.Equal("DECK", june.TaskUpdates[0].TAG);
            Assert.Equal(2, june.FeatureUpdatesCount);
            Assert.Equal(new[] { "9001", "9002" }, june.FeatureUpdates.Select(f => f.ID));
        }

        [Fact]
        public async Task EachFeaturesFormAnswersOnlyWhatItAskedFor()
        {
            // Given one feature id, GetFeatures answers with that feature only. Given an id list,
            // it answers only for those ids, and GetTaskFeatures with task 104's features.
            Assert.Equal(new[] { "9002" }, Ids(await proxy.GetFeatures("100", "1500025", "9002", "NVDB")));
            Assert.Equal(new[] { "9003" }, Ids(await proxy.GetFeatures("100", new[] { "1500030" }, "NVDB")));
            Assert.Equal(new[] { "9003" }, Ids(await proxy.GetTaskFeatures("104", "NVDB")));

            // This overload also narrows to one attribute, so feature 9001 comes back with
            // attribute 2 alone.
            XElement attribute = await proxy.GetFeatures("100", "1500025", "9001", "2", "NVDB");
            Assert.Equal(new[] { "9001" }, Ids(attribute));
            Assert.Equal("12.5", (string)attribute.Descendants("Attribute").Single(a => (string)a.Attribute("ID") == "2").Attribute("Value"));
            Assert.Single(attribute.Descendants("Attribute"));

            // This overload takes two coordinate system codes, three numbers and an id list. It
            // returns the features 9001 and 9003.
            XElement square = await proxy.GetFeatures("100", "", "EPSG:25832", "EPSG:5941", 100, 50, 10, new[] { "1500025", "1500030" }, "NVDB");
            Assert.Equal(new[] { "9001", "9003" }, Ids(square));

            // Under de-DE, 100.5 would format as "100,5" with the current culture. Getting the
            // same features checks that the numbers are written culture-independently.
            XElement germanSquare = await Stubs.InCulture("de-DE", () => proxy.GetFeatures("100", "", "EPSG:25832", "EPSG:5941", 100.5, 50.5, 10, new[] { "1500025", "1500030" }, "NVDB"));
            Assert.Equal(new[] { "9001", "9003" }, Ids(germanSquare));
        }

        [Fact]
        public async Task QuadriCloudAnswersOverHttpsForItsToken()
        {
            Assert.Equal(new[] { "7", "8" }, (await cloud.GetChangeLog("1", 100, "NVDB", null, null)).Select(t => t.ID));
            Assert.Equal("101", Assert.Single(await cloud.GetTaskTypesWithFilter("1", 100, "NVDB")).ID);

            // An address with a path segment works with its own token.
            var site = new QuadriCloudProxy { Address = "localhost:52746/fleet", AccessToken = "cloud-token-fleet" };
            Assert.Equal(new[] { "7", "8" }, (await site.GetChangeLog("1", 100, "NVDB", null, null)).Select(t => t.ID));

            var refused = new QuadriCloudProxy { Address = "localhost:52746", AccessToken = "not-on-record" };
            var error = await Assert.ThrowsAsync<QuadriDCMException>(() => refused.GetChangeLog("1", 100, "NVDB", null, null));
            Assert.Equal("Failed to authorize with your Quadri server at https://localhost:52746/", error.Message);
        }

        [Fact]
        public async Task SettingsErrorsGiveTheirMessages()
        {
            // Runs GetTaskTypes with the given proxy and schema and returns only the message of
            // the QuadriDCMException it must throw.
            Func<QuadriDCMProxy, string, Task<string>> error = async (settings, schema) =>
                (await Assert.ThrowsAsync<QuadriDCMException>(() => settings.GetTaskTypes(100, schema))).Message;

            // A schema of only whitespace counts as invalid, not just an empty one.
            Assert.Equal("Please provide a valid model schema.", await error(proxy, " "));
            // Each of these proxies lacks exactly one setting, and each missing setting has its
            // own message.
            Assert.Equal("Please provide a valid Quadri server address.", await error(new QuadriDCMProxy { Port = "52745", UserName = "ada", Password = "secret" }, "NVDB"));
            Assert.Equal("Please provide a valid port for Quadri server.", await error(new QuadriDCMProxy { Address = "localhost", UserName = "ada", Password = "secret" }, "NVDB"));
            Assert.Equal("Please provide a valid username for Quadri server.", await error(new QuadriDCMProxy { Address = "localhost", Port = "52745", Password = "secret" }, "NVDB"));
            Assert.Equal("Please provide a valid password for Quadri server.", await error(new QuadriDCMProxy { Address = "localhost", Port = "52745", UserName = "ada" }, "NVDB"));
            // An unknown schema gives its own message, separate from the settings messages.
            Assert.Equal("Model unavailable in Quadri", await error(proxy, "NO_SUCH_SCHEMA"));
        }
    }
}
