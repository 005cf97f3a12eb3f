using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Moq;
using OnlineVoting.Controllers;
using OnlineVoting.Models;
using Xunit;

namespace OnlineVoting.Tests
{
    public class HomeControllerTests
    {
        readonly Dictionary<string, object> session = new Dictionary<string, object>();
        readonly HomeController home = new HomeController(new Userclass());

        public HomeControllerTests()
        {
            var dir = Path.Combine(Path.GetTempPath(), "OnlineVoting.Tests");
            Directory.CreateDirectory(dir);
            File.Delete(Path.Combine(dir, "OnlineVoting.sqlite"));
            AppDomain.CurrentDomain.SetData("DataDirectory", dir);
            using (var db = new databaseEntities1())
                db.Database.ExecuteSqlCommand(File.ReadAllText("schema.sql"));
            var state = new Mock<HttpSessionStateBase>();
            state.Setup(s => s[It.IsAny<string>()]).Returns((string k) => session.TryGetValue(k, out var v) ? v : null);
            state.SetupSet(s => s[It.IsAny<string>()] = It.IsAny<object>()).Callback((string k, object v) => session[k] = v);
            state.Setup(s => s.RemoveAll()).Callback(session.Clear);
            var context = new Mock<HttpContextBase>();
            context.Setup(c => c.Session).Returns(state.Object);
            home.ControllerContext = new ControllerContext(context.Object, new RouteData(), home);
        }

        [Fact]
        public void RegisteredUserLogsInToHall()
        {
            home.Success(new User { name = "alice", password = "pw", CNIC = "1" });
            var result = Assert.IsType<RedirectResult>(home.LogIn(new User { name = "alice", password = "pw" }));
            Assert.Equal("~/Home/Hall", result.Url);
            Assert.Equal("alice", session["user"]);
        }

        [Fact]
        public void WrongPasswordGivesLogInViewBack()
        {
            home.Success(new User { name = "alice", password = "pw" });
            Assert.IsType<ViewResult>(home.LogIn(new User { name = "alice", password = "bad" }));
            Assert.Empty(session);
        }

        [Fact]
        public void AdminLogsInToAdminPanel()
        {
            var result = Assert.IsType<RedirectResult>(home.LogIn(new User { name = "admin", password = "<ADMIN_PASSWORD>" }));
            Assert.Equal("~/Home/adminPanel", result.Url);
        }
    }
}
