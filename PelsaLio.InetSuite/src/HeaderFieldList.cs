using System;
using System.Collections;
using System.Collections.Generic;

namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Provides members for parsing and manipulating a header's fields and source.
	/// </summary>
	public class HeaderFieldList
	{
		
		/// <summary>
		/// Advances next past any run of the characters from GetWhiteSpaces; stops at the end of
		/// the source at most.
		/// </summary>
		private void SkipWhiteSpace(string source, ref int next)
		{
			while (next < source.Length)
			{
				if (Array.IndexOf(GetWhiteSpaces(), source[next]) < 0)
				{
					break;
				}
				next++;
			}
		}

		/// <summary>
		/// Finds the first place where itemName occurs, followed by optional white space and '='.
		/// startLexem gets the text from the name through the '=', for example "charset =" in
		/// "text/plain; charset =utf-8", and position its start; both stay empty and -1 when
		/// nothing matches.
		/// </summary>
		private void GetStartLexem(string source, string itemName, out string startLexem, out int position)
		{
			startLexem = string.Empty;
			position = -1;

			if (StringUtils.IsEmpty(source) || StringUtils.IsEmpty(itemName))
			{
				return;
			}
			
			int i = 0;
			int j = 0;
			int k = 0;
			int itemNameLength = itemName.Length;
			int sourceLength = source.Length;
			
			while (j < sourceLength)
			{
				// A simple restarting match: on a mismatch k returns to 0 without rechecking the
				// current char, so a name whose prefix repeats inside itself can be missed.
				if (source[j] == itemName[k])
				{
					if (k == 0)
					{
						i = j;
					}

					//the last chars - item name or excess
					if (k == (itemNameLength - 1))
					{
						j++;
						SkipWhiteSpace(source, ref j);
                        
						if (j < sourceLength && source[j] == '=')
						{
							position = i;
							startLexem = source.Substring(position, j - i + 1);
							return;
						}
                        
						k = 0;
						// j already points past the name and white space, so the loop continues
						// without the increment below.
						continue;
					}
                    
					k++;
				}
				else
				{
					k = 0;
				}
                
				j++;
			}
		}

		/// <summary>
		/// Trims the first white space symbol from the string.
		/// </summary>
		/// <param name="line">String to trim from.</param>
		/// <returns>Trimmed string</returns>
		protected static string TrimFirstWhiteSpace(string line)
		{
			if (!StringUtils.IsEmpty(line))
			{
				if (line[0] == '\t' || line[0] == ' ')
				{
					return line.Substring(1);
				}
			}

			return line;
		}

		/// <summary>
		/// Un-folds the string removing the leading tab char.
		/// </summary>
		/// <param name="line">String to un-fold.</param>
		/// <returns>Un-folded string</returns>
		protected static string GetUnfoldedLine(string line)
		{
			if (!StringUtils.IsEmpty(line) && line[0] == '\t')
			{
				return line.Substring(1);
			}
			return line;
		}

		/// <summary>
		/// Gets characters which are used as 'quote' symbols.
		/// By default it returns {'\'', '"'}
		/// </summary>
		/// <returns></returns>
		protected virtual char[] GetQuoteSymbols()
		{
			return new char[] { '\'', '"' };
		}

		/// <summary>
		/// Gets characters which are used as delimiters for the field items
		/// (like ',', ';').
		/// By default it returns {';', ','}
		/// </summary>
		/// <returns></returns>
		protected virtual char[] GetItemDelimiters()
		{
			return new char[] { ';', ',' };
		}

		/// <summary>
		/// Gets characters which are not allowed in the unfolded value
		/// of the field item (like ',', ';', '\'')
		/// </summary>
		/// <returns></returns>
		protected virtual char[] GetSpecialSymbols()
		{
			return new char[] { ',', ';', '\'', '"', '(', ')', '<', '>' };
		}

		/// <summary>
		/// Gets characters which are used as white spaces in the field string (like '\n', '\t').
		/// </summary>
		/// <returns></returns>
		protected virtual char[] GetWhiteSpaces()
		{
			return new char[] { ' ', '\t', '\r', '\n' };
		}

		/// <summary>
		/// Sets HeaderEnd property.
		/// </summary>
		/// <param name="value"></param>
		protected void SetHeaderEnd(int value)
		{
			HeaderEnd = value;
		}

		/// <summary>
		/// Inserts folded text in the source. It takes into acount 
		/// the CharsPerLine and FirstFoldingTag
		/// </summary>
		/// <param name="index">Index where the text is inserted.</param>
		/// <param name="text">Text to insert.</param>
		/// <param name="firstFoldingTag">First line prefix.</param>
		/// <param name="foldingTag">Other lines prefix.</param>
		protected void InsertFoldedText(int index, string text, string firstFoldingTag, string foldingTag)
		{
			// The text is cut into lineCount equal pieces of sourceLength / lineCount chars. With
			// CharsPerLine 10 and a 24-char text plus a 1-char delimiter, sourceLength is 25,
			// lineCount is 3 and each piece is 8 chars; the last piece takes what is left.
			int startPos = index;
			int sourceLength = text.Length + ItemDelimiter.ToString().Length;
			int lineCount = sourceLength / CharsPerLine;
			if ((sourceLength % CharsPerLine) > 0)
			{
				lineCount++;
			}

			int maxLength = sourceLength / lineCount;

			int pos = 0;
			// The delimiter length is counted in sourceLength but not in the text, so this bound
			// stops before a piece that would start at or past the text's end.
			while (pos < sourceLength - 1)
			{
				string s = text.Substring(pos, (maxLength > (text.Length - pos))? text.Length - pos : maxLength);

				// A single special char left over is appended to the previous line rather than put
				// on its own folded line.
				if (s.Length == 1 && Array.IndexOf(GetSpecialSymbols(), s[0]) > -1 && startPos > 1)
				{
					Source[startPos - 1] = (string)Source[startPos - 1] + s;
				}
				else
				{
					string prefix = (pos == 0)? firstFoldingTag : foldingTag;
					s = prefix + s;
					Source.Insert(startPos, s);

					startPos++;
					// Each inserted line moves the header end down by one so later inserts at
					// HeaderEnd land after it.
					HeaderEnd++;
				}

				pos += maxLength;
			}
		}

		/// <summary>
		/// Inserts folded strings in the source. It takes into acount 
		/// the CharsPerLine and FirstFoldingTag
		/// </summary>
		/// <param name="index">Index where the text is inserted.</param>
		/// <param name="strings">Strings to insert.</param>
		/// <param name="firstFoldingTag">First line prefix.</param>
		/// <param name="foldingTag">Other lines prefix.</param>
		protected void InsertFoldedStrings(int index, string[] strings, string firstFoldingTag, string foldingTag)
		{
			for (int i = 0; i < strings.Length; i++)
			{
				string prefix = (i == 0) ? firstFoldingTag : foldingTag;
				Source.Insert((index + i), prefix + strings[i]); 
				HeaderEnd++;
			}
		}

		/// <summary>
		/// Gets a value of the field at the specified index. Override this method to create a <see cref="HeaderFieldList"/> for any header source.
		/// </summary>
		/// <param name="index">Index of the required field.</param>
		/// <returns>The value of the header field at the specified index.</returns>
		protected virtual string InternalGetFieldValue(int index)
		{
			string result = string.Empty;
			if (index > -1 && index < FieldList.Count)
			{
				int pos = GetFieldStart(index);
				string theValue = (string)Source[pos];
				result = theValue.Substring(FieldList[index].Name.Length + ":".Length);
				result = TrimFirstWhiteSpace(result);
                
				for (int i = (pos + 1); i < Source.Count; i++)
				{
					theValue = (string)Source[i];
					if (StringUtils.IsEmpty(theValue) || (theValue[0] != '\t' && theValue[0] != ' '))
					{
						break;
					}
					result += GetUnfoldedLine(theValue);
				}
			}
            
			return result;
		}

		/// <summary>
		/// Gets a value of the specified field's item.
		/// </summary>
		/// <param name="source">Source to parse.</param>
		/// <param name="itemName">Name of the item to fetch the value.</param>
		/// <param name="value">Value of the field's item.</param>
		/// <param name="startPos">Position of item name.</param>
		/// <param name="count">Length of item name and value.</param>
		protected virtual void InternalGetFieldValueItem(string source, string itemName, out string value, out int startPos, out int count)
		{
			string startLexem = string.Empty;
			int position = 0;
			// With an empty item name and a non-empty source the search is skipped and position
			// stays 0, so the value is taken from the start of the source.
			if (!StringUtils.IsEmpty(itemName) || StringUtils.IsEmpty(source))
			{
				GetStartLexem(StringUtils.LowerCase(source), StringUtils.LowerCase(itemName), out startLexem, out position);
			}
			if (position > -1)
			{
				startPos = position;
				count = source.Length - startPos;
				
				bool inQuoted = false;
				char quotedBy = '\0';
				
				value = source.Substring(startPos + startLexem.Length);
				for (int i = 0; i < value.Length; i++)
				{
					// Only the first quote char opens quoting; after that only the same char
					// closes it, so a single quote inside a double-quoted value is kept.
					if (quotedBy == '\0' && 
						Array.IndexOf(GetQuoteSymbols(), value[i]) > -1)
					{
						quotedBy = value[i];
						inQuoted = !inQuoted;
					}
					else if (quotedBy != '\0' && value[i] == quotedBy)
					{
						value = value.Substring(0, i + 1);
						count = i + 1 + startLexem.Length;
						return;
					}
					
					if (!inQuoted)
					{
						if (Array.IndexOf(GetItemDelimiters(), value[i]) > -1)
						{
							value = value.Substring(0, i);
							count = i + startLexem.Length;
							return;
						}					
					}
				}
			}
			else
			{
				value = string.Empty;
				startPos = -1;
				count = 0;
			}
		}

		/// <summary>
		/// Unquotes the value.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		protected string UnquoteValue(string value)
		{
			// Drops the first and last chars when both are quote symbols; they need not be the
			// same quote char.
			string result = StringUtils.Trim(value);
			if (!StringUtils.IsEmpty(result) && result.Length > 1 && Array.IndexOf(GetQuoteSymbols(), result[0]) > -1 && Array.IndexOf(GetQuoteSymbols(), result[result.Length - 1]) > -1)
			{
				return result.Substring(1, (result.Length - 2));
			}
			return result;
		}

		/// <summary>
		/// Inserts a field in the header. It takes into account all inherited properies: charsPerLine, firstFoldingTag etc.
		/// </summary>
		/// <param name="index">Index of inserted field.</param>
		/// <param name="field">Field to insert.</param>
		protected virtual void InternalInsertField(int index, string field, bool folded)
		{
			int pos = index;
			if (pos < 0)
			{
				pos = 0;
			}
			if (pos >= HeaderEnd)
			{
				pos = HeaderEnd;
			}
			if (StringUtils.IsEmpty(field))
			{
				return;
			}
            
			if (folded && CharsPerLine > 0)
			{
				InsertFoldedText(pos, field, string.Empty, "\t");
			}
			else
			{
				Source.Insert(pos, field);
			}

			Parse(HeaderStart, Source);
		}

		/// <summary>
		/// Adds a field item to the field. It takes into account all inherited properies: charsPerLine, folding etc.
		/// </summary>
		/// <param name="fieldIndex">Index of the field.</param>
		/// <param name="itemName">Item name.</param>
		/// <param name="value">Item's unquoted value.</param>
		/// <param name="newLine"><b>true</b> to start a new line.</param>
		protected virtual void InternalAddFieldItem(int fieldIndex, string itemName, string value, bool newLine)
		{
			string trimmedValue = StringUtils.Trim(value);
			if (fieldIndex < 0 || fieldIndex >= FieldList.Count)
			{
				return;
			}
			
			trimmedValue = GetItemNameValuePair(itemName, trimmedValue);
			
			int pos = GetFieldEnd(fieldIndex);
			string theValue = (string)Source[pos];
			string trimmedString = StringUtils.Trim(theValue);
			if (!StringUtils.IsEmpty(trimmedString) && Array.IndexOf(new Char[] { ItemDelimiter, ':' }, trimmedString[trimmedString.Length - 1]) < 0)
			{
				theValue += ItemDelimiter.ToString();
			}

			// A last line starting with a tab and a space came from an earlier folded item, so new
			// items also get their own line.
			if (newLine || (CharsPerLine > 0 && (theValue.Length + trimmedValue.Length + ItemDelimiter.ToString().Length + " ".Length > CharsPerLine || theValue.IndexOf("\t ") == 0)))
			{
				Source[pos] = theValue;
				if (CharsPerLine > 0)
				{
					InsertFoldedText((pos + 1), trimmedValue, "\t", "\t ");
				}
				else
				{
					Source.Insert((pos + 1), "\t" + trimmedValue);
				}
			}
			else
			{
				Source[pos] = theValue + " " + trimmedValue;
			}

			Parse(HeaderStart, Source);
		}

		/// <summary>
		/// Removes the item from the source string of the field.
		/// </summary>
		/// <param name="fieldSource">Source of the field.</param>
		/// <param name="itemName">Item name to remove.</param>
		/// <returns>New source of the field.</returns>
		protected virtual string[] InternalRemoveFieldItem(IList fieldSource, string itemName)
		{
			string allSource = StringUtils.GetStringsAsString(fieldSource);
			string value;
			int pos;
			int count;
			
			InternalGetFieldValueItem(allSource, itemName, out value, out pos, out count);
			if (pos > -1 && count > 0)
			{
				// The delimiter right after the item goes with it.
				if (allSource.Length > (pos + count) && allSource[pos + count] == ItemDelimiter)
				{
					count++;
				}

				// noData is true when only white space follows the item; the delimiter before it
				// is then removed too, so no trailing delimiter is left.
				bool noData = true;
				for (int i = pos + count; i < allSource.Length; i++)
				{
					if (Array.IndexOf(GetWhiteSpaces(), allSource[i]) < 0)
					{
						noData = false;
						break;
					}
				}

				// Walks back over white space, and over delimiters only when the item was the last
				// one, widening the removed range.
				for (int i = pos - 1; i >= 0; i--)
				{
					if (noData && allSource[i] == ItemDelimiter || Array.IndexOf(GetWhiteSpaces(), allSource[i]) > -1)
					{
						pos--;
						count++;
					}
					else
					{
						break;
					}
				}
                
				allSource = allSource.Remove(pos, count);
			}

			return StringUtils.GetStringArray(allSource);
		}

		/// <summary>
		/// Clears the item from the source string of the field.
		/// </summary>
		/// <param name="fieldSource">Source of the field.</param>
		/// <param name="itemName">Item name to clear.</param>
		/// <returns>New source of the field.</returns>
		protected virtual string[] InternalClearFieldItem(string[] fieldSource, string itemName)
		{
			string allSource = StringUtils.GetStringsAsString(fieldSource);
			string value;
			int pos;
			int count;
			
			InternalGetFieldValueItem(allSource, itemName, out value, out pos, out count);
			if (pos > 0 && count > 0)
			{
				int nameOffset = GetItemNameValuePair(itemName, string.Empty).Length;
				pos += nameOffset;
				count -= nameOffset;
				allSource = allSource.Remove(pos, count);
			}

			return StringUtils.GetStringArray(allSource);
		}

		/// <summary>
		/// Inserts field source.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="fieldSource"></param>
		protected virtual void InternalInsertFieldSource(int index, IList fieldSource)
		{
			for (int i = 0; i < fieldSource.Count; i++)
			{
				Source.Insert((i + index), fieldSource[i]);
			}
			SetHeaderEnd(HeaderEnd + fieldSource.Count);
		}

		/// <summary>
		/// Removed the field at the specified index.
		/// </summary>
		/// <param name="index">Index of removed field.</param>
		protected virtual void InternalRemoveField(int index)
		{
			if (index > -1 && index < FieldList.Count)
			{
				int i = GetFieldStart(index);
				Source.RemoveAt(i);
				while (i < Source.Count)
				{
					if (((string)Source[i]).Length > 0 && Array.IndexOf(new char[] { '\t', ' ' }, ((string)Source[i])[0]) > -1)
					{
						Source.RemoveAt(i);
					}
					else
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Class constructor. Initializes all fields with default values.
		/// </summary>
		public HeaderFieldList()
		{
			FieldList = new List<HeaderField>();
			Source = null;
			HeaderStart = 0;
			HeaderEnd = 0;
			CharsPerLine = 0;
			ItemDelimiter = ';';
		}

		/// <summary>
		/// Makes the string as name=value pair. It is useful for preparing the field items for adding.
		/// </summary>
		/// <param name="itemName">Item name.</param>
		/// <param name="value">Item value.</param>
		/// <returns>Name-value pair as string.</returns>
		public static string GetItemNameValuePair(string itemName, string value)
		{
			// Adds '=' only when the name does not already end in one; an empty name gives just
			// the value.
			string s = itemName;
			if (!StringUtils.IsEmpty(s) && s[s.Length - 1] != '=')
			{
				s += "=";
			}
			return s + value;
		}

		/// <summary>
		/// Makes the string as field string "name: value". It is useful for preparing a field for adding.
		/// </summary>
		/// <param name="name">Field name.</param>
		/// <param name="value">Field value.</param>
		/// <returns>Field as string.</returns>
		public static string GetNameValuePair(string name, string value)
		{
			// Builds "name: value", or "name:" with no space when the value is empty.
			string s = value;
			if (!StringUtils.IsEmpty(s))
			{
				s = " " + s;
			}
			return string.Format("{0}:{1}", name, s);
		}

		/// <summary>
		/// Parses array of strings extracting the field names and storing them to the FieldList.
		/// </summary>
		/// <param name="startFrom">Index of start line of the header.</param>
		/// <param name="source">Array of strings to parse.</param>
		/// <returns>Index of end line of the header.</returns>
		public virtual int Parse(int startFrom, IList source)
		{
			HeaderStart = startFrom;
			FieldList.Clear();
			Source = source;
			
			int index = startFrom;
			if (source != null)
			{
				while (index < source.Count)
				{
					string line = (string)source[index];
					if (StringUtils.IsEmpty(line))
					{
						break;
					}

					if (line[0] != '\t' && line[0] != ' ')
					{
						int pos = line.IndexOf(":");
						if (pos >= 0)
						{
							FieldList.Add(new HeaderField(StringUtils.LowerCase(line.Substring(0, pos)), index));
						}
					}
					
					index++;
				}
			}
			HeaderEnd = index;

			return index;
		}

		/// <summary>
		/// Gets a start index of the field with the specified name.
		/// </summary>
		/// <param name="name">Field's name.</param>
		/// <returns>The field's start index.</returns>
		public int GetFieldStart(string name)
		{
			return GetFieldStart(GetFieldIndex(name));
		}

		/// <summary>
		/// Gets a start index of the field at the specified index.
		/// </summary>
		/// <param name="index">Field's index.</param>
		/// <returns>The field's start index.</returns>
		public int GetFieldStart(int index)
		{
			if (index > -1 && index < FieldList.Count)
			{
				return FieldList[index].Index;
			}

			return -1;
		}

		/// <summary>
		/// Gets an end index of the field with the specified name.
		/// </summary>
		/// <param name="name">Field's name.</param>
		/// <returns>The field's end index.</returns>
		public int GetFieldEnd(string name)
		{
			return GetFieldEnd(GetFieldIndex(name));
		}

		/// <summary>
		/// Gets an end index of the field with the specified index.
		/// </summary>
		/// <param name="index">Field's index.</param>
		/// <returns>The field's end index.</returns>
		public int GetFieldEnd(int index)
		{
			if (index < 0 || index > (FieldList.Count - 1))
			{
				return -1;
			}

			// The field ends on the line before the next line that is empty or does not start with
			// white space.
			int end = GetFieldStart(index) + 1;
			while (end < Source.Count)
			{
				string line = (string)Source[end];
				if (StringUtils.IsEmpty(line) || (line[0] != '\t' && line[0] != ' '))
				{
					return end - 1;
				}
				end++;
			}

			// When the scan reaches the end of the list, HeaderEnd - 1 is returned rather than end
			// - 1.
			return HeaderEnd - 1;
		}

		/// <summary>
		/// Gets an index of the field with the specified name.
		/// </summary>
		/// <param name="name">Field's name.</param>
		/// <returns>The field's index.</returns>
		public int GetFieldIndex(string name)
		{
			string theName = StringUtils.LowerCase(name);

			for (int i = 0; i < FieldList.Count; i++)
			{
				if (FieldList[i].Name == theName)
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Gets a field's name with the specified name.
		/// </summary>
		/// <param name="name">Field's name.</param>
		/// <returns>The field's name.</returns>
		public string GetFieldName(string name)
		{
			return GetFieldName(GetFieldIndex(name));
		}

		/// <summary>
		/// Gets a field's name at the specified index.
		/// </summary>
		/// <param name="index">Field's index.</param>
		/// <returns>The field's name.</returns>
		public string GetFieldName(int index)
		{
			if (index > -1 && index < FieldList.Count)
			{
				// Returns the name as spelled in the source, because FieldList holds only the
				// lowered copy.
				return ((string)Source[GetFieldStart(index)]).Substring(0, FieldList[index].Name.Length);
			}
			return string.Empty;
		}

		/// <summary>
		/// Gets a value of the field with the specified name.
		/// </summary>
		/// <param name="name">Field's name.</param>
		/// <returns>The field's value</returns>
		public string GetFieldValue(string name)
		{
			return GetFieldValue(GetFieldIndex(name));
		}

		/// <summary>
		/// Gets a value of the field with the specified index.
		/// </summary>
		/// <param name="index">Field's index.</param>
		/// <returns>The field's value</returns>
		public virtual string GetFieldValue(int index)
		{
			return InternalGetFieldValue(index).Trim();
		}

		/// <summary>
		/// Gets a value of the specified field's item.
		/// The item may be quoted; this procedure unquotes it.
		/// </summary>
		/// <param name="source">Source to parse.</param>
		/// <param name="itemName">Name of the item to fetch the value.</param>
		/// <returns>The value of the field's item unquoted.</returns>
		public virtual string GetFieldValueItem(string source, string itemName)
		{
			string value;
			int startPos;
			int count;

			InternalGetFieldValueItem(source, itemName, out value, out startPos, out count);

			return UnquoteValue(value);
		}

		/// <summary>
		/// Gets a source of the field with the specified name.
		/// </summary>
		/// <param name="name">Field's name.</param>
		/// <returns>The source of the specified field as array of strings.</returns>
		public string[] GetFieldSource(string name)
		{
			return GetFieldSource(GetFieldIndex(name));
		}

		/// <summary>
		/// Gets a source of the field with the specified index.
		/// </summary>
		/// <param name="index">Field's index.</param>
		/// <returns>The source of the specified field as array of strings.</returns>
		public string[] GetFieldSource(int index)
		{
			if (index > -1 && index < FieldList.Count)
			{
				StringCollectionEx result = new StringCollectionEx();

				for (int i = GetFieldStart(index); i <= GetFieldEnd(index); i++)
				{
					result.Add((string)Source[i]);
				}
                
				return result.ToArray();
			}
			return null;
		}

		/// <summary>
		/// Inserts the non folded field which contains the specified string value.
		/// </summary>
		/// <param name="index">Index at which you want to insert a new field.</param>
		/// <param name="name">Field's name.</param>
		/// <param name="value">Field's value.</param>
		public void InsertFieldInsertNonFoldedField(int index, string name, string value)
		{
			if (!StringUtils.IsEmpty(value))
			{
				InternalInsertField(index, GetNameValuePair(name, value), false);
			}
		}

		/// <summary>
		/// Inserts the folded field which contains the specified string value.
		/// </summary>
		/// <param name="index">Index at which you want to insert a new field.</param>
		/// <param name="name">Field's name.</param>
		/// <param name="value">Field's value.</param>
		public void InsertField(int index, string name, string value)
		{
			if (!StringUtils.IsEmpty(value))
			{
				InternalInsertField(index, GetNameValuePair(name, value), true);
			}
		}

		/// <summary>
		/// Inserts a field without a value.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="name"></param>
		public void InsertEmptyField(int index, string name)
		{
			InternalInsertField(index, GetNameValuePair(name, string.Empty), true);
		}

		/// <summary>
		/// Inserts a folded field if it does not exist before.
		/// </summary>
		/// <param name="index">Index at which you want to insert a new field.</param>
		/// <param name="name">Field's name.</param>
		/// <param name="value">Field's value.</param>
		public void InsertFieldIfNotExist(int index, string name, string value)
		{
			if (!StringUtils.IsEmpty(value) && GetFieldIndex(name) < 0)
			{
				InternalInsertField(index, GetNameValuePair(name, value), true);
			}
		}

		/// <summary>
		/// Adds the non folded field which contains the specified string value.
		/// </summary>
		/// <param name="name">Field's name.</param>
		/// <param name="value">Field's value.</param>
		public void AddNonFoldedField(string name, string value)
		{
			if (!StringUtils.IsEmpty(value))
			{
				InternalInsertField(HeaderEnd, GetNameValuePair(name, value), false);
			}
		}

		/// <summary>
		/// Adds folded field which contains the specified string value.
		/// </summary>
		/// <param name="name">Field's name.</param>
		/// <param name="value">Field's value.</param>
		public void AddField(string name, string value)
		{
			if (!StringUtils.IsEmpty(value))
			{
				InternalInsertField(HeaderEnd, GetNameValuePair(name, value), true);
			}
		}

		/// <summary>
		/// Adds a field without a value.
		/// </summary>
		/// <param name="name"></param>
		public void AddEmptyField(string name)
		{
			InternalInsertField(HeaderEnd, GetNameValuePair(name, String.Empty), true);
		}

		/// <summary>
		/// Adds a folded field if it does not exist before.
		/// </summary>
		/// <param name="name">Field's name.</param>
		/// <param name="value">Field's value.</param>
		public void AddFieldIfNotExist(string name, string value)
		{
			if (!StringUtils.IsEmpty(value) && GetFieldIndex(name) < 0)
			{
				InternalInsertField(HeaderEnd, GetNameValuePair(name, value), true);
			}
		}

		/// <summary>
		/// Adds a folded array field. The values are comma separated.
		/// </summary>
		/// <param name="name">Field's name.</param>
		/// <param name="values">Field's values.</param>
		public void AddArrayField(string name, IList values)
		{
			if (values == null || values.Count == 0)
			{
				return;
			}

			// An empty first value is skipped, but later values are still added as tab-prefixed
			// lines.
			if (!StringUtils.IsEmpty((string)values[0]))
			{
				if (values.Count > 1)
				{
					InternalInsertField(HeaderEnd, GetNameValuePair(name, (string)values[0]) + ",", true);
				}
				else
				{
					InternalInsertField(HeaderEnd, GetNameValuePair(name, (string)values[0]), true);
				}
			}
			// The middle values each end with a comma and the last one does not, so the values
			// stay comma separated.
			for (int i = 1; i < (values.Count - 1); i++)
			{
				if (!StringUtils.IsEmpty((string)values[i]))
				{
					InternalInsertField(HeaderEnd, "\t" + (string)values[i] + ",", true);
				}
			}
			if (values.Count > 1 && !StringUtils.IsEmpty((string)values[values.Count - 1]))
			{
				InternalInsertField(HeaderEnd, "\t" + (string)values[values.Count - 1], true);
			}
		}

		/// <summary>
		/// Adds a quoted field item to the field.
		/// By default the <b>ItemDelimiter</b> is used for delimiting 2 items.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="itemName">Item name. It must NOT be in lowercase.</param>
		/// <param name="value">Item value. It WILL be quoted.</param>
		public void AddQuotedFieldItem(string fieldName, string itemName, string value)
		{
			AddQuotedFieldItem(fieldName, itemName, value, false);
		}

		/// <summary>
		/// Adds a quoted field item to the field.
		/// By default the <b>ItemDelimiter</b> is used for delimiting 2 items.
		/// </summary>
		/// <param name="fieldIndex">Index of the field.</param>
		/// <param name="itemName">Item name. It must NOT be in lowercase.</param>
		/// <param name="value">Item value. It WILL be quoted.</param>
		public void AddQuotedFieldItem(int fieldIndex, string itemName, string value)
		{
			AddQuotedFieldItem(fieldIndex, itemName, value, false);
		}

		/// <summary>
		/// Adds a field item to the field. The value is trimmed.
		/// By default the <b>ItemDelimiter</b> is used for delimiting 2 items.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="itemName">Item name. It must NOT be in lowercase.</param>
		/// <param name="value">Item value.</param>
		public void AddFieldItem(string fieldName, string itemName, string value)
		{
			AddFieldItem(fieldName, itemName, value, false);
		}
		
		/// <summary>
		/// Adds a field item to the field. The value is trimmed.
		/// By default the <b>ItemDelimiter</b> is used for delimiting 2 items.
		/// </summary>
		/// <param name="fieldIndex">Index of the field.</param>
		/// <param name="itemName">Item name. It must NOT be in lowercase.</param>
		/// <param name="value">Item value.</param>
		public void AddFieldItem(int fieldIndex, string itemName, string value)
		{
			AddFieldItem(fieldIndex, itemName, value, false);
		}

		/// <summary>
		/// Adds a field item without a value to the field.
		/// By default the <b>ItemDelimiter</b> is used for delimiting 2 items.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="itemName">Item name. It must NOT be in lowercase.</param>
		public void AddEmptyFieldItem(string fieldName, string itemName)
		{
			AddEmptyFieldItem(fieldName, itemName, false);
		}

		/// <summary>
		/// Adds a field item without a value to the field.
		/// By default the <b>ItemDelimiter</b> is used for delimiting 2 items.
		/// </summary>
		/// <param name="fieldIndex">Index of the field.</param>
		/// <param name="itemName">Item name. It must NOT be in lowercase.</param>
		public void AddEmptyFieldItem(int fieldIndex, string itemName)
		{
			AddEmptyFieldItem(fieldIndex, itemName, false);
		}

		/// <summary>
		/// Adds a quoted field item to the field with ability to start it from a new line.
		/// By default the <b>ItemDelimiter</b> is used for delimiting 2 items.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="itemName">Item name. It must NOT be in lowercase.</param>
		/// <param name="value">Item value. It WILL be quoted.</param>
		/// <param name="newLine"><b>true</b> if you want the item to start on the new line.</param>
		public void AddQuotedFieldItem(string fieldName, string itemName, string value, bool newLine)
		{
			AddQuotedFieldItem(GetFieldIndex(fieldName), itemName, value, newLine);
		}

		/// <summary>
		/// Adds a quoted field item to the field with ability to start it from a new line.
		/// By default the <b>ItemDelimiter</b> is used for delimiting 2 items.
		/// </summary>
		/// <param name="fieldIndex">Index of the field.</param>
		/// <param name="itemName">Item name. It must NOT be in lowercase.</param>
		/// <param name="value">Item value. It WILL be quoted.</param>
		/// <param name="newLine"><b>true</b> if you want the item to start on the new line.</param>
		public void AddQuotedFieldItem(int fieldIndex, string itemName, string value, bool newLine)
		{
			AddFieldItem(fieldIndex, itemName, StringUtils.GetQuotedString(value), newLine);
		}

		/// <summary>
		/// Adds a field item to the field with ability to start it from a new line.
		/// By default the <b>ItemDelimiter</b> is used for delimiting 2 items.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="itemName">Item name. It must NOT be in lowercase.</param>
		/// <param name="value">Item value.</param>
		/// <param name="newLine"><b>true</b> if you want the item to start on the new line.</param>
		public void AddFieldItem(string fieldName, string itemName, string value, bool newLine)
		{
			AddFieldItem(GetFieldIndex(fieldName), itemName, value, newLine);
		}

		/// <summary>
		/// Adds a field item to the field with ability to start it from a new line.
		/// By default the <b>ItemDelimiter</b> is used for delimiting 2 items.
		/// </summary>
		/// <param name="fieldIndex">Index of the field.</param>
		/// <param name="itemName">Item name. It must NOT be in lowercase.</param>
		/// <param name="value">Item value.</param>
		/// <param name="newLine"><b>true</b> if you want the item to start on the new line.</param>
		public void AddFieldItem(int fieldIndex, string itemName, string value, bool newLine)
		{
			if (!StringUtils.IsEmpty(StringUtils.Trim(value)))
			{
				InternalAddFieldItem(fieldIndex, itemName, value, newLine);
			}
		}

		/// <summary>
		/// Adds a field item without a value with ability to start it from a new line.
		/// By default the <b>ItemDelimiter</b> is used for delimiting 2 items.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="itemName">Item name. It must NOT be in lowercase.</param>
		/// <param name="newLine"><b>true</b> if you want the item to start on the new line.</param>
		public void AddEmptyFieldItem(string fieldName, string itemName, bool newLine)
		{
			AddEmptyFieldItem(GetFieldIndex(fieldName), itemName, newLine);
		}

		/// <summary>
		/// Adds a field item without a value with ability to start it from a new line.
		/// By default the <b>ItemDelimiter</b> is used for delimiting 2 items.
		/// </summary>
		/// <param name="fieldIndex">Index of the field.</param>
		/// <param name="itemName">Item name. It must NOT be in lowercase.</param>
		/// <param name="newLine"><b>true</b> if you want the item to start on the new line.</param>
		public void AddEmptyFieldItem(int fieldIndex, string itemName, bool newLine)
		{
			InternalAddFieldItem(fieldIndex, itemName, string.Empty, newLine);
		}

		/// <summary>
		/// Adds each string in the array as a field.
		/// </summary>
		/// <param name="fields"></param>
		public void AddFields(IList fields)
		{
			if (fields == null)
			{
				return;
			}

			foreach (string field in fields)
			{
				InternalInsertField(HeaderEnd, field, true);
			}
		}

		/// <summary>
		/// Adds an empty line into the end of the header source.
		/// </summary>
		public void AddEndOfHeader()
		{
			// Adds the empty line only when none is there already, either at HeaderEnd or at the
			// end of the list.
			if (Source.Count > 0 &&  HeaderEnd > - 1)
			{
				if (HeaderEnd < Source.Count)
				{
					if (!StringUtils.IsEmpty((string)Source[HeaderEnd]))
					{
						Source.Insert(HeaderEnd, string.Empty);
					}
				}
				else if (!StringUtils.IsEmpty((string)Source[Source.Count - 1]))
				{
					Source.Add(string.Empty);
				}
			}
		}

		/// <summary>
		/// Removes the field with the specified name.
		/// </summary>
		/// <param name="name">The specified field's name.</param>
		public void RemoveField(string name)
		{
			RemoveField(GetFieldIndex(name));
		}

		/// <summary>
		/// Removes the field at the specified index.
		/// </summary>
		/// <param name="index">Index of removed field.</param>
		public void RemoveField(int index)
		{
			if (index > -1 && index < FieldList.Count)
			{
				InternalRemoveField(index);
				Parse(HeaderStart, Source);
			}
		}

		/// <summary>
		/// Removes a field item from the field.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="itemName">Item name to remove. It must NOT be in lowercase.</param>
		public void RemoveFieldItem(string fieldName, string itemName)
		{
			RemoveFieldItem(GetFieldIndex(fieldName), itemName);
		}

		/// <summary>
		/// Removes a field item from the field.
		/// </summary>
		/// <param name="fieldIndex">Index of the field.</param>
		/// <param name="itemName">Item name to remove. It must NOT be in lowercase.</param>
		public void RemoveFieldItem(int fieldIndex, string itemName)
		{
			if (fieldIndex < 0 || fieldIndex >= FieldList.Count)
			{
				return;
			}

			string[] fieldSource = GetFieldSource(fieldIndex);
			int fieldStart = GetFieldStart(fieldIndex);
			// fieldStart must be read before InternalRemoveField, which changes the source.
			fieldSource = InternalRemoveFieldItem(fieldSource, itemName);

			InternalRemoveField(fieldIndex);
			InternalInsertFieldSource(fieldStart, fieldSource);
			Parse(HeaderStart, Source);
		}

		/// <summary>
		/// Clears a field item to the field.
		/// Header's parameters are still exist but their values are emprty.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="itemName">Item name to clear. It must NOT be in lowercase.</param>
		public void ClearFieldItem(string fieldName, string itemName)
		{
			ClearFieldItem(GetFieldIndex(fieldName), itemName);
		}
		/// <summary>
		/// Clears a field item to the field.
		/// Header's parameters are still exist but their values are emprty.
		/// </summary>
		/// <param name="fieldIndex">Index of the field.</param>
		/// <param name="itemName">Item name to clear. It must NOT be in lowercase.</param>
		public void ClearFieldItem(int fieldIndex, string itemName)
		{
			if (fieldIndex < 0 || fieldIndex >= FieldList.Count)
			{
				return;
			}

			string[] fieldSource = GetFieldSource(fieldIndex);
			int fieldStart = GetFieldStart(fieldIndex);
			fieldSource = InternalClearFieldItem(fieldSource, itemName);

			InternalRemoveField(fieldIndex);
			InternalInsertFieldSource(fieldStart, fieldSource);
			Parse(HeaderStart, Source);
		}

		/// <summary>
		/// Gets the fields list.
		/// </summary>
		public List<HeaderField> FieldList
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the header's source.
		/// </summary>
		public IList Source
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the index at which the header begins.
		/// </summary>
		public int HeaderStart
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the index at which the header ends.
		/// </summary>
		public int HeaderEnd
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets an ability to fold lines to a certain number of chars per a line.
		/// The value 0 disallows this feature.
		/// </summary>
		public int CharsPerLine
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the item delimiter (';' by default).
		/// </summary>
		public char ItemDelimiter
		{
			get;
			set;
		}
	}
}
