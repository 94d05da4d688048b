/*
 * Output function choices, where None is the default zero and Now is 1.
 */
namespace Obberio.Models.Dynamic
{
    public enum OutputFunction
    {
        None,
        Now
    }
}
