/*
 * Web API endpoints that create or receive a Person and hand off to its database methods for
 * adding, listing, fetching by username, changing the active flag and rewriting details. The row
 * counts returned by the model's insert and update are discarded, so a POST or PUT answers without
 * saying whether a row changed.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using WebApplication1.Models;

namespace WebApplication1.Controllers
{
    public class PersonController : ApiController
    {
        //api/person POST +ADD
        [Route("api/person")]
        public void PostAdd([FromBody] Person p)
        {
                // A body that fails to bind leaves p null, and this call then throws.
                p.insert();
        }
        [HttpGet]
        [Route("api/person/datatable")]
        public IEnumerable<Person> Getdatatable()
        {
            Person per = new Person();
            return per.GetPer();
        }

        //api/person?___
        [HttpGet]
        [Route("api/person")]
        public Person GetPerson(string mail)
        {
            Person per = new Person();
            return per.GetPerson(mail);
        }

        //api/persons?____Active updated
        [HttpPut]
        [Route("api/persons")]
        public void Put(int Active  , int PersonId)
        {
            Person p = new Person();
            // Active and PersonId are bound from the query string.
            p.changeStatus(Active, PersonId);
        }


        //api/person/Update  update parameters
       [HttpPut]
        [Route("api/person/Update")]
        public void PutUpdate([FromBody] Person p)
        {
            p.UpdateDetails(p);
        }

    }


}
