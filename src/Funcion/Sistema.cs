/*
 * Finds file locations from assembly metadata: the caller's assembly or the one holding this
 * class, as folder or file name, keeping no state.
 */
using System.IO;
using System.Windows.Forms;
using System.Reflection;
namespace Funcion
{
    public class Sistema
    {
        public Sistema()
        {
        }
        public string AppPath(bool backSlash = false)
        {
            // GetCallingAssembly gives the assembly of whichever method called AppPath, so a call
            // from another library returns that library's folder, not the executable's.
            var result = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
            if (backSlash)
                result += @"\";
            return result;
        }

        public string AppExeName(bool fullPath = false)
        {
            var result = Assembly.GetCallingAssembly().Location;
            var appFile = new FileInfo(result);
            if (fullPath)
                result = appFile.FullName;
            else
                result = appFile.Name;

            return result;
        }

        public string DLLPath(bool backSlash = false)
        {
            // This is always this class's own assembly, whoever calls.
            var result = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (backSlash)
                result += @"\";
            return result;
        }

        public string DLLName(bool fullPath = false)
        {
            var result = Assembly.GetExecutingAssembly().Location;
            var appFile = new FileInfo(result);
            // Name drops the folder but keeps the extension.
            if (fullPath)
                result = appFile.FullName;
            else
                result = appFile.Name;
            return result;
        }

    }
}
