using System;

namespace PelsaLio.InetSuite
{
	/// <summary>This class is intended to check lexems of one type in the html code char by char (to make it possible to process sockets stream without html parser)</summary>
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class Lexem
	{
		/// <summary>Lexem text</summary>
		public string lexem;
		/// <summary>Number of matched chars</summary>
		public int lexemCount;
	
		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.Lexem"></see> class.</summary>
		/// <param name="lexem">Lexem text</param>
		/// <param name="lexemCount">Number of matched chars</param>
		public Lexem(string lexem, int lexemCount)
		{
			// lexemCount is a public field rather than a property, so CheckLexems can pass it by
			// ref and advance the count in place.
			this.lexem = lexem;
			this.lexemCount = lexemCount;
		}
	}

	/// <summary>This class is intended to check all starting and closing html tags (to make it possible to process sockets stream without html parser)</summary>
	/// <remarks>This class is intended to be used by HtmlParser. There is no need to create instances of this class in user applications unless you are creating classes inherited from HtmlParser</remarks>
	public class TagLexemChecker
	{
		private System.Collections.ArrayList lexems;
		private System.Collections.ArrayList endLexems;

		/// <summary>
		/// Index of the lexem pair that completed on the last char, or -1 when nothing completed.
		/// </summary>
		int checkedLexem;
		
		/// <summary>Result of CheckLexems method</summary>
		public enum CheckLexemResult
		{
			/// <summary>Incomplete result. Parsing pointer is moved to the next char.</summary>
			None,
			
			/// <summary>Starting tag found.</summary>
			EnterTag,
			
			/// <summary>Closing tag found</summary>
			LeaveTag
		}
		
		void CheckLexem(char key, string lexem, ref int lexemCount)
		{
			// Advances only while the char equals the next expected char and the whole lexem has
			// not yet matched. Comparison is exact and case-sensitive.
			if (lexemCount < lexem.Length && key.Equals(lexem[lexemCount]))
			{
				lexemCount ++;
			} 
			else 
			{
				// Any mismatch falls back to the longest shorter prefix of the lexem that still ends
				// at this char, or to zero. After a full match, the next char also falls back,
				// because lexemCount is no longer below Length. A completed match is
				// therefore reported for exactly one char.
				string seen = lexem.Substring(0, lexemCount) + key;
				int k = Math.Max(0, Math.Min(lexemCount, lexem.Length - 1));
				while (k > 0 && !seen.EndsWith(lexem.Substring(0, k), StringComparison.Ordinal))
					k--;
				lexemCount = k;
			}
		}
		/// <summary>Initializes a new instance of the <see cref="PelsaLio.InetSuite.TagLexemChecker"></see> class.</summary>
		public TagLexemChecker()
		{
			lexems = new System.Collections.ArrayList();
			endLexems = new System.Collections.ArrayList();
			// -1 means no lexem has completed yet. CheckLexems resets it to -1 on every call.
			checkedLexem = -1; 
		}

		/// <summary>Starting and ending tags to be checked</summary>
		/// <param name="lexem">Starting tag, e.g. &lt;a</param>
		/// <param name="endLexem">Closing tag, e.g. &gt;</param>
		public void AddLexem(string lexem, string endLexem)
		{
			// Each starting lexem is stored at the same index as its closing one. CheckedLexem
			// relies on this pairing to identify the pair in both lists.
			lexems.Add(new Lexem(lexem, 0));
			endLexems.Add(new Lexem(endLexem, 0));
		}

		/// <summary>Checks all lexems for the specified char.</summary>
		/// <param name="key">Char to be checked</param>
		public CheckLexemResult CheckLexems(char key)
		{
			// Cleared first, so a None result always leaves CheckedLexem at -1.
			checkedLexem = -1;
			
			// Every opening and closing lexem is advanced for every char before any result is
			// chosen. A pair whose tag is not being reported still keeps its progress up to date.
			for (int i = 0; i < lexems.Count; i++)
			{
				Lexem lx = (Lexem)lexems[i];
				this.CheckLexem(key, lx.lexem, ref lx.lexemCount);
				
				// lx is rebound to the closing lexem of the same pair. Because Lexem is a class,
				// the ref updates the stored object directly.
				lx = (Lexem)endLexems[i];
				this.CheckLexem(key, lx.lexem, ref lx.lexemCount);
			}
			
			// Closing lexems are tested before opening ones. If both complete on the same char,
			// LeaveTag wins, and among several pairs the lowest index wins.
			for (int i = 0; i < endLexems.Count; i++)
			{
				Lexem lx = EndLexems(i);
				if (lx.lexemCount >= lx.lexem.Length)
				{
					checkedLexem = i;
					return CheckLexemResult.LeaveTag;
				}
			}
	
			for (int i = 0; i < lexems.Count; i++)
			{
				Lexem lx = Lexems(i);
				if (lx.lexemCount >= lx.lexem.Length)
				{
					checkedLexem = i;
					return CheckLexemResult.EnterTag;
				}
			}
	
			// None means no lexem completed on this char. Partial progress is kept for the next
			// call.
			return CheckLexemResult.None;
		}
		
		/// <summary>The index of the last checked lexem</summary>
		public int CheckedLexem
		{
			get
			{
				return checkedLexem;
			}
		}
		
		/// <summary>Enables to read the starting tag lexem in this Collection, if the index is valid</summary>
		public Lexem Lexems(int index)
		{
			return (Lexem)lexems[index];
		}
		
		/// <summary>Enables to read the closing tag lexem in this Collection, if the index is valid</summary>
		public Lexem EndLexems(int index)
		{
			// Uses the same index as Lexems. An index outside 0..Count-1 throws
			// ArgumentOutOfRangeException.
			return (Lexem)endLexems[index];
		}
		
		/// <summary>Number of lexems</summary>
		public int Count
		{
			get
			{
				return lexems.Count;
			}
		}
	}
}
