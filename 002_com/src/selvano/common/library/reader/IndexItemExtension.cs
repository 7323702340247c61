/*
 * Wraps an IndexItem supplied at construction and reports its position by forwarding getPos to it.
 */
namespace com.selvano.common.library.reader
{
    public class IndexItemExtension
    {
        readonly IndexItem pItem;

        public IndexItemExtension(IndexItem item)
        {
            pItem = item;
        }

        public int getPos()
        {
            return pItem.getPos();
        }
    }
}
