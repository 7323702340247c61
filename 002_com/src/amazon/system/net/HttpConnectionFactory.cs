/*
 * Hands out HTTP connections and reports how many may run in parallel.
 */
namespace com.amazon.system.net
{
	public interface HttpConnectionFactory
	{
		HttpConnection getHttpConnection();
		
		int getMaxParallelConnections();
	}
}
