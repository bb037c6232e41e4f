/*
 * Reads script templates embedded in the assembly, opening a new resource stream on each property
 * access and returning its whole text.
 */
using System.IO;

namespace litext.Properties
{
    //新建脚本的模板，嵌入在程序集里
    internal static class Resource
    {
        internal static string PhpText => Read("litext.Properties.PhpText.php");

        internal static string python => Read("litext.Properties.python.py");

        private static string Read(string name)
        {
            // The name must match the manifest resource name exactly, including its namespace
            // prefix.
            using (StreamReader reader = new StreamReader(typeof(Resource).Assembly.GetManifestResourceStream(name)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
