using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AldaBex.Tests
{
    /// <summary>
    /// Starts the stand-ins of stubs/ (python3 stubs/services.py) on a copy of stubs/data.json for
    /// the tests of the "stubs" collection, and stops them after.
    /// </summary>
    public class Stubs : IDisposable
    {
        public const string CyvovoIDUrl = "http://localhost:52741/";
        public const string EasyAccessUrl = "http://localhost:52742/";
        public const string MapServiceUrl = "http://localhost:52743";
        public const string User = "ada";
        public const string Password = "analytical-engine";

        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        private readonly Process process;
        private readonly string dataFile = Path.Combine(Path.GetTempPath(), "aldabex-stubs-" + Guid.NewGuid() + ".json");

        public Stubs()
        {
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(Root, "stubs", "data.json")));
            // Quadri project 900: a tagged task tree of 5001 nodes, past the proxies' 5000-node limit.
            var tasks = new JArray(Enumerable.Range(1, 5000).Select(i => new JObject { ["ID"] = (90000 + i).ToString(), ["TAG"] = "T" + i }));
            ((JArray)data["quadri"]["taskTypes"]).Add(new JObject { ["ID"] = "900", ["TAG"] = "LARGE", ["TaskTypes"] = tasks });
            File.WriteAllText(dataFile, data.ToString());
            process = Process.Start(new ProcessStartInfo("python3", "stubs/services.py \"" + dataFile + "\"")
            {
                WorkingDirectory = Root,
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && line != "ready") { }
            if (line == null)
            {
                throw new InvalidOperationException("The stand-ins did not start; is a port of theirs in use?");
            }
        }

        private static string FindRoot(string directory)
        {
            while (!File.Exists(Path.Combine(directory, "stubs", "services.py")))
            {
                directory = Path.GetDirectoryName(directory.TrimEnd(Path.DirectorySeparatorChar));
            }
            return directory;
        }

        public static async Task<byte[]> Download(string url)
        {
            using (var client = new HttpClient())
            {
                return await client.GetByteArrayAsync(url);
            }
        }

        /// <summary>
        /// Starts the call under the named culture, which the request is built in, and gives the
        /// thread its own culture back before the answer is awaited.
        /// </summary>
        public static Task<T> InCulture<T>(string name, Func<Task<T>> call)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(name);
            try
            {
                return call();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            File.Delete(dataFile);
        }
    }

    [CollectionDefinition("stubs")]
    public class StubsCollection : ICollectionFixture<Stubs>
    {
    }
}
