/*
 * Holds a single static provider that Initialize stores and GetProvider returns, so Initialize
 * must run before any GetProvider call.
 */
using com.amazon.foundation.util.Internal;

namespace com.amazon.kcp.application
{
    public class AssociateInformationProviderFactory
    {
        private static IAssociateInformationProvider provider = null;

        public static IAssociateInformationProvider GetProvider()
        {
            if (AssociateInformationProviderFactory.provider == null)
            {
                throw new IllegalStateException("AssociateInformationProviderFactory has not been initialized!");
            }
            return AssociateInformationProviderFactory.provider;
        }

        /// <summary>
        /// Replaces any earlier provider. Passing null puts the factory back into the uninitialized
        /// state, so later GetProvider calls throw.
        /// </summary>
        public static void Initialize(IAssociateInformationProvider provider)
        {
            AssociateInformationProviderFactory.provider = provider;
        }
    }
}
