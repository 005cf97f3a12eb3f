/*
 * Stores and checks user accounts, and reads panel, voter, candidate and registration-request data
 * through the databaseEntities1 context. Each method opens its own context and disposes it before
 * returning, so calls share no state and lists come back fully loaded. saveData stores passwords
 * as a salted PBKDF2 string, and IsLoggedIn verifies them by reading the salt back from that same
 * string. The plain classes below are the row shapes the queries use, and IUsers lists the
 * operations Userclass offers.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace OnlineVoting.Models
{
    public class Userclass : IUsers
    {
        /// <summary>
        /// Hashes the password in place before adding the user, so afterwards the caller's User
        /// object holds the stored salted string. Any failure, including a save error, comes back
        /// as false rather than as an exception.
        /// </summary>
        public bool saveData(User u)
        {
            using (var db = new databaseEntities1())
            {
                try
               {
                    // A fresh 16-byte salt per user means two users with the same password get
                    // different stored strings.
                    var salt = new byte[16];
                    using (var random = RandomNumberGenerator.Create()) random.GetBytes(salt);
                    u.password = hash(u.password, salt);
                    db.Users.Add(u);
                    db.SaveChanges();
                    return true;
                }
                catch { return false; }
            }

        }
        /// <summary>
        /// Returns "salt:key" with both parts in Base64. A 16-byte salt encodes to 24 characters
        /// and the 32-byte key to 44, so the whole string is 69 characters. A null password gives
        /// null.
        /// </summary>
        static string hash(string password, byte[] salt)
        {
            if (password == null) return null;
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, 10000, HashAlgorithmName.SHA256))
                return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(pbkdf2.GetBytes(32));
        }
        public bool IsLoggedIn(User u)
        {
            using (var db = new databaseEntities1())
            {
                // ToList pulls the stored strings into memory first, because hash cannot run
                // inside the database query. The salt prefix of each stored value is used to
                // rehash the entered password, and any exact match counts as logged in.
                if (db.Users.Where(m => m.name == u.name).Select(m => m.password).ToList().Count(p => p == hash(u.password, Convert.FromBase64String(p.Split(':')[0]))) > 0)
                    return true;
                else
                    return false;
            }
        }
        public List<string> getCreatedPanels(string name)
        {
            using(var db = new databaseEntities1())
            {
                return db.admins.Where(m => m.Admin_Id == name).Select(m => m.Panel_Id).ToList();
            }
        }
        public List<string> getRegisteredPanels(string name)
        {
            using (var db = new databaseEntities1())
            {
                return db.Voters.Where(m => m.Voter_Id == name).Select(m => m.Panel_Id).ToList();
            }
        }
        /// <summary>
        /// Starts from every panel id in admins and removes each panel the user is already a voter
        /// in. List.Remove drops only one occurrence per voter row, so a panel listed twice in
        /// admins still appears once after a single removal.
        /// </summary>
        public List<string> getAllPanels(string name)
        {
            using (var db = new databaseEntities1())
            {
                var createdlist = db.admins.Select(m => m.Panel_Id).ToList();
                var votedIdslist = db.Voters.Where(m => m.Voter_Id == name).Select(m => m.Panel_Id).ToList();
                foreach(string x in votedIdslist)
                {
                    createdlist.Remove(x);
                }
                return createdlist;
            }
        }
        public List<Candidate> getPanelsCandidates(string panel)
        {
            using (var db = new databaseEntities1())
            {
                return db.Candidates.Where(a => a.Panel_Id == panel).ToList();
            }
        }
        public List<string> getPanelsVoters(string panel)
        {
            using (var db = new databaseEntities1())
            {
                return db.Voters.Where(m => m.Panel_Id == panel).Select(m => m.Voter_Id).ToList();
            }
        }
        /// <summary>
        /// Save errors are swallowed, so the caller gets no sign that the request was not stored.
        /// </summary>
        public void RequestRegister(RegistrationRequest reg)
        {
            using (var db = new databaseEntities1())
            {
                try
                {
                    db.RegistrationRequests.Add(reg);
                    db.SaveChanges();
                }
                catch { }
            }
           
        }
        public List<string> getAdminsRequest(string panel)
        {
            using(var db = new databaseEntities1())
            {
                return db.RegistrationRequests.Where(m => m.Panel_Id == panel && m.AppliedFor=="candidate").Select(m => m.Registerer_Id).ToList();
            }
        }
        public List<string> getRequestedCandidates(string panel)
        {
            using (var db = new databaseEntities1())
            {
                return db.RegistrationRequests.Where(m => m.Panel_Id == panel && m.AppliedFor=="candidate").Select(m => m.Registerer_Id).ToList();
            }
        }
        /// <summary>
        /// AppliedFor is compared exactly, so only the lowercase value "voter" matches.
        /// </summary>
        public List<string> getRequestedVoters(string panel)
        {
            using (var db = new databaseEntities1())
            {
                return db.RegistrationRequests.Where(m => m.Panel_Id == panel && m.AppliedFor == "voter").Select(m => m.Registerer_Id).ToList();
            }
        }
        

    }
    public class RegistrationRequest
    {
        public string Panel_Id { get; set; }
        public string Registerer_Id { get; set; }
        public string AppliedFor { get; set; }
    }
    public class User
    {
        [Required(ErrorMessage = "Name Required")]
        public string name { get; set; }
        [Required(ErrorMessage = "Password Required")]
        public string password { get; set; }
        public string CNIC { get; set; }
    }
    public class admin
    {
        public string Admin_Id { get; set; }
        public string Panel_Id { get; set; }
    }
    public class Candidate
    {
        public string Panel_Id { get; set; }
        public string Candidate_Id { get; set; }
        public int? Result { get; set; }
    }
    public class Voter
    {
        public string Panel_Id { get; set; }
        public string Voter_Id { get; set; }
        public bool Cast_status { get; set; }
        public System.DateTime Election_Date { get; set; }
    }

    public interface IUsers
    {
        bool saveData(User u);
        bool IsLoggedIn(User u);
        List<string>getCreatedPanels(string name);
        List<string> getRegisteredPanels(string name);
        List<string> getAllPanels(string name);
        List<Candidate> getPanelsCandidates(string panel);
        List<string> getPanelsVoters(string panel);
        void RequestRegister(RegistrationRequest reg);
        List<string> getAdminsRequest(string panel);
        List<string> getRequestedCandidates(string panel);
        List<string> getRequestedVoters(string panel);
        
    }
}
