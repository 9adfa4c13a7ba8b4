/*
 * Gives the four-part version of the assembly that contains this class.
 */
using System.Reflection;

namespace MeldaRix.Client.Windows.Umt.Ui
{
    public static class Globals
    {
        public static string ToolVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }
}
