/*
 * A rule checks updated against existing, which is null on create.
 */
using velneNex.Umbrella.Entities;

namespace velneNex.Umbrella.Business.Rules
{
    public interface IBusinessRule
    {
        void Execute( Entity updated, Entity existing );
    }
}
