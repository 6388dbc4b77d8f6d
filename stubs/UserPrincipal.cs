// Stand-in for System.DirectoryServices.AccountManagement, which Mono lacks: only the members that the
// program calls. Current reads the local account database, /etc/shadow, the line of Environment.UserName;
// LastPasswordSet is its third field (days since 1970-01-01), null where that field is empty. Dispose has
// nothing to release.
using System.IO;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public class UserPrincipal : IDisposable
    {
        public DateTime? LastPasswordSet { get; private set; }

        public static UserPrincipal Current
        {
            get
            {
                var Fields = File.ReadLines("/etc/shadow").Select(line => line.Split(':')).First(fields => fields[0] == Environment.UserName);
                return new UserPrincipal { LastPasswordSet = Fields[2] == "" ? (DateTime?)null : new DateTime(1970, 1, 1).AddDays(int.Parse(Fields[2])) };
            }
        }

        public void Dispose() { }
    }
}
