/*
 * Reads respondent rows one at a time from a numeric CSV file, splitting each into an ID, a design
 * version number and response values. The reader stays open until Close nulls it, after which
 * reads throw. Any parse failure is rethrown with the file name and current line.
 */
using System;
using System.Globalization;
using BRASATEC.Files.Readers.Csv;

namespace BRASATEC.Files.Readers.Cbc.DualCsv
{
	internal class RespondentFile : IDisposable
	{
		private readonly string _fileName = string.Empty;
		private NumericCsvFileReader _reader;
		private readonly CultureInfo _locale;

		public RespondentFile(string fileName, CultureInfo locale)
		{
			_fileName = fileName;
			_locale = locale;
			_reader = new NumericCsvFileReader(fileName, locale, new int[1]); // open with a given locale
		}
		~RespondentFile()
		{
			Close();
		}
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
			_reader.SeekToBegin();
		}
		public bool ReadNextRespondent(out string strRespondent, out int iVersion, out double[] adResponses)
		{
			strRespondent = string.Empty;
			iVersion = -1;
			adResponses = null;

			// test for file open:
			if (_reader == null)
				throw new Exception("The file has not been opened.");

			try
			{
				string[] strRecord = _reader.ReadRecord();
				if (strRecord == null || strRecord.Length == 0)
					return false;

				// The first two fields are the ID and version, so a record {"A", "3", "2", ""}
				// gives ID "A", version 3 and responses {2, 0}, with blank fields read as zero.
				int idx = 0;
				strRespondent = strRecord[idx++];
				iVersion = int.Parse(strRecord[idx++]);
				adResponses = new double[strRecord.Length - 2];
				for (int i = 0; i < adResponses.Length; ++i)
				{
					adResponses[i] = 0;
																
					if (strRecord[idx].Trim().Length > 0)
						adResponses[i] = double.Parse(strRecord[idx], _locale);
														
					++idx;
				}
				if (idx != strRecord.Length)
					throw new Exception();
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in '{0}' on line {1}:\n{2}", _fileName, _reader.Line, ex.Message));
			}
			// A row with an empty ID also returns false, so the caller stops as if at end of file.
			return strRespondent.Length > 0;
		}
		#region IDisposable Members

		public void Dispose()
		{
			Close();
		}

		#endregion
	}
}
