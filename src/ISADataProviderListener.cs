/*
 * Callback contract for listeners told of provider data changes and of the end of initialization.
 */
namespace Lanralin.Core
{
	public interface ISADataProviderListener
	{
		void SAProviderDataChanged();
		void SAProviderFinishInitialize();
	}
}
