// Stand-in for the protector's hook that SmartUpdateClient's constructor calls on itself. The
// protector's hidden runtime is not here, so this does nothing.
namespace SmartUpdate
{
    internal partial class SmartUpdateClient
    {
        internal static void rowngOfS9TGK6mfvKP(object client)
        {
        }
    }
}
