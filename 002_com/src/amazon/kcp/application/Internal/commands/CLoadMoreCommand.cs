/*
 * Abstract command base that adds one query, isReusingModel, to CCommand and leaves execute to
 * subclasses.
 */
using com.amazon.kcp.application;

namespace com.amazon.kcp.application.Internal.commands
{

    public abstract class CLoadMoreCommand : CCommand
    {
        public abstract override void execute();
        public abstract bool isReusingModel();

        protected CLoadMoreCommand()
        {
        }
    }
}
