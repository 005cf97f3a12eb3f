// Stand-in for Microsoft.AspNet.Identity.EntityFramework, which no registry here serves.
// It holds only what src/Models/ApplicationModel.cs uses: IdentityUser and IdentityDbContext<TUser>(string).
using System.Data.Entity;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityUser
    {
    }

    public class IdentityDbContext<TUser> : DbContext where TUser : IdentityUser
    {
        public IdentityDbContext(string nameOrConnectionString)
            : base(nameOrConnectionString)
        {
        }
    }
}
