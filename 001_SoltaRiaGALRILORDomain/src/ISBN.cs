namespace SoltaRia.GALRILOR.Domain
{
	/// <summary>
	/// Checks ISBN-10 and ISBN-13 numbers (digits only, an ISBN-10 may end in X) and converts
	/// between them. The conversions are exact inverses for ISBN-13s starting with 978, which
	/// Book's ISBN10/ISBN13 setters rely on to stop syncing each other.
	/// </summary>
	public static class ISBN
	{
		public static bool CheckISBN10(string isbn)
		{
			if (isbn == null || isbn.Length != 10)
				return false;
			int sum = 0;
			for (int i = 0; i < 10; i++)
			{
				int digit;
				if (isbn[i] >= '0' && isbn[i] <= '9')
					digit = isbn[i] - '0';
				else if (i == 9 && (isbn[i] == 'X' || isbn[i] == 'x'))
					digit = 10;
				else
					return false;
				sum += (10 - i) * digit;
			}
			return sum % 11 == 0;
		}

		public static bool CheckISBN13(string isbn)
		{
			if (isbn == null || isbn.Length != 13)
				return false;
			foreach (char c in isbn)
				if (c < '0' || c > '9')
					return false;
			return CheckDigit13(isbn.Substring(0, 12)) == isbn[12];
		}

		/// <summary>Null when the ISBN-10 is not valid.</summary>
		public static string ConvertISBN10ToISBN13(string isbn10)
		{
			if (!CheckISBN10(isbn10))
				return null;
			string body = "978" + isbn10.Substring(0, 9);
			return body + CheckDigit13(body);
		}

		/// <summary>Null when the ISBN-13 is not valid or has no ISBN-10 form (it does not start with 978).</summary>
		public static string ConvertISBN13ToISBN10(string isbn13)
		{
			if (!CheckISBN13(isbn13) || !isbn13.StartsWith("978"))
				return null;
			string body = isbn13.Substring(3, 9);
			int sum = 0;
			for (int i = 0; i < 9; i++)
				sum += (10 - i) * (body[i] - '0');
			int check = (11 - sum % 11) % 11;
			return body + (check == 10 ? "X" : check.ToString());
		}

		private static char CheckDigit13(string first12)
		{
			int sum = 0;
			for (int i = 0; i < 12; i++)
				sum += (first12[i] - '0') * (i % 2 == 0 ? 1 : 3);
			return (char)('0' + (10 - sum % 10) % 10);
		}
	}
}
