/*
 * Non-generic list contract that adds bulk insertion from an object array.
 */
using System.Collections;

namespace PluginInterface
{
	public interface IItemCollection : IList, ICollection, IEnumerable
	{
		void AddRange(object[] value);
	}
}
