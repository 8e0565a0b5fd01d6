/*
 * Checks how proxies report failures against the fixture services. A rejected sign-in or token
 * raises the proxy's own exception type, while a missing item comes back as null rather than an
 * exception.
 */
using System.Threading.Tasks;
using AldaBex.EasyAccess;
using AldaBex.QuadriMapService;
using AldaBex.Topics;
using Xunit;

namespace AldaBex.Tests
{
    [Collection("stubs")]
    public class ErrorPathTests
    {
        [Fact]
        public async Task WrongPasswordGivesTheProxysException()
        {
            await Assert.ThrowsAsync<EasyAccessAPIException>(() => new EasyAccessAPIProxy(Stubs.EasyAccessUrl).RequestAccessToken(Stubs.User, "wrong"));
            await Assert.ThrowsAsync<TopicsAPIException>(() => new TopicsAPIProxy(true).RequestAccessToken(Stubs.User, "wrong"));
        }

        [Fact]
        public async Task UnknownPresentationMapAndMissingViewpointsGiveNull()
        {
            var easyAccess = new EasyAccessAPIProxy(Stubs.EasyAccessUrl);
            string token = await easyAccess.RequestAccessToken(Stubs.User, Stubs.Password);
            // An unknown presentation id gives null, not EasyAccessAPIException.
            Assert.Null(await easyAccess.GetPresentation("1", "no-such-presentation", token));

            var maps = new QuadriMapServiceAPIProxy(Stubs.MapServiceUrl);
            // The map service accepts the Easy Access token. Project 3 gives null rather than an
            // empty list, so callers of GetMaps must check for null.
            Assert.Null(await maps.GetMap("1", "no-such-map", token));
            Assert.Null(await maps.GetMaps("3", token));

            var topics = new TopicsAPIProxy(true);
            // Missing viewpoints likewise give null.
            Assert.Null(await topics.GetViewpoints("no-viewpoints", await topics.RequestAccessToken(Stubs.User, Stubs.Password)));
        }

        [Fact]
        public async Task BadTokenGivesTheExceptionWithTheStatus()
        {
            var proxy = new EasyAccessAPIProxy(Stubs.EasyAccessUrl);
            // A token the service did not issue makes the message begin with the status name and
            // the API name. StartsWith leaves the rest of the message free.
            var error = await Assert.ThrowsAsync<EasyAccessAPIException>(() => proxy.GetProject("1", "not-a-token"));
            Assert.StartsWith("Unauthorized Response from the Easy Access API", error.Message);

            // Topics formats its unauthorized error the same way as Easy Access.
            var topicsError = await Assert.ThrowsAsync<TopicsAPIException>(() => new TopicsAPIProxy(true).PostTopic("1", new Topics_DAL.Models.Topic(), "not-a-token"));
            Assert.StartsWith("Unauthorized Response from the Topics API", topicsError.Message);
        }
    }
}
