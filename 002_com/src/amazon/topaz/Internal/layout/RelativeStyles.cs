/*
 * Computes, for one layout object, three inherited layout settings (pack mode, float side,
 * zoomable) from its own style and its parent's values, and compares two such sets. The default
 * constructor gives the root values. The three-argument constructor applies explicit style
 * attributes first and falls back to the parent's values otherwise.
 */
using com.amazon.topaz.styles;
using com.selvano.common.log;

namespace com.amazon.topaz.Internal.layout
{
	/// <summary>
	/// Styles specific to objects that support relative layout
	/// </summary>
	sealed class RelativeStyles
	{
		public class Pack
		{
			public const int P_SHRINK   = 0;
			public const int P_CONDENSE = 1;

			public Pack() {}
		};

		public class FloatSide
		{
			public const int F_NONE    = 0;
			public const int F_LEFT    = 1;
			public const int F_RIGHT   = 2;

			public FloatSide() {}
		};

		internal RelativeStyles()
		{
			pack = Pack.P_SHRINK;
			floatside = FloatSide.F_NONE;
			zoomable = false;
		}

		/// <summary>
		/// parent must be non-null: parent.zoomable is read on every call, and parent.pack whenever
		/// no pack attribute decides the mode.
		/// </summary>
		internal RelativeStyles( Style style, RelativeStyles parent, bool parentIsRelative )
		{
			// Under a relative parent that condenses, the child is forced to shrink even if its
			// own style asks for condense.
			if ( style.hasAttribute( TopazStrings.STYLEATTRIB_PACK, TopazStrings.STYLE_PACK_SHRINK ) ||
				 ( parentIsRelative && parent.pack == Pack.P_CONDENSE ) )
			{
				pack = Pack.P_SHRINK;
			}
			else if ( style.hasAttribute( TopazStrings.STYLEATTRIB_PACK, TopazStrings.STYLE_PACK_CONDENSE ) )
			{
				pack = Pack.P_CONDENSE;
			}
			else
			{
				pack = parent.pack;
			}

			zoomable = StyleHelpers.StringToBool(
				( (string) style.@get( TopazStrings.STYLEATTRIB_ZOOMABLE ) ), parent.zoomable );

			// Any object under a relative parent gets no float side, whatever its style says.
			if ( style.hasAttribute( TopazStrings.STYLEATTRIB_FLOAT, TopazStrings.STYLE_FLOAT_NONE ) ||
				 parentIsRelative )
			{
				floatside = FloatSide.F_NONE;
			}
			else if ( style.hasAttribute( TopazStrings.STYLEATTRIB_FLOAT, TopazStrings.STYLE_FLOAT_LEFT ) )
			{
				floatside = FloatSide.F_LEFT;
			}
			else if ( style.hasAttribute( TopazStrings.STYLEATTRIB_FLOAT, TopazStrings.STYLE_FLOAT_RIGHT ) )
			{
				floatside = FloatSide.F_RIGHT;
			}
			else
			{
				floatside = parent.floatside;
			}
		}

		public bool isCompatible( RelativeStyles other )
		{
			// Checks run in the order pack, float side, zoomable, and only the first mismatch is
			// logged before returning false.
			if ( pack != other.pack )
			{
				Log.log( 2, "TOPAZ STYLE COMPATIBILITY: Pack mismatch." );
				return false;
			}
			if ( floatside != other.floatside )
			{
				Log.log( 2, "TOPAZ STYLE COMPATIBILITY: Float side mismatch." );
				return false;
			}
			if ( zoomable != other.zoomable )
			{
				Log.log( 2, "TOPAZ STYLE COMPATIBILITY: Zoomable mismatch." );
				return false;
			}

			return true;
		}

		//
		// FIELDS
		//

		internal readonly int pack;
		public readonly int floatside;
		public readonly bool zoomable;
	};
}
