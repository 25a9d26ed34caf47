/*
 * Declares an empty Speech class with only a parameterless constructor.
 */
namespace SharpMedia
{
    public class Speech
    {
        public Speech()
        {
        }
    }
}
