using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BRASATEC.Files.Readers.Csv
{
	/// <summary>
	/// Reads a CSV file of numbers, but for the given text columns. Fields are separated by the
	/// locale's list separator; a field in double quotes may hold it, and "" stands for one quote.
	/// A first line with a value that is neither blank nor a number in a number column is the header.
	/// </summary>
	public class NumericCsvFileReader
	{
		private readonly string _fileName;
		private readonly string _separator;
		private StreamReader _reader;

		public NumericCsvFileReader(string strFile, CultureInfo locale, int[] aiTextColumns)
		{
			_fileName = strFile;
			_separator = locale.TextInfo.ListSeparator;
			Header = new string[0];
			SeekToBegin();
			string[] astrFirst = ReadRecord();
			if (astrFirst != null && astrFirst.Where((s, i) => !aiTextColumns.Contains(i) && s.Trim().Length > 0 && !double.TryParse(s, locale, out _)).Any())
				Header = astrFirst;
			SeekToBegin();
		}

		/// <summary>
		/// The header's fields; empty when the file has none.
		/// </summary>
		public string[] Header { get; private set; }

		/// <summary>
		/// The 1-based line number of the line last read, the header counted.
		/// </summary>
		public int Line { get; private set; }

		public void Close()
		{
			if (_reader != null)
			{
				_reader.Close();
				_reader = null;
			}
		}
		public void SeekToBegin()
		{
			Close();
			_reader = new StreamReader(_fileName);
			Line = 0;
			if (Header.Length > 0)
				ReadRecord();
		}
		/// <summary>
		/// Returns the next line's fields: null at the end of the file, an empty array for a blank line.
		/// </summary>
		public string[] ReadRecord()
		{
			string strLine = _reader.ReadLine();
			if (strLine == null)
				return null;
			++Line;
			var fields = new List<string>();
			if (strLine.Trim().Length == 0)
				return fields.ToArray();

			var field = new StringBuilder();
			bool bQuoted = false;
			for (int i = 0; i < strLine.Length; ++i)
			{
				if (strLine[i] == '"')
				{
					// a doubled quote inside quotes stands for one quote
					if (bQuoted && i + 1 < strLine.Length && strLine[i + 1] == '"')
						field.Append(strLine[i++]);
					else
						bQuoted = !bQuoted;
				}
				else if (!bQuoted && string.CompareOrdinal(strLine, i, _separator, 0, _separator.Length) == 0)
				{
					fields.Add(field.ToString());
					field.Clear();
					i += _separator.Length - 1;
				}
				else
					field.Append(strLine[i]);
			}
			fields.Add(field.ToString());
			return fields.ToArray();
		}
	}
}
