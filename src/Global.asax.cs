/*
 * Sets up the web application once at startup. It maps the default route, makes MVC build each
 * HomeController with a new Userclass, and runs the schema script against the database.
 */
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using OnlineVoting.Controllers;
using OnlineVoting.Models;

namespace OnlineVoting
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional });
            DependencyResolver.SetResolver(
                t => t == typeof(HomeController) ? new HomeController(new Userclass()) : null,
                t => new object[0]);
            // This runs on every application start, so schema.sql must succeed when its tables
            // already exist.
            using (var db = new databaseEntities1())
                db.Database.ExecuteSqlCommand(File.ReadAllText(Server.MapPath("~/App_Data/schema.sql")));
        }
    }
}
