/*
 * A contract for running raw SQL with positional params arguments: commands return an int, and
 * queries return typed sequences.
 */
using System.Collections;
using System.Collections.Generic;
namespace velneNex.Umbrella.DAL
{
	public interface ISqlRepository
	{
		int ExecuteSqlCommand(string command, params object[] parameters);
		IEnumerable<TResult> ExecuteSqlQuery<TResult>(string sql, params object[] parameters);
		/// <summary>
		/// A non-generic overload for when the element type is known only at runtime.
		/// </summary>
		IEnumerable ExecuteSqlQuery(System.Type elementType, string sql, params object[] parameters);
	}
}
