using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BRASATEC.Data.Conjoint.Design;
using BRASATEC.Files.Readers.Csv;

namespace BRASATEC.Files.Readers.Cbc.Design
{
	/// <summary>
	/// Reads a CBC design file: a row per concept holding Version, Task, Concept, then one level
	/// code per attribute. The rows of a version stand together, its tasks and concepts in order.
	/// </summary>
	public class CbcDesignFile : IDisposable
	{
		private readonly string _fileName;
		private readonly CultureInfo _locale;
		private readonly bool _verify;
		private readonly NumericCsvFileReader _reader;
		private double[] _last = new double[3];
		private double[] _next;

		public CbcDesignFile(string strFile, CultureInfo locale, bool bVerify)
		{
			_fileName = strFile;
			_locale = locale;
			_verify = bVerify;
			_reader = new NumericCsvFileReader(strFile, locale, new int[0]);
			AttributeLabels = _reader.Header.Skip(3).ToList();
			// without a header, the first row tells the number of attributes
			string[] astrFirst = _reader.ReadRecord();
			AttributeCount = (_reader.Header.Length > 0 ? _reader.Header : astrFirst ?? new string[3]).Length - 3;
			_next = ParseRow(astrFirst);
		}

		public List<string> AttributeLabels { get; private set; }
		public int AttributeCount { get; private set; }

		public bool ReadNextVersion(out ConjointDesignVersion version)
		{
			version = null;
			if (_next == null)
				return false;

			version = new ConjointDesignVersion();
			double fVersion = _next[0];
			while (_next != null && _next[0] == fVersion)
			{
				double fTask = _next[1];
				var concepts = new List<double[]>();
				while (_next != null && _next[0] == fVersion && _next[1] == fTask)
				{
					concepts.Add(_next.Skip(3).ToArray());
					_next = ParseRow(_reader.ReadRecord());
				}
				version.Add(new ConjointTask { Concepts = concepts.ToArray() });
			}
			return true;
		}

		// Returns the values of the record just read, or null at the end of the file or a blank line.
		private double[] ParseRow(string[] astrRecord)
		{
			if (astrRecord == null || astrRecord.Length == 0)
				return null;
			try
			{
				if (_verify && astrRecord.Length != 3 + AttributeCount)
					throw new Exception(string.Format("The row has {0} fields instead of {1}.", astrRecord.Length, 3 + AttributeCount));
				double[] afRow = astrRecord.Select(s => double.Parse(s, _locale)).ToArray();
				// the row goes on the last one's task, starts its next task, or starts the next version
				bool bInOrder = afRow[0] == _last[0] && afRow[1] == _last[1] && afRow[2] == _last[2] + 1
					|| afRow[0] == _last[0] && afRow[1] == _last[1] + 1 && afRow[2] == 1
					|| afRow[0] == _last[0] + 1 && afRow[1] == 1 && afRow[2] == 1;
				if (_verify && !(bInOrder && afRow[0] >= 1))
					throw new Exception(string.Format("Version {0}, task {1}, concept {2} is out of order.", afRow[0], afRow[1], afRow[2]));
				_last = afRow;
				return afRow;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in '{0}' on line {1}: {2}", _fileName, _reader.Line, ex.Message));
			}
		}

		public void Dispose()
		{
			_reader.Close();
		}
	}
}
