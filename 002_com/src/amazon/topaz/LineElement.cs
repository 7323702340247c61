/*
 * Holds one laid-out item of a line: its item ID, its position, whether it is an open multiline
 * link, and its callbacks. The constructor copies the position rectangle and wraps the callback
 * list with Collections.unmodifiableList, using an empty ArrayList when none is given.
 */
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.system.drawing;

namespace com.amazon.topaz
{
	public class LineElement
	{
	    private bool _isOpenMultilineLink;
	    private readonly int itemID;
	    private readonly Rectangle pos;
	    private readonly List unmodifiableCallbacks;

	    public LineElement(int itemID, Rectangle pos, bool isOpenMultilineLink, List callbacks)
			{
	        this.itemID = itemID;
	        this.pos = new Rectangle(pos);
	        _isOpenMultilineLink = isOpenMultilineLink;
	        if (callbacks != null)
				{
	            unmodifiableCallbacks = Collections.unmodifiableList(callbacks);
				}
				else
				{
	            unmodifiableCallbacks = Collections.unmodifiableList(new ArrayList());
				}
			}

	    public List getCallbacks()
			{
	        return unmodifiableCallbacks;
			}

	    public int getItemID()
			{
	        return itemID;
			}

	    public Rectangle getPos()
			{
	        // Returns the stored rectangle itself, not a copy, so a caller that changes it changes
	        // this element.
	        return pos;
			}

	    public bool isOpenMultilineLink()
			{
	        return _isOpenMultilineLink;
			}
		}
	}
