/*
 * Declares an empty internal Forms class in the System.Windows namespace.
 */
namespace System.Windows
{
    internal class Forms
    {
    }
}
