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
            string link = Regex.Match(index, "href=\"([^\"]+)\">GET api/hobbies<").Groups[1].Value;
            Assert.Contains("<h1>GET api/hobbies</h1>", await client.GetStringAsync(link));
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
                Assert.Equal("[\"../usersImages/test-first.png\",\"../usersImages/test-second.png\"]", await response.Content.ReadAsStringAsync());
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(folder, "test-first.png")));
                Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Path.Combine(folder, "test-second.png")));
            }
            finally
            {
                File.Delete(Path.Combine(folder, "test-first.png"));
                File.Delete(Path.Combine(folder, "test-second.png"));
            }
        }

        [Fact]
        public async Task UploadWithoutFilesGivesAnEmptyList()
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            form.Add(new StringContent("x"), "name");

            HttpResponseMessage response = await client.PostAsync("api/FileUpload", form);

            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            Assert.Equal("[]", await response.Content.ReadAsStringAsync());
        }
    }
}
