/*
 * Data model for a user and its hobby ids, with thin methods that each create a DBservices and
 * call it with the ConnectionStringPerson connection and the personTblNew table. The read, status
 * and update methods ignore the instance they run on and work only from their arguments. Only
 * insert saves the object itself. The properties mirror the table columns one for one, except Tel,
 * which maps to phone, and Hobbies, which maps to rows of hobbieforuserNew.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace WebApplication1.Models
{
    public class Person
    {


        public string Name { get;set;}
        public string FamilyName { get; set;}
        public string Address { get; set;}

        public string Gender { get; set;}
        public double Age { get; set;}
        public double Height { get; set;}
        public string Img { get; set; }
        /// <summary>
        /// Holds hob_id values; a null array is saved as no hobbies.
        /// </summary>
        public int[] Hobbies { get; set; }
        public string Tel { get; set; }
        public int Active { get; set; }
        public int Premium { get; set; }
        public int Id { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Sets Active to 1 for every person built this way and leaves Id at 0, because the insert
        /// takes the id from the database.
        /// </summary>
        public Person(string _name , string _familyName, double _age, double _height , string _gender, string _address, int[] hobbies,  string phone ,int premium, string img, string userName, string password)
        {
            Name = _name;
            FamilyName = _familyName;
            Address = _address;
            Gender = _gender;
            Age = _age;
            Height = _height;
            Img = img;
            Hobbies = hobbies;
            Tel = phone ;
            Active = 1;
            Premium = premium;
            UserName = userName;
            Password = password;

        }


        /// <summary>
        /// Discards the row count from DBservices.Update, so an unmatched or failed update is
        /// silent.
        /// </summary>
        public void changeStatus(int active, int id)
        {
            DBservices dbs = new DBservices();
            dbs.Update(active, id);

        }

        public Person()
        { }

        //----------------------------------------------------------------------
        // insert a new user to the DB
        //----------------------------------------------------------------------
        public int insert()
        {
            DBservices dbs = new DBservices();
            // Returns the number of hobby rows inserted, 1 for a person with no hobbies, or 0 on
            // most failures.
            int numAffected = dbs.insert(this);
            return numAffected;
        }

        //-----------------------------------------------------------------------
        // This function gets the users from the Database
        //-----------------------------------------------------------------------
        public List<Person> GetPer()
        {

            List<Person> per = new List<Person>();
            DBservices dbs = new DBservices();
            per = dbs.GetPersons("ConnectionStringPerson", "personTblNew");
            return per;
        }

        public Person GetPerson(string mail)
        {
            Person per = new Person();
            DBservices dbs = new DBservices();
            // The mail argument is matched against the username column, and no match returns an
            // empty Person.
            per = dbs.GetOnePerson(mail, "ConnectionStringPerson", "personTblNew");
            return per;
        }
        //-----------------------------------------------------------------------
        // This function gets the login user from the Database
        //-----------------------------------------------------------------------
        public Person Login(string user)
        {

            DBservices dbs = new DBservices();

            return dbs.Login(user, "ConnectionStringPerson", "personTblNew");

        }




        public int UpdateDetails(Person p)
        {
            DBservices dbs = new DBservices();
            // The person row is found by UserName while the hobbies are replaced by Id, and 0 is
            // returned if the transaction rolls back.
            return dbs.UpdateDetails(p, "ConnectionStringPerson", "personTblNew");
        }
    }
}
