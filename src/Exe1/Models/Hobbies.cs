/*
 * Model for one hobby, an id and a name. Its Read method loads every row of the hobbiesNew table
 * through DBservices, and its state plays no part in that query.
 */
using System.Collections.Generic;
using System.Web;

namespace Exe1.Models
{
    public class Hobbies
    {
        public int Id { get; set; }
        public string Hobby_name { get; set; }

    public Hobbies(int id , string name)
    {
        Id= id;
        Hobby_name = name;
    }
        public Hobbies()
        {

        }
        public List<Hobbies> Read()
        {
            DBservices dbs = new DBservices();
            return dbs.GetHobbies("ConnectionStringPerson", "hobbiesNew");

        }



    }
}
