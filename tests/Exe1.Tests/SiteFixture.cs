/*
 * The fixture is shared through xUnit's collection fixture by every test class marked with the
 * "site" collection, so one site process and one HttpClient serve them all, and those classes
 * don't run in parallel with each other.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using Xunit;

namespace Exe1.Tests
{
    // Starts the program with ./start, waits until it answers, and stops it when the tests are done
    public sealed class SiteFixture : IDisposable
    {
        /// <summary>
        /// Walks up from the test binary's folder to the first folder holding "start"; if none has
        /// it, GetDirectoryName ends with null and Path.Combine throws.
        /// </summary>
        public static readonly string Root = FindRoot(AppContext.BaseDirectory);

        private readonly Process start;

        public SiteFixture()
        {
            start = Process.Start(new ProcessStartInfo(Path.Combine(Root, "start")) { WorkingDirectory = Root });
            // Polls once a second and gives up if the start process exits first or about 300
            // seconds pass without a success status.
            for (int seconds = 0; !Answers(); seconds++)
            {
                if (start.HasExited || seconds > 300)
                {
                    throw new InvalidOperationException("./start did not serve the site");
                }
                Thread.Sleep(1000);
            }
        }

        public HttpClient Client { get; } = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080/") };

        public void Dispose()
        {
            Process.Start("kill", "-TERM " + start.Id).WaitForExit();
            start.WaitForExit();
        }

        private bool Answers()
        {
            try
            {
                // Any success status counts as ready; a refused connection surfaces from Result as
                // an AggregateException and counts as not ready yet, while other exceptions
                // propagate.
                return Client.GetAsync("").Result.IsSuccessStatusCode;
            }
            catch (AggregateException)
            {
                return false;
            }
        }

        private static string FindRoot(string folder)
        {
            return File.Exists(Path.Combine(folder, "start")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/')));
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }
}
