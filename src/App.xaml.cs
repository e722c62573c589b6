/*
 * Declares the application class with three internal string constants, a key, a secret and a
 * callback URL, readable anywhere in the assembly.
 */
namespace NORRIRA.Equipment.SocialNetwork.App
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : System.Windows.Application
    {
        internal const string AppKey = "YOUR_APP_KEY";
        internal const string AppSecret = "YOUR_APP_SECRET";
        internal const string CallbackUrl = "http://callback.example/nt/";
    }
}
