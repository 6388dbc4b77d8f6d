/*
 * Loads the tray icons from .ico files embedded in the assembly under
 * PasswordExpiryNotifier.Resources. Each property read builds a new Icon from a fresh resource
 * stream.
 */
using System.Drawing;

namespace PasswordExpiryNotifier.Properties
{
    internal static class Resources
    {
        internal static Icon key { get { return Load("key"); } }
        internal static Icon key_red { get { return Load("key_red"); } }
        internal static Icon key_yellow { get { return Load("key_yellow"); } }
        internal static Icon key_green { get { return Load("key_green"); } }

        static Icon Load(string name)
        {
            return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("PasswordExpiryNotifier.Resources." + name + ".ico"));
        }
    }
}
