/*
 * Serves the voting site: login and logout, a member hall that lists panels, panel owners
 * approving or ignoring registration requests, vote casting, election scheduling, and
 * administrator removal of panels and users. Reads mostly go through the injected IUsers service.
 * Most writes open their own databaseEntities1 context, make one SaveChanges call and dispose the
 * context. Session["user"] holds the logged-in member's name and Session["admin"] the
 * administrator's; LogIn sets them, LogOff clears them, and several actions check them before
 * doing anything. Owner-only actions call ownsPanel, which asks IUsers for the caller's created
 * panels on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Linq.Expressions;
using OnlineVoting.Models;


namespace OnlineVoting.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// Data-access service supplied through the constructor, used for panel listings,
        /// registration requests, sign-up and credential checks.
        /// </summary>
        IUsers user;

        public HomeController(IUsers u)
        {
            user = u;
        }
        public ActionResult Index()
        {

            return View();
        }

        public ActionResult About()
        {
            ViewBag.Message = "Your application description page.";

            return View();
        }
        public ActionResult Hall()
        {
            // The three panel lists are looked up by the session name, so a visitor without one is
            // sent to the login page first.
            if (Session["user"] == null) return Redirect("~/Home/LogIn");
            ViewBag.Message = "Your Logged in Hall Page.";
            // All three lists are keyed by the same session name: panels this user created, panels
            // they are registered in, and whatever getAllPanels returns for them.
            ViewBag.createdpanels= user.getCreatedPanels(Session["user"].ToString());
            ViewBag.registeredpanels=user.getRegisteredPanels(Session["user"].ToString());
            ViewBag.allpanels = user.getAllPanels(Session["user"].ToString());
            return View();
        }
  
        public ActionResult Contact()
        {
            ViewBag.Message = "Your contact page.";
           
            return View();
        }

        public ActionResult CreatedPanels(string panel)
        {
            ViewBag.Message = "Your CreatedPanels page";
            ViewBag.panel = panel;
            // Owner view of one panel: pending candidate and voter requests plus its current
            // candidates, all looked up by the panel id from the query string.
            ViewBag.candidatesRequest = user.getRequestedCandidates(panel);
            ViewBag.votersRequest = user.getRequestedVoters(panel);
            ViewBag.panelscandidates = user.getPanelsCandidates(panel);
            return View();
        }

        public ActionResult RegisteredPanels(string panel)
        {
            ViewBag.Message = "Your RegisteredPanels page";
            // Member view of a panel they belong to: its voters and candidates, looked up by panel
            // id.
            ViewBag.voters = user.getPanelsVoters(panel);
            ViewBag.candidates = user.getPanelsCandidates(panel);
            ViewBag.panel = panel;
            return View();
        }

        public ActionResult AllPanels(string panel)
        {
            ViewBag.Message = "Your AllPanels page";
            ViewBag.panel = panel;
            ViewBag.voters = user.getPanelsVoters(panel);
            ViewBag.candidates = user.getPanelsCandidates(panel);
            return View();
        }
        public ActionResult Register()
        {
            
            return View();
        }

        
        public ActionResult Success(User u)
        {
            // If the save fails, the Register form is shown again; on success the user goes to log
            // in.
            if (!user.saveData(u)) return View("Register");
            return Redirect("~/Home/LogIn");
        }

        [ValidateInput(false)]
        public ActionResult LogIn(User u)
        {

            // Credentials are checked first, but a match on the administrator name and password
            // takes priority and stores the name under Session["admin"] rather than
            // Session["user"].
            bool condition = user.IsLoggedIn(u);
            if (u.name == "admin" && u.password=="<ADMIN_PASSWORD>")
            {
                Session["admin"] = u.name;
                return Redirect("~/Home/adminPanel");
            }
            else if (condition)
            {
                // Session["user"] is the key the hall, the request action, voting and ownsPanel
                // all read to identify the caller.
                Session["user"] = u.name;
                return Redirect("~/Home/Hall");
            }

            // A failed login, or a first visit with empty fields, shows the form again.
            return View();
        }

        public ActionResult LogOff()
        {
            // Removes both the member and the admin key in one call.
            Session.RemoveAll();
            return Redirect("~/Home/LogIn");
        }
        public ActionResult createPanel(admin a)
        {
            // The creator's session name becomes the panel's Admin_Id, the same field
            // removeUserAsAdmin matches on. Any failure in the insert or save is swallowed, and
            // the same view is returned either way.
            a.Admin_Id =(string) Session["user"];
            using (databaseEntities1 db = new databaseEntities1()) {

                try {
                db.admins.Add(a);
                db.SaveChanges();
                }
                catch { }
            }

         return View();
        }

        public ActionResult RequestRegister(string panel, string appliedas)
        {
            if (Session["user"] == null) return Redirect("~/Home/LogIn");
            using (databaseEntities1 d = new databaseEntities1())
            {
                // The request records who applied, to which panel, and in which role; appliedas is
                // passed through unchanged to IUsers.RequestRegister.
                RegistrationRequest r = new RegistrationRequest();
                r.Panel_Id = panel;
                r.Registerer_Id = Session["user"].ToString();
                r.AppliedFor = appliedas;
                user.RequestRegister(r);
                return Redirect("~/Home/Hall");
            }
        }

        public ActionResult saveCandidate(string name, string panel)
        {
            // Only the panel's creator may approve requests; anyone else is sent back to the hall.
            if (!ownsPanel(panel)) return Redirect("~/Home/Hall");
            using (databaseEntities1 d = new databaseEntities1())
            {
                try
                {
                    // An approved candidate is also added as a voter of the same panel, so they
                    // can vote as well.
                    Voter v = new Voter();
                    v.Panel_Id = panel;
                    v.Voter_Id = name;
                    // Each step has its own catch so that one failure does not skip the rest;
                    // everything is written by the single SaveChanges below.
                    try
                    {
                        d.Voters.Add(v);
                    }catch { }
                    Candidate c = new Candidate();
                    c.Panel_Id = panel;
                    c.Candidate_Id = name;
                    c.Result = 0;
                    try
                    {
                        d.Candidates.Add(c);
                    }
                    catch { }
                    try
                    {
                        // First throws when no matching request exists; the catch lets the
                        // approval still save the new voter and candidate rows.
                        d.RegistrationRequests.Remove(d.RegistrationRequests.First(m => m.Registerer_Id == name && m.Panel_Id == panel));
                    }catch { }
                    d.SaveChanges();
                }
                catch(Exception)
                {
                }
            }
            // Returns to the owner's panel page, where the updated request and candidate lists are
            // shown.
            return Redirect("~/Home/CreatedPanels?panel=" + panel);
        }

        public ActionResult ignoreCandidate(string name, string panel)
        {
            if (!ownsPanel(panel)) return Redirect("~/Home/Hall");
            using (databaseEntities1 d = new databaseEntities1())
            {
                try
                {
                    // Ignoring only deletes the pending request; if none matches, First throws and
                    // nothing changes.
                    d.RegistrationRequests.Remove(d.RegistrationRequests.First(m => m.Registerer_Id == name && m.Panel_Id == panel));
                    d.SaveChanges();
                }
                catch { }
            }
            return Redirect("~/Home/CreatedPanels?panel=" + panel);
        }

        public ActionResult saveVoter(string name,string panel)
        {
            if (!ownsPanel(panel)) return Redirect("~/Home/Hall");
            using (databaseEntities1 d = new databaseEntities1())
            {
                try
                {
                    // The new voter row and the removal of its request are written by one
                    // SaveChanges call.
                    Voter v = new Voter();
                    v.Voter_Id = name;
                    v.Panel_Id = panel;
                    d.Voters.Add(v);
                    try
                    {
                        d.RegistrationRequests.Remove(d.RegistrationRequests.First(m => m.Registerer_Id == name && m.Panel_Id == panel));
                    }
                    catch { }
                    d.SaveChanges();
                }
                catch
                {
                }
            }
            return Redirect("~/Home/CreatedPanels?panel=" + panel);
        }


        public ActionResult ignoreVoter(string name, string panel)
        {
            if (!ownsPanel(panel)) return Redirect("~/Home/Hall");
            using (databaseEntities1 d = new databaseEntities1())
            {
                try
                {
                    d.RegistrationRequests.Remove(d.RegistrationRequests.First(m => m.Registerer_Id == name && m.Panel_Id == panel));
                    d.SaveChanges();
                }
                catch { }
            }
            return Redirect("~/Home/CreatedPanels?panel=" + panel);
        }
        public string castVote(string Candidate_Id,string panel)
        {
            // Returns the candidate's new tally as text, "0" when the vote is refused, or an empty
            // string when a lookup finds no row or the save throws.
            string result = "";
            string voter = (string)Session["user"];

            try
            {
                using (databaseEntities1 d = new databaseEntities1())
                using (var t = d.Database.BeginTransaction(System.Data.IsolationLevel.Serializable))
                {
                    var v = d.Voters.Where(w => w.Panel_Id == panel && w.Voter_Id== voter).First();
                    DateTime Election_Date = v.Election_Date;
                    DateTime now = DateTime.Now;
                    // Voting is allowed only on the election's calendar day in server local time.
                    // Because the time of day is ignored, an Election_Date stored at midnight
                    // accepts votes from 00:00 to 23:59 that day.
                    if (Election_Date.Year == now.Year && Election_Date.Month == now.Month && Election_Date.Day == now.Day) {
                        if (v.Cast_status==false)
                        {
                            // The cast flag and the candidate's increment are saved and committed
                            // together, so a counted vote is always recorded against its voter.
                            v.Cast_status = true;
                            var c = d.Candidates.Where(w => w.Candidate_Id == Candidate_Id && w.Panel_Id == panel).First();
                            c.Result += 1;
                            result = "" + c.Result;
                            d.SaveChanges();
                            t.Commit();
                        }
                        else
                            result = "" + 0;

                    }
                    else
                    {
                        // Outside the election day the vote is refused with "0", the same reply a
                        // repeat vote gets.
                        result = "" + 0;
                    }

                }
            }
            catch { }

            return result;
        }
        
        public  string setElectionDate(string date, string panel)
        {
            string result;
            // Only the panel's creator may schedule an election; anyone else gets an empty string.
            if (!ownsPanel(panel)) return "";
            try
            {

                // Only the date part of the input is kept, so any time of day given is dropped.
                DateTime d = DateTime.Parse(date).Date;
                DateTime now = DateTime.Now;
                // Days is the whole number of days from now until midnight of the chosen date,
                // truncated. For example, at noon, a date three calendar days ahead is 2.5 days
                // away, giving 2, which is accepted; a date two days ahead gives 1 and is
                // rejected.
                int Days =d.Subtract(now).Days;
                if (Days >= 2&& Days <=15 )
                {
                    using (databaseEntities1 db = new databaseEntities1())
                    {

                        // Scheduling starts a fresh election: every voter of the panel gets the
                        // new date and a reset cast flag, and every candidate's tally returns to
                        // zero, all in one save.
                        var v = db.Voters.Where(w => w.Panel_Id == panel).Select(s => s);
                        foreach (Voter vo in v)
                        {
                            vo.Election_Date = d;
                            vo.Cast_status = false;
                        }
                        var c = db.Candidates.Where(s => s.Panel_Id == panel).Select(s => s);
                        foreach(Candidate ca in c)
                        { ca.Result = 0; }
                        db.SaveChanges();
                        // The message repeats the input string exactly as it was given.
                        result = "Election will be held on " + date;
                    }
                }
                else
                {
                    result = "Invalid date";
                }

            }
            catch
                    {
                // A parse failure and a database error both end here with the same message.
                result = "Invalid Date";
             }
            
            return result;
        }

        public ActionResult adminPanel() {
            // Only a session that logged in with the administrator credentials may see this page.
            if (Session["admin"] == null) return Redirect("~/Home/LogIn");

            using (databaseEntities1 db = new databaseEntities1()) {
                // ToList runs both queries before the context is disposed, so the view receives
                // plain lists.
                var admins = db.admins.Select(s => s);
                ViewBag.allPanels = admins.ToList();
                var users = db.Users.Select(c => c);
                ViewBag.allUsers = users.ToList();
            }

                return View();}
               
        public ActionResult removePanelAsAdmin(string panel) {
                if (Session["admin"] == null) return Redirect("~/Home/LogIn");
                using (databaseEntities1 db = new databaseEntities1()) {
                    // Deletes every row tied to the panel across four tables (its admin record,
                    // candidates, voters and pending requests) in one SaveChanges call.
                    var admins = db.admins.Where(a => a.Panel_Id == panel).Select(a => a);
                    foreach (admin a in admins) {
                        db.admins.Remove(a);
                    }
                    var candidates = db.Candidates.Where(a => a.Panel_Id == panel).Select(a => a);
                    foreach (Candidate a in candidates) {
                        db.Candidates.Remove(a);
                    }
                    var voters = db.Voters.Where(a => a.Panel_Id == panel).Select(a => a);
                    foreach (Voter a in voters) {
                        db.Voters.Remove(a);
                    }
                    var requests = db.RegistrationRequests.Where(a => a.Panel_Id == panel).Select(a => a);
                    foreach (RegistrationRequest a in requests) {
                        db.RegistrationRequests.Remove(a);
                    }
                    db.SaveChanges();
                }


                return Redirect("~/Home/adminPanel");
                        }


        public ActionResult removeUserAsAdmin(string User) {
            if (Session["admin"] == null) return Redirect("~/Home/LogIn");
           
                using (databaseEntities1 db = new databaseEntities1())
                {
                    // Removes the name wherever it is stored: admin rows where it is Admin_Id,
                    // candidacies, voter entries, requests and the account itself. For panels the
                    // user created, only the admin row is removed here; other members' candidate
                    // and voter rows for those panels are left in place.
                    var admins = db.admins.Where(a => a.Admin_Id == User).Select(a => a);
                    foreach (admin a in admins)
                    {
                         db.admins.Remove(a);
                    }
                    var candidates = db.Candidates.Where(a => a.Candidate_Id == User).Select(a => a);
                    foreach (Candidate a in candidates) {
                        db.Candidates.Remove(a);
                    }
                    var voters = db.Voters.Where(a => a.Voter_Id == User).Select(a => a);
                    foreach (Voter a in voters) {
                        db.Voters.Remove(a);
                    }
                    var requests = db.RegistrationRequests.Where(a => a.Registerer_Id == User).Select(a => a);
                    foreach (RegistrationRequest a in requests) {
                        db.RegistrationRequests.Remove(a);
                    }
                    var users = db.Users.Where(a => a.name == User).Select(a => a);
                    foreach (User a in users) {
                        db.Users.Remove(a);
                    }
                    db.SaveChanges();
                }
            

            return Redirect("~/Home/adminPanel");
        }

        bool ownsPanel(string panel)
        {
            // With no session the check returns false without calling the service; otherwise the
            // created-panel list is fetched fresh on each call and searched for the panel id.
            return Session["user"] != null && user.getCreatedPanels(Session["user"].ToString()).Contains(panel);
        }
    }
}
