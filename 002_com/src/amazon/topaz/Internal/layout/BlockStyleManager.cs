/*
 * Extends a container's style rule with context keys so the style sheet can match on the preceding
 * rule and on the parent rule. recordMatchRule stores finished rules by their match-rule key.
 * buildMatchRule copies the stored rule with the same key into _after_ and _after_same_ entries
 * and the parent rule into _parent_ and _parent_same_ entries, adding only keys the style sheet
 * uses.
 */
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.topaz.Internal.book;
using com.amazon.topaz.styles;

namespace com.amazon.topaz.Internal.layout {

	public class BlockStyleManager {
		private static string _AFTER_ = "_after_";
		private static string _AFTER_SAME_ = "_after_same_";
		private static string _PARENT_ = "_parent_";
		private static string _PARENT_SAME_ = "_parent_same_";

		private readonly Map _afterMap = new TreeMap(BinaryTree.getStringComparator());

		private readonly Set _ruleKeysUsed;

		private readonly StyleSheet _styleSheet;

		public BlockStyleManager(StyleSheet ss) {
			_styleSheet = ss;
			_ruleKeysUsed = buildUsedKeys(_styleSheet);
		}


		public MatchRule buildMatchRule(Container what,
		    MatchRule parentStyleRule) {
			MatchRule.Builder b = new MatchRule.Builder(what.getStyleRule());

			string key = b.get(TopazStrings.MATCHRULEKEY_TAG);

			// The last rule recorded under the same key supplies the previous values; when there
			// is none, the empty rule adds nothing.
			MatchRule after = (MatchRule) _afterMap.get(key);

			MatchRule m = (after == null) ? MatchRule.EMPTY : after;

			for (Iterator i = m.keySet().iterator(); i.hasNext();) {
				string k = (string) i.next();

				string v = m.get(k);

				if (k[0] != '_') {
					string afterKey = _AFTER_ + k;

					if (_ruleKeysUsed.contains(afterKey)) {
						b.put(_AFTER_ + k, v);
					}

					string afterSameKey = _AFTER_SAME_ + k;

					if (_ruleKeysUsed.contains(afterSameKey)) {
						// A _same_ entry compares the stored value with the container's own value
						// for that key: a previous 'x' against a current 'x' stores TRUE.
						if (v.Equals(b.get(k))) {
							b.put(afterSameKey, TopazStrings.TRUE);
						} else {
							b.put(afterSameKey, TopazStrings.FALSE);
						}
					}

				}
			}

			// parentStyleRule must not be null. Unlike the first loop, every parent key is copied,
			// including prefixed ones, so a parent's _after_k becomes _parent__after_k.
			MatchRule pmr = parentStyleRule;

			for (Iterator i = pmr.keySet().iterator(); i.hasNext();) {
				string k = (string) i.next();

				string v = pmr.get(k);

				string parentKey = _PARENT_ + k;
				if (_ruleKeysUsed.contains(parentKey)) {
					b.put(_PARENT_ + k, v);
				}

				string parentSameKey = _PARENT_SAME_ + k;

				if (_ruleKeysUsed.contains(parentSameKey)) {
					if (v.Equals(b.get(k))) {
						b.put(parentSameKey, TopazStrings.TRUE);
					} else {
						b.put(parentSameKey, TopazStrings.FALSE);
					}
				}
			}

			return b.build();
		}

		private Set buildUsedKeys(StyleSheet ss) {
			Set rv = ss.getRuleKeys();
			{
				for (Iterator i = rv.iterator(); i.hasNext();) {
					string k = (string) i.next();

					// Strips one prefix per pass and adds each remainder, so
					// _parent__after_same_color adds _after_same_color and then color. The _same_
					// forms are tested before their shorter prefixes.
					for (; !k.Equals(TopazStrings.EMPTY);) {
						if (k.StartsWith(_AFTER_SAME_)) {
							k = k.Substring(_AFTER_SAME_.Length);
						} else if (k.StartsWith(_AFTER_)) {
							k = k.Substring(_AFTER_.Length);
						} else if (k.StartsWith(_PARENT_SAME_)) {
							k = k.Substring(_PARENT_SAME_.Length);
						} else if (k.StartsWith(_PARENT_)) {
							k = k.Substring(_PARENT_.Length);
						} else {
							k = TopazStrings.EMPTY;
						}

						if (!k.Equals(TopazStrings.EMPTY)) {
							rv.add(k);
						}
					}
				}

				return Collections.unmodifiableSet(rv);
			}
		}

		public Style getBaseStyle(MatchRule styleRule) {
			return _styleSheet.getStyle(styleRule);
		}

		public void recordMatchRule(MatchRule toRecord) {
			string key = toRecord.get(TopazStrings.MATCHRULEKEY_TAG);

			// Rules without a match-rule key are not stored, and a later rule with the same key
			// replaces the earlier one.
			if (key != null) {
				_afterMap.put(key, toRecord);
			}
		}
	}
}
