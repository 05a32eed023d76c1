/*
 * Registers or removes the "ae" URL scheme under HKEY_CLASSES_ROOT, with links of that scheme
 * handed to the program whose path is the first argument. The second argument picks the operation:
 * "0" adds, "1" deletes the whole key tree, and any other value does nothing.
 */
using Microsoft.Win32;

namespace Telbevex.RegisterUri
{
    internal class Program
    {
        private const string OPADD = "0";
        private const string OPDEL = "1";

        static void Main(string[] args)
        {
            // Both arguments are required; with fewer, indexing throws IndexOutOfRangeException.
            string path = args[0];
            string op = args[1];
            RegistryKey root = null;
            switch (op)
            {
                case OPADD:
                    {
                        // An existing key is left untouched, even if its command names another
                        // program.
                        root = Registry.ClassesRoot.OpenSubKey("ae");
                        if (root is null)
                        {
                            root = Registry.ClassesRoot.CreateSubKey("ae");
                            root.SetValue(string.Empty, "URL: ActivityExchange Protocol");
                            // The empty "URL Protocol" value is what marks the key as a URL
                            // scheme.
                            root.SetValue("URL Protocol", string.Empty);
                            root = root.CreateSubKey(@"shell\open\command");
                            // Windows replaces %1 with the full link; the path is quoted so that a
                            // path containing spaces stays whole.
                            root.SetValue(string.Empty, $"\"{path}\" %1");
                        }
                        break;
                    }
                case OPDEL:
                    {
                        // This overload throws if the key does not exist.
                        Registry.ClassesRoot.DeleteSubKeyTree("ae");
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            // Only the add operation sets root, so nothing is closed after delete or an unknown
            // operation.
            if(root is not null)
            {
                root.Close();
            }
        }
    }
}
