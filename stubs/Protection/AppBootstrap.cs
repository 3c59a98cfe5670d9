// Stand-in for the protector's bootstrap, which prepared its hidden runtime before the protected
// code ran. Nothing of that runtime is here, so this does nothing.
namespace Bootstrap
{
    internal static class AppBootstrap
    {
        internal static void E7wNmHdzgpnlq()
        {
        }
    }
}
