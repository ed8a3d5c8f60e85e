/*
 * Declares ComCore, an empty class with only a parameterless constructor.
 */
namespace NORDELIX.Com
{
    public class ComCore
    {
        public ComCore()
        {
        }
    }
}
