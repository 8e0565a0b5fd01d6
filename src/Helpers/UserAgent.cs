using System.Net.Http.Headers;
using System.Reflection;

namespace AldaBex.Helpers
{
    /// <summary>
    /// The User-Agent product token every proxy sends: the library's name and assembly version.
    /// </summary>
    public static class UserAgent
    {
        public static ProductInfoHeaderValue GetUserAgent()
        {
            AssemblyName assembly = typeof(UserAgent).Assembly.GetName();
            return new ProductInfoHeaderValue(assembly.Name, assembly.Version.ToString());
        }
    }
}
