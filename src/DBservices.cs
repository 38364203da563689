/*
 * Wraps ADO.NET access to a SQL Server person database. Each public method opens its own
 * connection through connect using a web.config connection-string name, runs text commands built
 * by the helpers below, and closes the connection in finally. Inserts and detail updates write a
 * person row and then one row per hobby id into hobbieforuserNew, keyed by the person id. Reads
 * map each row to a Person and call GetHob for it, which opens a second connection for every row.
 * The parameterless Update relies on the public da and dt fields having been set by the caller
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Data;
using System.Text;
using WebApplication1.Models;
using Newtonsoft.Json.Linq;
using System.Web.Configuration;
using Exe1.Models;

/// <summary>
/// DBServices is a class that provides some DataBase Services
/// </summary>
public class DBservices
{
        /// <summary>
        /// Used only by the parameterless Update. Nothing in this class assigns them, so a caller
        /// must set both before that call or it fails on a null adapter.
        /// </summary>
        public SqlDataAdapter da;
        public DataTable dt;

    public DBservices()
    {
    }

    //--------------------------------------------------------------------------------------------------
    // This method creates a connection to the database according to the connectionString name in the web.config 
    //--------------------------------------------------------------------------------------------------
    public SqlConnection connect(String conString)
    {
        //שורת הקוד הזו יושבת בפנים שווה לכתוב מחרוזת חיבור קדוחה בקוד
        string cStr = WebConfigurationManager.ConnectionStrings[conString].ConnectionString;
        SqlConnection con = new SqlConnection(cStr);
        // The connection is returned already open and the caller owns it. Every caller here closes
        // it in finally, and readers also close it through CommandBehavior.CloseConnection.
        con.Open();
        return con;
    }

    //--------------------------------------------------------------------------------------------------
    // This method insert a new user to the users table
    //--------------------------------------------------------------------------------------------------
    public int insert(Person person)
    {
        SqlConnection con;
        string insertHob;
        string insert;

        // A connect failure reaches the caller as an exception. Later failures are turned into a 0
        // return, except SQL error number 2627, which is rethrown.
        try
        {
            con = connect("ConnectionStringPerson"); // create the connection
        }
        catch (Exception ex)
        {
            throw (ex);
        }

        insert = BuildInsertCommand(person); // אנחנו בונים את השאילתא על ידי הקריאה לפונקציית עזר) helper (
        insertHob = "";
        SqlCommand cmd = CreateCommand(insert, con);
        AddPersonParameters(cmd, person);
        try
        {
            // The INSERT carries OUTPUT INSERTED.id, so ExecuteScalar returns the new person's id,
            // which keys the hobby rows below.
            int personId = (int)cmd.ExecuteScalar();

            // Each hobby id becomes its own INSERT appended to one batch string, and a null
            // Hobbies array counts as empty. For example, id 7 with hobbies {2,5} gives two
            // statements inserting (7,2) and (7,5).
            foreach (int hobbie in person.Hobbies ?? new int[0])
            {
                insertHob += "insert into hobbieforuserNew (id,hob_id) values(" + personId + "," + hobbie + ");";
            }

            //מבצע את הפקודה
            SqlCommand cmdHob = CreateCommand(insertHob, con);

            // With hobbies, the result counts only the hobby rows inserted and not the person row,
            // so {2,5} returns 2.
            int numEffected = insertHob == "" ? 1 : cmdHob.ExecuteNonQuery(); // no hobbies: the person row alone
            return numEffected;
        }
        catch (SqlException sqlEx)
        {
            // Only error number 2627 reaches the caller. Any other SQL error, like any non-SQL
            // failure below, is reported as 0.
            if (sqlEx.Number == 2627)
            { throw (sqlEx); }
            else
            { return 0; }

        }
        catch (Exception ex)
        {

            return 0;
        }

        finally
        {
            // Runs on every exit path, including the returns inside try.
            if (con != null)
            {
                con.Close();
            }
        }
    }


    //--------------------------------------------------------------------------------------------------
    // Build the Insert command String
    //--------------------------------------------------------------------------------------------------
    private string BuildInsertCommand(Person person)
    {

        String command;
        StringBuilder sb = new StringBuilder();
        // use a string builder to create the dynamic string
        sb.Append("Values(@name,@familyName,@age,@height,@gender,@address,@img,@active,@premium,@phone,@username,@password)");
        // The column order must match the placeholder order in the Values clause above, and each
        // placeholder is filled by AddPersonParameters. The OUTPUT clause sits between the column
        // list and VALUES.
        String prefix = "INSERT INTO personTblNew " + "( name, familyName,age,height,gender, address,img,active,premium,phone,username,password) output INSERTED.id ";
        command = prefix +sb.ToString() ;
        return command;
    }

    //--------------------------------------------------------------------------------------------------
    // Add the person values as command parameters
    //--------------------------------------------------------------------------------------------------
    private void AddPersonParameters(SqlCommand cmd, Person person)
    {
        // Null strings are sent as empty strings, so the plain string casts in the readers succeed
        // for rows written here. The same parameter set serves both the insert and the detail
        // update, and @img is added even when the update text leaves img out.
        cmd.Parameters.AddWithValue("@name", person.Name ?? "");
        cmd.Parameters.AddWithValue("@familyName", person.FamilyName ?? "");
        cmd.Parameters.AddWithValue("@age", person.Age);
        cmd.Parameters.AddWithValue("@height", person.Height);
        cmd.Parameters.AddWithValue("@gender", person.Gender ?? "");
        cmd.Parameters.AddWithValue("@address", person.Address ?? "");
        cmd.Parameters.AddWithValue("@img", person.Img ?? "");
        cmd.Parameters.AddWithValue("@active", person.Active);
        cmd.Parameters.AddWithValue("@premium", person.Premium);
        cmd.Parameters.AddWithValue("@phone", person.Tel ?? "");
        cmd.Parameters.AddWithValue("@username", person.UserName ?? "");
        cmd.Parameters.AddWithValue("@password", person.Password ?? "");
    }

    //--------------------------------------------------------------------------------------------------
    // Build the Update command String
    //--------------------------------------------------------------------------------------------------
    private string BuildUpdateCommand(int active , int id)
    {

        // Both ints are concatenated into the text. For example, active 0 and id 12 give "UPDATE
        // personTblNew SET active=0 WHERE id=12".
        string command = "UPDATE personTblNew "  + "SET active=" + active + " " + "WHERE id=" + id ;
        return command;
    }

    //--------------------------------------------------------------------------------------------------
    // This method Reads the users from the users table 
    //--------------------------------------------------------------------------------------------------
    public List<Person> GetPersons(string constring ,string tableName)
    {
        SqlConnection con = null;
        List<Person> persons = new List<Person>();
        try
        {
            con = connect(constring); // create a connection to the database using the connect method

            // tableName goes straight into the query text, so it must name a table with every
            // column read below.
            String selectQuery = "SELECT * FROM " + tableName;


            // create a command object
            SqlCommand cmd = new SqlCommand(selectQuery, con);

            // get a reader
            SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            // Each column is cast or converted with no DBNull check, so a NULL in any of them
            // throws and aborts the whole list. GetHob opens another connection for each row while
            // this reader is still open.
            while (dr.Read())
            {   // Read till the end of the data into a row
                Person per = new Person();
                per.Id = Convert.ToInt32(dr["id"]);
                per.Name = (string)dr["name"];
                per.FamilyName = (string)dr["familyName"];
                per.Age = Convert.ToDouble(dr["age"]);
                per.Height = Convert.ToDouble(dr["height"]);
                per.Gender = (string)dr["gender"];
                per.Address = (string)dr["address"];
                per.Active = Convert.ToInt32(dr["active"]);
                per.Premium = Convert.ToInt32(dr["premium"]);
                per.Tel = (string)dr["phone"];

                //Hob
               per.Hobbies = GetHob( per.Id, constring);
                per.Password = (string)dr["password"];
                per.UserName = (string)dr["username"];
                per.Img = (string)dr["img"];
                persons.Add(per);
            }

            return persons;
        }
        catch (Exception ex)
        {
            throw (ex);
        }
        finally
        {
            if (con != null)
            {
                con.Close();
            }
        }
    }


    /// <summary>
    /// Returns the hob_id values linked to a person id, in reader order; an id with no rows gives
    /// an empty array. It opens its own connection from the same name, so it can run while a
    /// caller's reader is open.
    /// </summary>
    public int[] GetHob(int id,string constring)
    {
        List<int> hobbies = new List<int>();
        SqlConnection con = connect(constring);
        try
        {
            String selectQuery = "SELECT * FROM HobbieForUserNew where id = " + id;
            SqlCommand cmd = new SqlCommand(selectQuery, con);
            SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            while (dr.Read())
            {
                int k = Convert.ToInt32(dr["hob_id"]);
                hobbies.Add(k);
            }
            return hobbies.ToArray();
        }
        catch (Exception ex)
        {
            throw (ex);
        }
        finally
        {
             // con is assigned before the try, so it is never null here. A failed connect throws
             // before the try is entered.
             con.Close();
        }
    }

    //--------------------------------------------------------------------------------------------------
    // This method get Hobbies list from database

    //--------------------------------------------------------------------------------------------------
    public List<Hobbies> GetHobbies(string constring, string tableName)
    {
        SqlConnection con = null;
        List<Hobbies> hobbies = new List<Hobbies>();
        try
        {
            con = connect(constring); 

            String selectQuery = "SELECT * FROM " + tableName;

            SqlCommand cmd = new SqlCommand(selectQuery, con);

            SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            // Each row is mapped through its hob_id and hob_name columns, so the caller's
            // tableName must have both.
            while (dr.Read())
            {   
                Hobbies hb = new Hobbies();
                hb.Id = Convert.ToInt32(dr["hob_id"]);
                hb.Hobby_name = (string)dr["hob_name"];
                hobbies.Add(hb);
            }
            return hobbies;
        }
        catch (Exception ex)
        {
            throw (ex);
        }
        finally
        {
            if (con != null)
            {
                con.Close();
            }
        }
    }


    //return querey
    public string BuildUpdateDetailsCommand(Person p, string tableName)
    {
        string command = "UPDATE " + tableName;
        // A null Img leaves the stored image untouched by leaving img out of the SET list; any
        // other value, even an empty string, overwrites it. Rows are matched by username, which is
        // itself never changed.
        if (p.Img == null)
        {
            command += " SET name=@name, familyName=@familyName, age=@age,height=@height,gender=@gender,address=@address,active=@active" +
                ",premium=@premium,phone=@phone,password=@password ";
        }
        else
        {
            command += " SET name=@name, familyName=@familyName, age=@age,height=@height,gender=@gender,address=@address,img=@img,active=@active" +
                ",premium=@premium,phone=@phone,password=@password ";
        }

        command += "WHERE username = @username";


        return command;
    }



        //delete command
    public int deleteRow(String tablename,int id ,SqlConnection con, SqlTransaction tran)
    {
        SqlCommand cmd;
        string command = "";
        // Runs on the caller's connection and transaction and closes neither. It returns the
        // number of rows deleted; for example, ("hobbieForUserNew", 7) removes every hobby row of
        // person 7.
        command = "DELETE FROM " + tablename + " WHERE id =" + id;
        cmd = CreateCommand(command, con);
        cmd.Transaction = tran;
        try
        {
            return cmd.ExecuteNonQuery();
        }
        catch(Exception ex)
        {
            throw (ex);
        }
    }




    //updatedetails
    public int UpdateDetails(Person p,string connectionString, string tableName)
    {
        SqlConnection con;
        string insertHob;
        string update;

        try
        {
            con = connect(connectionString); // create the connection
        }
        catch (Exception ex)
        {
            throw (ex);
        }

        update = BuildUpdateDetailsCommand(p, tableName);
        SqlTransaction tran = con.BeginTransaction(); // the old hobbies go only with the new details and hobbies
        insertHob = "";
        SqlCommand cmd = CreateCommand(update, con);
        cmd.Transaction = tran;
        AddPersonParameters(cmd, p);
        try
        {
            // Hobby rows are deleted by p.Id while the person row is matched by UserName, so both
            // must belong to the same person.
            deleteRow("hobbieForUserNew", p.Id, con, tran);
            int numAffected = cmd.ExecuteNonQuery();

            // The new hobby set replaces the old one, so Id 7 with {3} leaves just (7,3).
            foreach (int hobbie in p.Hobbies ?? new int[0])
            {
                insertHob += "insert into hobbieforuserNew (id,hob_id) values(" + p.Id + "," + hobbie + ");";
            }

            //מבצע את הפקודה
            SqlCommand cmdHob = CreateCommand(insertHob, con);
            cmdHob.Transaction = tran;

            // With no hobbies the result is the person-update count; otherwise it is the number of
            // hobby rows inserted.
            int numEffected = insertHob == "" ? numAffected : cmdHob.ExecuteNonQuery();
            tran.Commit();
            return numEffected;
            }
            catch (Exception ex)
            {
                // Any failure after connecting also undoes the hobby delete and is reported as 0
                // rather than as an exception.
                tran.Rollback();
                return 0;
            }

            finally
            {
                if (con != null)
                {
                    con.Close();
                }
            }
        }



        //--------------------------------------------------------------------------------------------------
        // This method Update a user an a new value
        //--------------------------------------------------------------------------------------------------
        public int Update(int active, int id)
    {

        SqlConnection con;
        SqlCommand cmd;

        try
        {
            con = connect("ConnectionStringPerson"); // create the connection
        }
        catch (Exception ex)
        {
            throw (ex);
        }


        String updateQuery = BuildUpdateCommand(active, id); // helper method to build the update string

        cmd = CreateCommand(updateQuery, con);             // create the command
        try
        {
            // Returns the number of rows changed: 0 when no person has that id, and also 0 when
            // execution fails.
            int numEffected = cmd.ExecuteNonQuery(); // execute the command
            return numEffected;
        }
        catch (Exception ex)
        {
            return 0;
        }

        finally
        {
            if (con != null)
            {
                // close the db connection
                con.Close();
            }
        }
    }


    /// <summary>
    /// Pushes the changes in dt back through da. SqlCommandBuilder derives the insert, update and
    /// delete commands from da's SelectCommand, which must return a key column.
    /// </summary>
    public void Update()
    {
        SqlCommandBuilder cb = new SqlCommandBuilder(da);
        da.Update(dt);
    }


    public Person Login(string userName, string constring ,string tableName)
    {
        Person per = new Person();
        SqlConnection con=null;
        try
        {
            con = connect(constring); 
            String selectQuery = "SELECT * FROM " + tableName + " WHERE username=@username";
            SqlCommand cmd = new SqlCommand(selectQuery, con);
            cmd.Parameters.AddWithValue("@username", userName ?? "");
            SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            // If no row matches, the new Person is returned with default values; if several match,
            // the last one read wins. Img is not read here, unlike in GetOnePerson.
            while (dr.Read())
            {
                per.UserName = (string)dr["username"];
                per.Password = (string)dr["password"];
                per.Id = Convert.ToInt32(dr["id"]);
                per.Name = (string)dr["name"];
                per.FamilyName = (string)dr["familyName"];
                per.Age = Convert.ToDouble(dr["age"]);
                per.Height = Convert.ToDouble(dr["height"]);
                per.Gender = (string)dr["gender"];
                per.Address = (string)dr["address"];
                per.Active = Convert.ToInt32(dr["active"]);
                per.Premium = Convert.ToInt32(dr["premium"]);
                per.Tel = (string)dr["phone"];
                per.Hobbies = GetHob(per.Id, constring);

            }
            return per;
        }
        catch (Exception ex)
        {
            throw (ex);
        }
        finally
        {
            if (con != null)
            {
                con.Close();
            }
        }
    }


    //--------------------------------------------------------------------------------------------------
    // This method Reads the users info from the users table 
    //--------------------------------------------------------------------------------------------------
    public Person GetOnePerson(string mail, string constring, string tableName)
    {
        // Same lookup as Login, but it also reads img. The mail argument is matched against the
        // username column.
        Person per = new Person();
        SqlConnection con = null;
        try
        {
            con = connect(constring);
            String selectQuery = "SELECT * FROM " + tableName + " WHERE username=@username";
            SqlCommand cmd = new SqlCommand(selectQuery, con);
            cmd.Parameters.AddWithValue("@username", mail ?? "");
            SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            while (dr.Read())
            {
                per.UserName = (string)dr["username"];
                per.Password = (string)dr["password"];
                per.Id = Convert.ToInt32(dr["id"]);
                per.Name = (string)dr["name"];
                per.FamilyName = (string)dr["familyName"];
                per.Age = Convert.ToDouble(dr["age"]);
                per.Height = Convert.ToDouble(dr["height"]);
                per.Gender = (string)dr["gender"];
                per.Address = (string)dr["address"];
                per.Active = Convert.ToInt32(dr["active"]);
                per.Premium = Convert.ToInt32(dr["premium"]);
                per.Tel = (string)dr["phone"];
                per.Img = (string)dr["img"];
                per.Hobbies = GetHob(per.Id, constring);

            }
            return per;
        }
        catch (Exception ex)
        {
            throw (ex);
        }
        finally
        {
            if (con != null)
            {
                con.Close();
            }
        }
    }

    //--------------------------------------------------------------------------------------------------
    // Create the SqlCommand
    //--------------------------------------------------------------------------------------------------
    private SqlCommand CreateCommand(String CommandSTR, SqlConnection con)
    {
        // Every command built here shares the 10-second timeout. Callers inside a transaction must
        // still set cmd.Transaction themselves.
        SqlCommand cmd = new SqlCommand(); // create the command object
        cmd.Connection = con;              // assign the connection to the command object
        cmd.CommandText = CommandSTR;      // can be Select, Insert, Update, Delete 
        cmd.CommandTimeout = 10;           // Time to wait for the execution' The default is 30 seconds
        cmd.CommandType = System.Data.CommandType.Text; // the type of the command, can also be stored procedure
    
        return cmd;
    }
}
