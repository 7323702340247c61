namespace com.selvano.common.parser
{
	/// <summary>
	/// Runs the automata of a LexingTables.SLexerInit over text given in pieces. A token is the
	/// longest run of chars the automaton of the current global state accepts; a token may go on
	/// over the next piece of text, since the automaton keeps its node between calls until
	/// init_one_lex starts the next token.
	/// </summary>
	public class EllieLexer
	{
		/// <summary>
		/// Where lexing stands in the text given: accepted is the index of the first char not
		/// read yet; max_chars counts down the chars a token may still take (once it is reached
		/// the token ends as soon as it may).
		/// </summary>
		public class State
		{
			public int accepted;
			public int max_chars = int.MaxValue;
		}

		private LexingTables.SLexerInit table;
		private int globalState;
		private int node;
		private bool consumed;
		private bool ended;
		private int value;

		public void init_lexer(LexingTables.SLexerInit lexTable)
		{
			table = lexTable;
			globalState = lexTable.startState;
			init_one_lex();
		}

		public int start_state()
		{
			return table.startState;
		}

		public int get_global_lex_state()
		{
			return globalState;
		}

		public void set_global_lex_state(int state)
		{
			globalState = state;
		}

		/// <summary>
		/// Starts a new token in the current global state.
		/// </summary>
		public void init_one_lex()
		{
			node = table.stateStart[globalState];
			consumed = false;
			ended = false;
			value = -1;
		}

		/// <summary>
		/// Reads text from state.accepted on, at most available chars. Returns true when a token
		/// ended (state.accepted is then just after it), false when the chars ran out first
		/// (they are all read; the token goes on with the next text). A char the automaton cannot
		/// take ends the token when it may end there; otherwise the token is an error (a negative
		/// get_state_value) that takes at least one char.
		/// </summary>
		public bool follow_transitions_ex(char[] text, int available, State state)
		{
			int pos = state.accepted;
			int end = pos + available;
			while (pos < end)
			{
				int next = table.nodes[node].next(text[pos]);
				if (next < 0)
				{
					value = table.nodes[node].action;
					if (value < 0 && !consumed)
						pos++;
					ended = true;
					state.accepted = pos;
					return true;
				}
				node = next;
				consumed = true;
				pos++;
				state.max_chars--;
				LexingTables.SLexerNode reached = table.nodes[node];
				if (reached.action >= 0 && (state.max_chars <= 0 || reached.isFinal()))
				{
					value = reached.action;
					ended = true;
					state.accepted = pos;
					return true;
				}
			}
			state.accepted = pos;
			return false;
		}

		/// <summary>
		/// The action of the token read (its lex code), or of the node reached when the text
		/// ran out; negative when no token ends there.
		/// </summary>
		public int get_state_value()
		{
			return ended ? value : table.nodes[node].action;
		}

		public LexingTables.SLexerActEntry get_action_entry(int lex)
		{
			return table.actions[lex];
		}
	}
}
