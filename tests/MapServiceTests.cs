/*
 * Calls the map service proxy with an Easy Access token, as the map service issues none here. It
 * checks storage information, the order of the map list, a single map lookup and the two TMS URLs
 * built from a map.
 */
using System.Linq;
using System.Threading.Tasks;
using AldaBex.EasyAccess;
using AldaBex.QuadriMapService;
using EasyAccess_DAL.Models;
using Xunit;

namespace AldaBex.Tests
{
    [Collection("stubs")]
    public class MapServiceTests
    {
        [Fact]
        public async Task MapsOfAProjectAndTheirTmsUrls()
        {
            string token = await new EasyAccessAPIProxy(Stubs.EasyAccessUrl).RequestAccessToken(Stubs.User, Stubs.Password);
            var proxy = new QuadriMapServiceAPIProxy(Stubs.MapServiceUrl);
            Assert.Equal("maps", (await proxy.GetStorageInformation(token)).ContainerName);
            Assert.Equal(new[] { "m-ortho", "m-base" }, (await proxy.GetMaps("1", token)).Select(m => m.Id));

            Map map = await proxy.GetMap("1", "m-base", token);
            Assert.Equal("Base map", map.Name);
            // GetTmsUrl puts the map id before /tms, while GetProjectTmsUrl omits it. Both take
            // only the map.
            Assert.Equal("http://localhost:52743/api/projects/1/maps/m-base/tms", proxy.GetTmsUrl(map));
            Assert.Equal("http://localhost:52743/api/projects/1/maps/tms", proxy.GetProjectTmsUrl(map));
        }
    }
}
