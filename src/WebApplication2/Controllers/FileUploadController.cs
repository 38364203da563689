/*
 * Saves every file of a multipart POST into the site's usersImages folder and answers 201 Created
 * with the relative path of each saved file. The form field name is prepended to each file's own
 * name. For example, a name of "u7_" and a file "C:\pics\a.jpg" is saved as "u7_a.jpg".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Web;
using System.Web.Http;
using System.IO;
using System.Web.Hosting;

namespace WebApplication2.Controllers
{
    public class FileUploadController : ApiController
    {
        [HttpPost]
        public HttpResponseMessage Post()
        {
            List<string> list = new List<string>();

            //הקריאה הראשונה
            HttpContext httpContext = HttpContext.Current;
            if (httpContext.Request.Files.Count > 0)
            {
                //הקריאה השניה

                for (int i = 0; i < httpContext.Request.Files.Count; i++)
                {
                    //הקריאה השלישית

                    HttpPostedFile postedFile = httpContext.Request.Files[i];
                    // A missing name field is null and adds nothing to the file name.
                    string prefix= httpContext.Request.Form["name"];
                    if (postedFile != null)
                    {
                        //הקריאה הרביעית
                        string fileName = Path.GetFileName(prefix + postedFile.FileName.Split('\\').Last());
                        var filePath = Path.Combine(HostingEnvironment.MapPath("~/usersImages"), fileName);
                        postedFile.SaveAs(filePath);
                        // The listed path points one level up into the same folder the file was
                        // saved in.
                        list.Add("../usersImages/" + fileName);
                    }
                }
            }
            // Sent even when no files arrive, in which case the list is empty.
            return Request.CreateResponse(HttpStatusCode.Created, list);
        }
    }
}
