/*
 * Exposes GET api/hobbies, which returns every hobby row from the database as id and name pairs
 * built by Hobbies.Read.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using Exe1.Models;

namespace WebApplication1.Controllers
{
    public class HobbiesController : ApiController
    {
        //api/hoppies
        [HttpGet]
        [Route("api/hobbies")]
        public IEnumerable<Hobbies> Get()
        {
            Hobbies p = new Hobbies();
            return  p.Read();
        }

    }
}
