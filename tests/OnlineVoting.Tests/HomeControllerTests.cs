/*
 * Runs HomeController actions in sequence against a real database. xUnit builds a new instance for
 * each test, so the constructor gives every test an empty database file under a temp
 * DataDirectory, reruns schema.sql and wires a mocked session whose reads and writes go to the
 * session dictionary. Tests pick the logged-in user with As or AsAdmin and call actions. They then
 * check results through ViewData via Bag and through fresh contexts via Db. Change edits rows that
 * no action reaches, and the two scenario helpers build the shared panel setups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        /// <summary>
        /// Backs the mocked session, so tests can read what actions stored and As can log a user in
        /// without calling LogIn.
        /// </summary>
        readonly Dictionary<string, object> session = new Dictionary<string, object>();
        /// <summary>
        /// Built the same way as the resolver in Application_Start builds it.
        /// </summary>
        readonly HomeController home = new HomeController(new Userclass());

        public HomeControllerTests()
        {
            var dir = Path.Combine(Path.GetTempPath(), "OnlineVoting.Tests");
            Directory.CreateDirectory(dir);
            // Deleting a missing file does not throw, so the first run works too.
            File.Delete(Path.Combine(dir, "OnlineVoting.sqlite"));
            AppDomain.CurrentDomain.SetData("DataDirectory", dir);
            using (var db = new databaseEntities1())
                db.Database.ExecuteSqlCommand(File.ReadAllText("schema.sql"));
            var state = new Mock<HttpSessionStateBase>();
            // A missing key reads as null, as in a real session, which actions use to tell that
            // nobody is logged in.
            state.Setup(s => s[It.IsAny<string>()]).Returns((string k) => session.TryGetValue(k, out var v) ? v : null);
            state.SetupSet(s => s[It.IsAny<string>()] = It.IsAny<object>()).Callback((string k, object v) => session[k] = v);
            // LogOff relies on RemoveAll, and LogOffClearsSession checks that the dictionary ends
            // empty.
            state.Setup(s => s.RemoveAll()).Callback(session.Clear);
            var context = new Mock<HttpContextBase>();
            context.Setup(c => c.Session).Returns(state.Object);
            // Without this context the controller's Session would be null.
            home.ControllerContext = new ControllerContext(context.Object, new RouteData(), home);
        }

        [Fact]
        public void RegisteredUserLogsInToHall()
        {
            home.Success(new User { name = "alice", password = "pw", CNIC = "1" });
            // The stored password differs from the one given, so Success transforms it before
            // saving.
            Assert.NotEqual("pw", Db(db => db.Users.Single().password));
            // A second registration with the same name gets a view back instead of a redirect.
            Assert.IsType<ViewResult>(home.Success(new User { name = "alice", password = "other" }));
            var result = Assert.IsType<RedirectResult>(home.LogIn(new User { name = "alice", password = "pw" }));
            Assert.Equal("~/Home/Hall", result.Url);
            Assert.Equal("alice", session["user"]);
        }

        [Fact]
        public void WrongPasswordGivesLogInViewBack()
        {
            home.Success(new User { name = "alice", password = "pw" });
            Assert.IsType<ViewResult>(home.LogIn(new User { name = "alice", password = "bad" }));
            // A failed login must leave the user logged out.
            Assert.Empty(session);
        }

        [Fact]
        public void AdminLogsInToAdminPanel()
        {
            Assert.Equal("~/Home/adminPanel", Assert.IsType<RedirectResult>(AsAdmin()).Url);
        }

        void As(string name) => session["user"] = name;

        /// <summary>
        /// Logs in as the account named admin, which LogIn sends to adminPanel instead of Hall.
        /// AdminPanelListsPanelsAndUsers shows this works with no admin row in Users.
        /// </summary>
        ActionResult AsAdmin() => home.LogIn(new User { name = "admin", password = "<ADMIN_PASSWORD>" });

        /// <summary>
        /// Reads what the last action put in ViewData. The cast throws if the action stored another
        /// type.
        /// </summary>
        T Bag<T>(string key) => (T)home.ViewData[key];

        /// <summary>
        /// Each read opens its own context, so it sees only what the controller saved.
        /// </summary>
        static T Db<T>(Func<databaseEntities1, T> read)
        {
            using (var db = new databaseEntities1())
                return read(db);
        }

        /// <summary>
        /// Sets state that no action exposes, such as cast status or a result, and saves it at
        /// once.
        /// </summary>
        static void Change(Action<databaseEntities1> change)
        {
            using (var db = new databaseEntities1())
            {
                change(db);
                db.SaveChanges();
            }
        }

        // Panel P of ann, asked to join by bob as candidate and cat as voter; ann is logged in.
        void BobAndCatAskToJoinAnnsP()
        {
            As("ann");
            home.createPanel(new admin { Panel_Id = "P" });
            As("bob");
            home.RequestRegister("P", "candidate");
            As("cat");
            home.RequestRegister("P", "voter");
            As("ann");
        }

        // Panel P of ann, with bob approved as candidate and cat as voter.
        void PanelWithCandidateAndVoter()
        {
            BobAndCatAskToJoinAnnsP();
            // Approval works only because ann, P's creator, is the session user at this point.
            home.saveCandidate("bob", "P");
            home.saveVoter("cat", "P");
        }

        [Fact]
        public void LogOffClearsSession()
        {
            As("ann");
            Assert.Equal("~/Home/LogIn", Assert.IsType<RedirectResult>(home.LogOff()).Url);
            Assert.Empty(session);
        }

        [Fact]
        public void CreatePanelStoresItWithSessionUserAsAdmin()
        {
            As("ann");
            home.createPanel(new admin { Panel_Id = "P" });
            var panel = Db(db => db.admins.Single());
            Assert.Equal(new[] { "P", "ann" }, new[] { panel.Panel_Id, panel.Admin_Id });
        }

        [Fact]
        public void HallListsCreatedAndVotedPanelsAndLeavesVotedOutOfTheOthers()
        {
            // Without a session user, Hall sends the visitor to LogIn.
            Assert.Equal("~/Home/LogIn", Assert.IsType<RedirectResult>(home.Hall()).Url);
            As("ann");
            home.createPanel(new admin { Panel_Id = "Mine" });
            // ann asks to join Voted before it exists. bob creates it and then approves her, which
            // shows that requests are not checked against panels.
            home.RequestRegister("Voted", "voter");
            As("bob");
            home.createPanel(new admin { Panel_Id = "Voted" });
            home.createPanel(new admin { Panel_Id = "Other" });
            home.saveVoter("ann", "Voted");
            As("ann");
            home.Hall();
            Assert.Equal(new[] { "Mine" }, Bag<List<string>>("createdpanels"));
            Assert.Equal(new[] { "Voted" }, Bag<List<string>>("registeredpanels"));
            // Voted, where ann is a voter, is left out of the other panels.
            Assert.Equal(new[] { "Mine", "Other" }, Bag<List<string>>("allpanels"));
        }

        [Fact]
        public void RequestsAreListedByWhatTheyApplyFor()
        {
            BobAndCatAskToJoinAnnsP();
            home.CreatedPanels("P");
            Assert.Equal(new[] { "bob" }, Bag<List<string>>("candidatesRequest"));
            Assert.Equal(new[] { "cat" }, Bag<List<string>>("votersRequest"));
            // getAdminsRequest gives the candidate requesters, the same name as candidatesRequest.
            Assert.Equal(new[] { "bob" }, new Userclass().getAdminsRequest("P"));
        }

        [Fact]
        public void SaveCandidateMakesCandidateAndVoterAndRemovesRequest()
        {
            BobAndCatAskToJoinAnnsP();
            As("bob");
            home.saveCandidate("bob", "P");
            // bob is not P's creator, so his approval changes nothing.
            Assert.Equal(0, Db(db => db.Candidates.Count()));
            As("ann");
            Assert.Equal("~/Home/CreatedPanels?panel=P", Assert.IsType<RedirectResult>(home.saveCandidate("bob", "P")).Url);
            Assert.Equal("bob", Db(db => db.Candidates.Single(c => c.Panel_Id == "P").Candidate_Id));
            // Approving a candidate also adds them as a voter.
            Assert.Equal("bob", Db(db => db.Voters.Single(v => v.Panel_Id == "P").Voter_Id));
            // Only cat's request is left; bob's was removed when he was approved.
            Assert.Equal("cat", Db(db => db.RegistrationRequests.Single().Registerer_Id));
        }

        [Fact]
        public void SaveVoterMakesVoterOnlyAndRemovesRequest()
        {
            BobAndCatAskToJoinAnnsP();
            home.saveVoter("cat", "P");
            Assert.Equal("cat", Db(db => db.Voters.Single(v => v.Panel_Id == "P").Voter_Id));
            Assert.Equal(0, Db(db => db.Candidates.Count()));
            Assert.Equal("bob", Db(db => db.RegistrationRequests.Single().Registerer_Id));
        }

        [Fact]
        public void IgnoreRemovesTheRequestOnly()
        {
            BobAndCatAskToJoinAnnsP();
            home.ignoreCandidate("bob", "P");
            home.ignoreVoter("cat", "P");
            // Both requests are gone and no voter or candidate was made.
            Assert.Equal(0, Db(db => db.RegistrationRequests.Count() + db.Candidates.Count() + db.Voters.Count()));
        }

        [Fact]
        public void RegisteredAndAllPanelsShowVotersAndCandidates()
        {
            PanelWithCandidateAndVoter();
            home.RegisteredPanels("P");
            // bob shows up as a voter because saveCandidate added him as one.
            Assert.Equal(new[] { "bob", "cat" }, Bag<List<string>>("voters"));
            Assert.Equal("bob", Bag<List<Candidate>>("candidates").Single().Candidate_Id);
            home.AllPanels("P");
            Assert.Equal(new[] { "bob", "cat" }, Bag<List<string>>("voters"));
            Assert.Equal("bob", Bag<List<Candidate>>("candidates").Single().Candidate_Id);
        }

        [Fact]
        public void SetElectionDateTakesTwoToFifteenDaysAhead()
        {
            PanelWithCandidateAndVoter();
            // Marks a cast vote and a nonzero result so the test can see that setting a date
            // resets them.
            Change(db => { db.Voters.First().Cast_status = true; db.Candidates.First().Result = 5; });
            var date = DateTime.Today.AddDays(3).ToString("yyyy-MM-dd");
            As("bob");
            // Someone other than P's creator gets an empty string and nothing changes.
            Assert.Equal("", home.setElectionDate(date, "P"));
            Assert.Equal(5, Db(db => db.Candidates.Single().Result));
            As("ann");
            Assert.Equal("Election will be held on " + date, home.setElectionDate(date, "P"));
            Assert.All(Db(db => db.Voters.ToList()), v => Assert.Equal(DateTime.Today.AddDays(3), v.Election_Date));
            Assert.Equal(0, Db(db => db.Voters.Count(v => v.Cast_status)));
            Assert.Equal(0, Db(db => db.Candidates.Single().Result));
            // Of the tested offsets, 3 days ahead is accepted while 1 and 30 days are rejected.
            Assert.Equal("Invalid date", home.setElectionDate(DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), "P"));
            Assert.Equal("Invalid date", home.setElectionDate(DateTime.Today.AddDays(30).ToString("yyyy-MM-dd"), "P"));
            // A string that is not a date gets a different message, with a capital D.
            Assert.Equal("Invalid Date", home.setElectionDate("soon", "P"));
        }

        [Fact]
        public void CastVoteCountsOnceAndOnlyOnTheElectionDay()
        {
            PanelWithCandidateAndVoter();
            home.setElectionDate(DateTime.Today.AddDays(3).ToString("yyyy-MM-dd"), "P");
            As("dan");
            home.RequestRegister("P", "candidate");
            As("ann");
            home.saveCandidate("dan", "P");
            // Only cat's election day becomes today. bob keeps the date three days ahead that
            // setElectionDate gave every voter of P.
            Change(db => db.Voters.Single(v => v.Voter_Id == "cat").Election_Date = DateTime.Today);
            session.Clear();
            // Without a session user the vote is refused with an empty string.
            Assert.Equal("", home.castVote("dan", "P"));
            As("cat");
            Assert.Equal("1", home.castVote("dan", "P"));
            // After cat's first vote, a second one returns 0 and is not counted.
            Assert.Equal("0", home.castVote("dan", "P"));
            As("bob");
            // bob's election day is not today, so his vote is refused.
            Assert.Equal("0", home.castVote("dan", "P"));
            Assert.Equal(1, Db(db => db.Candidates.Single(c => c.Candidate_Id == "dan").Result));
        }

        [Fact]
        public void AdminPanelListsPanelsAndUsers()
        {
            home.Success(new User { name = "ann", password = "pw" });
            As("ann");
            home.createPanel(new admin { Panel_Id = "P" });
            // ann is not the admin, so adminPanel sends her to LogIn.
            Assert.Equal("~/Home/LogIn", Assert.IsType<RedirectResult>(home.adminPanel()).Url);
            AsAdmin();
            home.adminPanel();
            Assert.Equal("P", Bag<List<admin>>("allPanels").Single().Panel_Id);
            // Only ann is listed because the admin login did not add a Users row.
            Assert.Equal("ann", Bag<List<User>>("allUsers").Single().name);
        }

        [Fact]
        public void RemovePanelAsAdminRemovesItsCandidatesVotersAndRequests()
        {
            PanelWithCandidateAndVoter();
            As("dan");
            home.RequestRegister("P", "voter");
            home.createPanel(new admin { Panel_Id = "Q" });
            home.removePanelAsAdmin("P");
            // dan is not the admin, so both panels remain.
            Assert.Equal(2, Db(db => db.admins.Count()));
            AsAdmin();
            home.removePanelAsAdmin("P");
            Assert.Equal("Q", Db(db => db.admins.Single().Panel_Id));
            // Removing P also removes its candidates, voters and requests, while Q stays.
            Assert.Equal(0, Db(db => db.Candidates.Count() + db.Voters.Count() + db.RegistrationRequests.Count()));
        }

        [Fact]
        public void RemoveUserAsAdminRemovesItsPanelsCandidaciesVotesAndRequests()
        {
            home.Success(new User { name = "ann", password = "pw" });
            home.Success(new User { name = "bob", password = "pw" });
            PanelWithCandidateAndVoter();
            As("bob");
            // bob asks to join R, a panel that does not exist, so his request rows reach beyond P.
            home.RequestRegister("R", "voter");
            home.createPanel(new admin { Panel_Id = "Q" });
            AsAdmin();
            home.removeUserAsAdmin("bob");
            Assert.Equal("ann", Db(db => db.Users.Single().name));
            Assert.Equal("P", Db(db => db.admins.Single().Panel_Id));
            Assert.Equal("cat", Db(db => db.Voters.Single().Voter_Id));
            // Removing bob removes his panel Q, his candidacy and voter row in P and his requests.
            // cat's voter row and ann's panel stay.
            Assert.Equal(0, Db(db => db.Candidates.Count() + db.RegistrationRequests.Count()));
        }

        [Fact]
        public void AboutAndContactGiveTheirMessage()
        {
            Assert.Equal("Your application description page.", Assert.IsType<ViewResult>(home.About()).ViewData["Message"]);
            Assert.Equal("Your contact page.", Assert.IsType<ViewResult>(home.Contact()).ViewData["Message"]);
        }
    }
}
