/*
 * HTTP tests of the home page, the generated help pages and the multipart upload endpoint, run
 * against the process the shared fixture starts. The upload tests check both the returned paths
 * and the bytes written under src/Exe1/usersImages in the repository, and they delete the files
 * they create.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Xunit;

namespace Exe1.Tests
{
    [Collection("site")]
    public class SiteTests
    {
        private readonly HttpClient client;

        public SiteTests(SiteFixture site)
        {
            client = site.Client;
        }

        [Fact]
        public async Task HomePageAnswers()
        {
            HttpResponseMessage response = await client.GetAsync("");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("<title>Home Page</title>", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task HelpListsTheActionsAndOpensTheirPages()
        {
            string index = await client.GetStringAsync("Help");

            Assert.Contains(">GET api/person/datatable<", index);
            Assert.Contains(">POST api/FileUpload<", index);
            // The link is taken from the index HTML and followed, so the test holds whatever id
            // format the help links use.
            string link = Regex.Match(index, "href=\"([^\"]+)\">GET api/hobbies<").Groups[1].Value;
            Assert.Contains("<h1>GET api/hobbies</h1>", await client.GetStringAsync(link));
            // An id that matches no action reaches the controller's 404 branch.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("Help/Api/GET-api-nothing")).StatusCode);
        }

        [Fact]
        public async Task UploadSavesEachFile()
        {
            string folder = Path.Combine(SiteFixture.Root, "src", "Exe1", "usersImages");
            MultipartFormDataContent form = new MultipartFormDataContent();
            form.Add(new StringContent("x"), "name");
            form.Add(new ByteArrayContent(new byte[] { 1, 2, 3 }), "first", "test-first.png");
            form.Add(new ByteArrayContent(new byte[] { 4, 5 }), "second", "test-second.png");
            try
            {
                HttpResponseMessage response = await client.PostAsync("api/FileUpload", form);

                Assert.Equal(HttpStatusCode.Created, response.StatusCode);
                // Each saved name is the form's "name" value put before the uploaded file name,
                // for example "x" and "test-first.png" giving "xtest-first.png"; the reply lists
                // the relative paths in upload order.
                Assert.Equal("[\"../usersImages/xtest-first.png\",\"../usersImages/xtest-second.png\"]", await response.Content.ReadAsStringAsync());
                Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Path.Combine(folder, "xtest-second.png")));

                // another user's picture of the same name is kept beside the first
                MultipartFormDataContent other = new MultipartFormDataContent();
                other.Add(new StringContent("y"), "name");
                other.Add(new ByteArrayContent(new byte[] { 6 }), "first", "test-first.png");
                Assert.Equal(HttpStatusCode.Created, (await client.PostAsync("api/FileUpload", other)).StatusCode);
                // The second upload under name "y" writes ytest-first.png and leaves
                // xtest-first.png with its first bytes 1, 2, 3.
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(folder, "xtest-first.png")));
                Assert.Equal(new byte[] { 6 }, File.ReadAllBytes(Path.Combine(folder, "ytest-first.png")));
            }
            finally
            {
                // The deletes run even when an assertion fails, and File.Delete doesn't throw for
                // a file that was never written.
                File.Delete(Path.Combine(folder, "xtest-first.png"));
                File.Delete(Path.Combine(folder, "xtest-second.png"));
                File.Delete(Path.Combine(folder, "ytest-first.png"));
            }
        }

        [Fact]
        public async Task UploadWithoutFilesGivesAnEmptyList()
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            form.Add(new StringContent("x"), "name");

            HttpResponseMessage response = await client.PostAsync("api/FileUpload", form);

            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            // A form with only the text field is still answered with 201 and an empty JSON array.
            Assert.Equal("[]", await response.Content.ReadAsStringAsync());
        }
    }
}
