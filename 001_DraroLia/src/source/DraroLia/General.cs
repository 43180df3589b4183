/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace DraroLia
{
    public class General
    {
        public General() { }
    }
}
