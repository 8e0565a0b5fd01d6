/*
 * Runs three client proxies in turn against configured services. Easy Access and Topics each issue
 * their own token from RequestAccessToken, and that token is passed to every later call on the
 * same proxy. The Quadri proxy instead carries its server and credentials as properties that must
 * be set before any call. Its answer is a task tree that Print walks depth first.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading.Tasks;
using AldaBex.EasyAccess;
using AldaBex.QuadriDCM;
using AldaBex.QuadriDCM.Models;
using AldaBex.Topics;
using EasyAccess_DAL.Models;
using Topics_DAL.Models;

namespace AldaBex.Example
{
    /// <summary>
    /// Signs in to Easy Access and Topics, posts a presentation and a topic and lists them back,
    /// and prints one project's task tree from the Quadri server. App.config points it at the
    /// stand-ins; the user is one of stubs/data.json.
    /// </summary>
    public static class Program
    {
        public static async Task Main()
        {
            var easyAccess = new EasyAccessAPIProxy(null);
            // The token has to be awaited before any other call, because every later Easy Access
            // call takes it as its last argument.
            string easyAccessToken = await easyAccess.RequestAccessToken("ada", "analytical-engine");
            // The Id printed below comes from the returned object, since the one sent carries only
            // a Name.
            Presentation presentation = await easyAccess.PostPresentation("1", new Presentation { Name = "Deck walkthrough" }, easyAccessToken);
            Console.WriteLine("Posted presentation {0} \"{1}\"", presentation.Id, presentation.Name);
            // The post above is awaited before listing, so the new presentation is among those
            // printed.
            foreach (Presentation listed in await easyAccess.GetPresentations("1", easyAccessToken))
            {
                Console.WriteLine("  project 1 has presentation {0} \"{1}\"", listed.Id, listed.Name);
            }

            var topics = new TopicsAPIProxy(dev: true);
            // Topics issues its own token, and the Easy Access token is not reused here.
            string topicsToken = await topics.RequestAccessToken("ada", "analytical-engine");
            Topic topic = await topics.PostTopic("1", new Topic { Title = "Crack in pillar 2" }, topicsToken);
            Console.WriteLine("Posted topic {0} \"{1}\"", topic.Id, topic.Title);
            foreach (Topic listed in await topics.GetTopics("1", topicsToken))
            {
                Console.WriteLine("  project 1 has topic {0} \"{1}\"", listed.Id, listed.Title);
            }

            // AppSettings gives null for a missing key. GetTaskTypes then throws
            // QuadriDCMException asking for a valid address or port, as the settings tests show.
            var quadri = new QuadriDCMProxy
            {
                Address = ConfigurationManager.AppSettings["QuadriAddress"],
                Port = ConfigurationManager.AppSettings["QuadriPort"],
                UserName = "ada",
                Password = "analytical-engine"
            };
            Console.WriteLine("Task tree of Quadri project 100:");
            // Starting at two spaces indents root nodes by two, their children by four, and so on.
            Print(await quadri.GetTaskTypes(100, "NVDB"), "  ");
        }

        /// <summary>
        /// Recursive depth-first printer that adds two spaces of indent per level. Recursion ends
        /// at a node whose child list is empty.
        /// </summary>
        private static void Print(List<QuadriDCMTaskType> taskTypes, string indent)
        {
            foreach (QuadriDCMTaskType taskType in taskTypes)
            {
                // A null TAG drops the ", TAG" part, so the bracket then holds only the Type.
                Console.WriteLine("{0}{1} {2} ({3}{4})", indent, taskType.ID, taskType.Name, taskType.Type, taskType.TAG == null ? "" : ", " + taskType.TAG);
                Print(taskType.QuadriDCMTaskTypes, indent + "  ");
            }
        }
    }
}
