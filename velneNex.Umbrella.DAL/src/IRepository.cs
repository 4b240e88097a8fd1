/*
 * A generic repository contract that pairs queries shaped by a LoadSchema with create, delete and
 * update of single entities.
 */
using velneNex.Umbrella.Loading;
using System.Linq;
namespace velneNex.Umbrella.DAL
{
	public interface IRepository<T>
	{
		IQueryable<T> Query(LoadSchema schema);
		void Create(T entity);
		void Delete(T entity);
		void Update(T entity);
	}
}
