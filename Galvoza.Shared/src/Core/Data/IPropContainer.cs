/*
 * Contract for setting, fetching by name, listing and deleting named-value properties.
 */
namespace Galvoza.Core.Data
{
	public interface IPropContainer
	{
		void SetProps( NamedValue[] props );
		
		NamedValue[] GetProps( string[] names );
		
		NamedValue[] ListProps();
		
		void DeleteProp( string name );
	}
}
