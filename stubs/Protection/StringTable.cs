// Stand-in for the protector's hidden string table. The protector kept the library's own strings
// out of the code and read them back by offset; that table is not here and is decoded by no one.
// Every offset gives an empty string, so whatever the code built from these strings is empty.
namespace ResourceManager
{
    internal static class StringTable
    {
        internal static string rPJwvgtCqq(int offset)
        {
            return string.Empty;
        }
    }
}
