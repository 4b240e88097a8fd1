/*
 * These are the modes passed to IUnitOfWorkFactory.Create, and the extensions use only Read and
 * ReadWrite.
 */
namespace velneNex.Umbrella.DAL
{
	public enum WorkMode
	{
		Read,
		ReadWrite,
		ReadOnly,
		Local,
		AutoFlush
	}
}
