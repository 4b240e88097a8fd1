/*
 * A single parameterless Invalidate call; implementers decide what it does.
 */
namespace velneNex.Umbrella
{
    public interface IInvalidatable
    {
        void Invalidate();
    }
}
