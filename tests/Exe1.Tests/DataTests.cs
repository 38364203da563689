/*
 * Integration tests that drive the running site's person and hobby API over HTTP and check that
 * what is written comes back through each read path: by mail, in the datatable listing and through
 * login. Each registration uses a fresh GUID mail address as UserName, so tests neither collide
 * with one another nor with rows left by earlier runs, and reads are compared field by field
 * against the object that was sent.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Exe1.Tests
{
    [Collection("site")]
    public class DataTests
    {
        private readonly HttpClient client;

        public DataTests(SiteFixture site)
        {
            client = site.Client;
        }

        [Fact]
        public async Task HobbiesOfTheSchemaAreListed()
        {
            // Exact text comparison, so property names, their order and the order of the ids all
            // have to match.
            Assert.Equal(
                "[{\"Id\":1,\"Hobby_name\":\"Reading\"},{\"Id\":2,\"Hobby_name\":\"Cooking\"},{\"Id\":3,\"Hobby_name\":\"Hiking\"},"
                + "{\"Id\":4,\"Hobby_name\":\"Painting\"},{\"Id\":5,\"Hobby_name\":\"Chess\"}]",
                await client.GetStringAsync("api/hobbies"));
        }

        [Fact]
        public async Task RegisteredPersonIsReadBackByMail()
        {
            JsonObject person = await Register(1, 3);

            AssertSame(person, await Read(person));
        }

        [Fact]
        public async Task RegisteredPersonIsInTheDatatable()
        {
            JsonObject person = await Register(2, 4);

            AssertSame(person, (await FromDatatable(person)).Single());
        }

        [Fact]
        public async Task LoginGivesThePersonWithHobbies()
        {
            JsonObject person = await Register(1, 5);

            AssertSame(person, await Get("api/Login?username=" + person["UserName"]), "Img");
        }

        [Fact]
        public async Task LoginWithAnUnknownNameGivesAnEmptyPerson()
        {
            JsonNode person = await Get("api/Login?username=" + Guid.NewGuid());

            Assert.Null(person["UserName"]);
            Assert.Null(person["Hobbies"]);
            // An unknown user name still gives a person object, with null strings and Id 0, not an
            // error status.
            Assert.Equal(0, (int)person["Id"]);
        }

        [Fact]
        public async Task ChangedStatusIsReadBack()
        {
            JsonObject person = await Register(2);
            int id = (int)(await Read(person))["Id"];

            // The new state travels in the query string with no body, and 204 is the expected
            // success answer.
            Assert.Equal(HttpStatusCode.NoContent, (await client.PutAsync("api/persons?Active=0&PersonId=" + id, null)).StatusCode);

            // Only Active is changed in the expected copy, so every other field must read back
            // unchanged.
            person["Active"] = 0;
            AssertSame(person, await Read(person));
        }

        [Fact]
        public async Task UpdateReplacesFieldsAndHobbiesAndKeepsThePicture()
        {
            JsonObject person = await Register(1, 2);
            JsonObject update = (JsonObject)person.DeepClone();
            // The update must carry the row's Id, which the registered object lacks, so it is read
            // back by mail first.
            update["Id"] = (int)(await Read(person))["Id"];
            update["Name"] = "Noa";
            update["Age"] = 41.5;
            update["Premium"] = 1;
            update["Hobbies"] = new JsonArray(3, 4, 5);
            // Sending a null picture is expected to keep the stored one, so the expected value is
            // set back to the original path before comparing.
            update["Img"] = null;

            Assert.Equal(HttpStatusCode.NoContent, (await Send(HttpMethod.Put, "api/person/Update", update)).StatusCode);

            update["Img"] = person["Img"].DeepClone();
            AssertSame(update, await Read(person));
        }

        [Fact]
        public async Task SameUserNameTwiceFailsAndKeepsOneRow()
        {
            JsonObject person = await Register(1);

            // A second POST with the same UserName must give 500, and the listing must still hold
            // exactly one row for that mail.
            Assert.Equal(HttpStatusCode.InternalServerError, (await Send(HttpMethod.Post, "api/person", person)).StatusCode);
            Assert.Single(await FromDatatable(person));
        }

        /// <summary>
        /// Builds a person with fixed field values and the given hobby ids, posts it and requires
        /// 204; the returned object has no Id, since the POST reply carries none.
        /// </summary>
        private async Task<JsonObject> Register(params int[] hobbies)
        {
            JsonObject person = new JsonObject
            {
                ["Name"] = "Dana",
                ["FamilyName"] = "Levi",
                ["Address"] = "Haifa",
                ["Gender"] = "F",
                ["Age"] = 30.5,
                ["Height"] = 1.7,
                ["Img"] = "../usersImages/dana.png",
                ["Hobbies"] = new JsonArray(hobbies.Select(hobby => (JsonNode)hobby).ToArray()),
                ["Tel"] = "050-1234567",
                ["Active"] = 1,
                ["Premium"] = 0,
                ["UserName"] = Guid.NewGuid() + "@mail.com",
                ["Password"] = "secret"
            };
            Assert.Equal(HttpStatusCode.NoContent, (await Send(HttpMethod.Post, "api/person", person)).StatusCode);
            return person;
        }

        private Task<JsonNode> Read(JsonObject person)
        {
            return Get("api/person?mail=" + person["UserName"]);
        }

        private async Task<JsonNode[]> FromDatatable(JsonObject person)
        {
            // The listing holds every person in the database, so filtering by this test's unique
            // UserName leaves only its own rows, and the callers can count them.
            return (await Get("api/person/datatable")).AsArray().Where(row => (string)row["UserName"] == (string)person["UserName"]).ToArray();
        }

        private async Task<JsonNode> Get(string url)
        {
            return JsonNode.Parse(await client.GetStringAsync(url));
        }

        private Task<HttpResponseMessage> Send(HttpMethod method, string url, JsonObject person)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, url);
            request.Content = new StringContent(person.ToJsonString(), Encoding.UTF8, "application/json");
            return client.SendAsync(request);
        }

        /// <summary>
        /// Compares only the fields of expected, minus those skipped, so extra fields in actual
        /// such as Id are ignored; a field missing from actual reads as null and passes only where
        /// expected is null too.
        /// </summary>
        private static void AssertSame(JsonObject expected, JsonNode actual, params string[] skipped)
        {
            foreach (var field in expected.Where(field => !skipped.Contains(field.Key)))
            {
                Assert.True(JsonNode.DeepEquals(field.Value, actual[field.Key]), field.Key + ": " + expected.ToJsonString() + " read as " + actual.ToJsonString());
            }
        }
    }
}
