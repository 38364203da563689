/*
 * A Web API GET that returns the Person stored under the given username, or an empty Person when
 * none matches.
 */
using System.Net.Http;
using System.Web.Http;
using WebApplication1.Models;

namespace Exe1.Controllers
{
    public class LoginController : ApiController
    {

        [HttpGet()]
        public Person GetPerson(string username)
        {
            Person p = new Person();
            return p.Login(username);
        }

    }
}
