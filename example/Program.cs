/*
 * Prints the attribute table of a design file, then every respondent read from the paired response
 * file, taking the response type, none option and an optional culture from the arguments. The
 * attribute table is built from the design alone before the respondent file is opened. Respondents
 * are read until ReadNextRespondent returns null. The exit code is 2 for too few arguments, 1 for
 * any exception (its message goes to standard error) and 0 otherwise.
 */
using System;
using System.Globalization;
using BRASATEC.Data.Cbc.Abstractions;
using BRASATEC.Data.Conjoint.Attributes.Abstractions;
using BRASATEC.Files.Readers.Cbc.DualCsv;

namespace BRASATEC.Example
{
	/// <summary>
	/// Prints the attribute table and the respondents of a CBC exercise:
	/// Example DESIGN RESPONSES TYPE NONE [CULTURE]
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 4)
			{
				Console.Error.WriteLine("usage: Example DESIGN RESPONSES PerTask|PerConcept|BestWorst None|PerTask|Dual [CULTURE]");
				return 2;
			}
			try
			{
				// The culture sets the field separator and decimal mark, as the German test shows;
				// without a fifth argument the invariant culture uses commas and decimal points.
				var locale = args.Length > 4 ? new CultureInfo(args[4]) : CultureInfo.InvariantCulture;
				// Enum.Parse throws on an unknown or wrongly cased name, and the catch below
				// reports it.
				var enumResponseType = Enum.Parse<CbcChoiceTaskResponseType>(args[2]);
				var enumNoneType = Enum.Parse<CbcChoiceTaskNoneOption>(args[3]);

				int[] aiNumLevels = null;
				AttributeCodingMethod[] aenumCodings = null;
				string[] astrAttLabels = null;
				DualCsvChoiceFile.BuildAttributeTable(args[0], locale, ref aiNumLevels, ref aenumCodings, ref astrAttLabels);
				// The labels stay null when the design has no header, so the 1-based attribute
				// position is printed in their place.
				for (int i = 0; i < aiNumLevels.Length; ++i)
					Console.WriteLine("{0}: {1} levels, {2}", astrAttLabels == null ? (i + 1).ToString() : astrAttLabels[i], aiNumLevels[i], aenumCodings[i]);

				using (var file = new DualCsvChoiceFile(args[0], args[1], enumResponseType, enumNoneType, locale))
				{
					CbcRespondent respondent;
					while ((respondent = file.ReadNextRespondent()) != null)
					{
						Console.WriteLine("Respondent {0}", respondent.ID);
						for (int t = 0; t < respondent.Tasks.Count; ++t)
							Console.WriteLine("  task {0}: {1}{2}", t + 1, string.Join(" ", respondent.Tasks[t].Responses),
								enumNoneType == CbcChoiceTaskNoneOption.Dual ? ", dual " + respondent.Tasks[t].DualResponseChoice : "");
					}
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.Message);
				return 1;
			}
			return 0;
		}
	}
}
