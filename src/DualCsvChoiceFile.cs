using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BRASATEC.Data.Cbc.Abstractions;
using BRASATEC.Data.Conjoint.Attributes.Abstractions;
using BRASATEC.Data.Conjoint.Design;
using BRASATEC.Extensions.Core;
using BRASATEC.Files.Readers.Cbc.Design;

namespace BRASATEC.Files.Readers.Cbc.DualCsv
{
	/// <summary>
	/// This class takes a CBC design file and a CSV respondent file that together define a CBC exercise.
	/// Responses can be either per-task or per-concept (and possibly with constant sum).  
	/// </summary>
	public class DualCsvChoiceFile : ICbcDataFile, IDisposable
	{
		private RespondentFile _responses;
		private readonly ConjointDesign _design = new ConjointDesign();
		private readonly string _designFile = string.Empty;
		private readonly string _responseFile = string.Empty;
		private readonly CbcChoiceTaskResponseType _responseType = CbcChoiceTaskResponseType.PerConcept;
		private readonly CbcChoiceTaskNoneOption _noneType;
		private readonly bool _designHasNoneOption;


		public DualCsvChoiceFile(string strDesignFile, string strResponseFile, CbcChoiceTaskResponseType enumResponseType, CbcChoiceTaskNoneOption enumNoneType, CultureInfo locale)
		{
			if (!File.Exists(strDesignFile))
				throw new FileNotFoundException("The design file '" + strDesignFile + "' was not found.", strDesignFile);
			if (!File.Exists(strResponseFile))
				throw new FileNotFoundException("The response file '" + strResponseFile + "' was not found.", strResponseFile);

			_designFile = strDesignFile;
			// Only the first task of the first version is checked for an all-zero concept. Any
			// error while reading the design there gives false instead of throwing.
			_designHasNoneOption = DesignHasNoneOption(_designFile, locale);

			using (var design = new CbcDesignFile(strDesignFile, locale, true))
			{
				ConjointDesignVersion version;
				while (design.ReadNextVersion(out version))
					_design.Add(version);
			}
			_responseFile = strResponseFile;
			_responseType = enumResponseType;
			_noneType = enumNoneType;

			// if user wants per-concept responses, and design has a none concept, then none is per-task
			if (_responseType == CbcChoiceTaskResponseType.PerConcept && _designHasNoneOption)
				_noneType = CbcChoiceTaskNoneOption.PerTask; // design has none option

			// The per-concept override above has already replaced Dual with PerTask when the
			// design has a none concept. So this check only fires for per-concept data without a
			// design none concept.
			if (_responseType == CbcChoiceTaskResponseType.PerConcept && _noneType == CbcChoiceTaskNoneOption.Dual)
				throw new Exception("Dual none responses cannot be used with per-concept (constant sum) responses.");
			// Reached with Dual only for per-task or best-worst responses, because a design none
			// concept competes with a separate dual-none answer.
			if (_designHasNoneOption && _noneType == CbcChoiceTaskNoneOption.Dual)
				throw new Exception("Dual none responses cannot be used with none concepts in the design.");
			// open the responses only once the options are known to fit, so a throw above leaves no file open
			_responses = new RespondentFile(strResponseFile, locale);
		}
		~DualCsvChoiceFile()
		{
			Close();
		}
		public void Close()
		{
			// close response file
			if (_responses != null)
			{
				_responses.Close();
				_responses = null;
			}
		}
		public void SeekToBegin()
		{
			_responses.SeekToBegin();
		}
		public CbcRespondent ReadNextRespondent()
		{
			// test for file open:
			if (_responses == null)
				throw new Exception("The file has not been opened.");

			CbcRespondent resp;
			try
			{
				string strRespondent = string.Empty;
				// read response data:
				int iVersion;
				double[] adResponses;
				if (!_responses.ReadNextRespondent(out strRespondent, out iVersion, out adResponses))
					return null;

				// verify version:
				if (iVersion < 1 || iVersion > _design.Count)
					throw new Exception(string.Format("Respondent {0} has an invalid version ({1}).", strRespondent, iVersion));

				// Versions in the response file are 1-based. With 3 versions, only 1..3 are
				// accepted.
				var version = _design[iVersion - 1];
				resp = new CbcRespondent { ID = strRespondent };

				// iterate over tasks
				int iNumTasks = version.TaskCount;

				switch(_responseType)
				{
					case CbcChoiceTaskResponseType.PerTask:
					{
						int iExpectedResponses = iNumTasks;
						// With Dual, each task takes two values in the order choice, dual answer.
						// For 12 tasks that is 24 values: c1, d1, c2, d2, and so on.
						if (_noneType == CbcChoiceTaskNoneOption.Dual)
							iExpectedResponses *= 2;
						if (adResponses.Length != iExpectedResponses)
						{
							if (_noneType == CbcChoiceTaskNoneOption.Dual)
								throw new Exception(string.Format("The number of responses ({0}) should be twice the number of tasks ({1}) (task response and dual none response).", adResponses.Length, iNumTasks));
							else
								throw new Exception(string.Format("The number of responses ({0}) should be equal to the number of tasks ({1}).", adResponses.Length, iNumTasks));
						}
						int j = 0;
						for (int t = 0; t < iNumTasks; ++t)
						{
							// define a task
							int alts = version[t].ConceptCount;
							// An extra none row is added only when the design has no none concept
							// of its own. The row is last, and the copy loop below never fills it
							// from the design.
							if (!_designHasNoneOption && _noneType == CbcChoiceTaskNoneOption.PerTask)
								++alts; // add 1 for none
							var task = new CbcChoiceTask { Concepts = MatrixExtensions.AllocateMatrix<double>(alts, version[t].AttributeCount) };

							// add choice task concepts to the design
							for (int k = 0; k < version[t].ConceptCount; ++k)
								for (int i = 0; i < version[t].AttributeCount; ++i)
									task[k][i] = version[t][k][i];

							// put in a default no-choice array, just in case there's no response
							var resp_choices = new double[alts];

							// A value of 0, a negative value or a blank field (read as 0) leaves
							// the row all zeros, meaning no choice. Only values above the
							// alternative count, including any none, are rejected. Convert.ToInt32
							// rounds fractions, so 2.4 selects concept 2.
							if (adResponses[j] >= 1 && adResponses[j] <= alts)
							{
								int iChoice = Convert.ToInt32(adResponses[j]);
								resp_choices[iChoice - 1] = 1.0;
							}
							else if (adResponses[j] > alts)
								throw new Exception(string.Format("The response for task {0} ({1}) is greater than the number of concepts (plus any none option).", t+1, adResponses[j]));
							++j;

							task.Responses = resp_choices;

							// handle dual none
							if (_noneType == CbcChoiceTaskNoneOption.Dual)
							{
								// Dual answers are coded 0 = both, 1 = acceptable, 2 = preferred.
								// Any other code aborts the respondent.
								task.DualResponseChoice = Convert.ToInt32(adResponses[j]) switch {
									0 => CbcDualNoneResponse.Both,
									1 => CbcDualNoneResponse.Acceptable,
									2 => CbcDualNoneResponse.Preferred,
									_ => throw new Exception(string.Format("The dual-none response for task {0} ({1}) is not valid.", t + 1, adResponses[j]))
								};
								++j;
							}

							// add task to respondent
							resp.AddTask(task);
						}
					}
					break;

					case CbcChoiceTaskResponseType.PerConcept:
					{
						// compute total number of concepts
						int iTotalConcepts = 0;
						// With 3 tasks of 4 concepts and an added none per task, the total is 3*4
						// + 3 = 15 values.
						foreach (ConjointTask card in version)
							iTotalConcepts += card.ConceptCount;
						if (!_designHasNoneOption && _noneType == CbcChoiceTaskNoneOption.PerTask)
							iTotalConcepts += iNumTasks;

						// check that the number of responses equals the total number of concepts
						if (adResponses.Length != iTotalConcepts)
							throw new Exception(string.Format("The number of responses ({0}) is not equal to the total number of concepts (including none) for all tasks ({1}).", adResponses.Length, iTotalConcepts));

						int j = 0;
						for (int t = 0; t < iNumTasks; ++t)
						{
							// define a task
							int alts = version[t].ConceptCount;
							if (!_designHasNoneOption && _noneType == CbcChoiceTaskNoneOption.PerTask)
								++alts; // add 1 for none
							var task = new CbcChoiceTask { Concepts = MatrixExtensions.AllocateMatrix<double>(alts, version[t].AttributeCount) };

							// add choice task concepts to the design
							for (int k = 0; k < version[t].ConceptCount; ++k)
								for (int i = 0; i < version[t].AttributeCount; ++i)
									task[k][i] = version[t][k][i];

							// add responses to task
							var resp_choices = new double[alts];
							// Values are consumed in file order, one per alternative. The added
							// none value comes last within each task.
							for (int k = 0; k < alts; ++k)
								resp_choices[k] = adResponses[j++];

							task.Responses = resp_choices;

							// add task to respondent
							resp.AddTask(task);
						}
					}
					break;

					case CbcChoiceTaskResponseType.BestWorst:
					{
						// Each task needs best then worst, plus a dual answer when Dual is set.
						// For 10 tasks that is 20 values, or 30 with Dual.
						int iExpectedResponses = iNumTasks * 2;
						if (_noneType == CbcChoiceTaskNoneOption.Dual)
							iExpectedResponses += iNumTasks;
						if (adResponses.Length != iExpectedResponses)
						{
							if (_noneType == CbcChoiceTaskNoneOption.Dual)
								throw new Exception(string.Format("The number of responses ({0}) should be three times the number of tasks ({1}) (best and worst responses, plus a dual none response).", adResponses.Length, iNumTasks));
							else
								throw new Exception(string.Format("The number of responses ({0}) should be twice the number of tasks ({1}) (best and worst responses).", adResponses.Length, iNumTasks));
						}
						int j = 0;
						for (int t = 0; t < iNumTasks; ++t)
						{
							// define a task
							int alts = version[t].ConceptCount;
							if (!_designHasNoneOption && _noneType == CbcChoiceTaskNoneOption.PerTask)
								++alts; // add 1 for none
							var task = new CbcChoiceTask { Concepts = MatrixExtensions.AllocateMatrix<double>(alts, version[t].AttributeCount) };

							// add choice task concepts to the design
							for (int k = 0; k < version[t].ConceptCount; ++k)
								for (int i = 0; i < version[t].AttributeCount; ++i)
									task[k][i] = version[t][k][i];

							// put in a default no-choice array, just in case there's no response
							var resp_choices = new double[alts];

							if (adResponses[j] >= 1 && adResponses[j] <= alts)
							{
								int iChoice = Convert.ToInt32(adResponses[j]);
								resp_choices[iChoice - 1] = 1.0;
							}
							else if (adResponses[j] > alts)
								throw new Exception(string.Format("The best response for task {0} ({1}) is greater than the number of concepts (plus any none option).", t + 1, adResponses[j]));
							++j;

							if (adResponses[j] >= 1 && adResponses[j] <= alts)
							{
								int iChoice = Convert.ToInt32(adResponses[j]);
								// Worst is stored as -1 in the same array as best (+1). If best
								// and worst name the same concept, worst overwrites best.
								resp_choices[iChoice - 1] = -1.0;
							}
							else if (adResponses[j] > alts)
								throw new Exception(string.Format("The worst response for task {0} ({1}) is greater than the number of concepts (plus any none option).", t + 1, adResponses[j]));
							++j;

							task.Responses = resp_choices;

							// handle dual none
							if (_noneType == CbcChoiceTaskNoneOption.Dual)
							{
								task.DualResponseChoice = Convert.ToInt32(adResponses[j]) switch {
									0 => CbcDualNoneResponse.Both,
									1 => CbcDualNoneResponse.Acceptable,
									2 => CbcDualNoneResponse.Preferred,
									_ => throw new Exception(string.Format("The dual-none response for task {0} ({1}) is not valid.", t + 1, adResponses[j]))
								};
								++j;
							}

							// add task to respondent
							resp.AddTask(task);
						}
					}
					break;

					default:
						throw new Exception("Unknown response type");
				}
			}
			catch (Exception ex)
			{
				// Any failure closes the response file. Later ReadNextRespondent calls then throw
				// "not opened" rather than continuing.
				Close();
				throw new Exception("Error in '" + _responseFile + "': " + ex.Message);
			}
			return resp;
		}
    
		/// <summary>
		/// Returns false, never throws, when the file is missing or unreadable. Only the first task
		/// of the first version is inspected.
		/// </summary>
		public static bool DesignHasNoneOption(string strFile, CultureInfo locale)
		{
			try
			{
				if (File.Exists(strFile))
				{
					using (var design = new CbcDesignFile(strFile, locale, true))
					{
						ConjointDesignVersion version;
						// only check the first version for a none option
						if (design.ReadNextVersion(out version))
						{
							var task = version[0];
							for (int i = 0; i < task.ConceptCount; ++i)
							{
								// look for an all-zero concept
								bool bIsNoneConcept = true;
								for (int j = 0; j < task.AttributeCount; ++j)
								{
									// Exact comparison: a concept counts as none only if every
									// attribute is exactly 0.0.
									if (task[i][j] != 0.0)
									{
										bIsNoneConcept = false;
										break;
									}
								}
								if (bIsNoneConcept)
									return true;
							}
						}
						return false;
					}
				}
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// The arrays are replaced only once at least one version is read. With no versions, the
		/// caller's arrays are left as passed in.
		/// </summary>
		public static void BuildAttributeTable(string strDesignFile, CultureInfo locale, ref int[] aiNumLevels, ref AttributeCodingMethod[] aenumCodings, ref string[] astrAttLabels)
		{
			// scan through all design cards, get attribute labels, and setup preliminary coding methods:
			using (var design = new CbcDesignFile(strDesignFile, locale, true))
			{
				bool bAllocated = false;
				// set attribute labels - entire file must have labels or none
				if (design.AttributeLabels.Count > 0)
					astrAttLabels = design.AttributeLabels.ToArray(); // only assign label if it exists
				else
					astrAttLabels = null;

				ConjointDesignVersion version = null;
				// read and verify data for each version:
				while (design.ReadNextVersion(out version))
				{
					// The table is sized from the design's attribute count when the first version
					// is read. Every concept row is indexed against that size.
					if (!bAllocated)
					{
						// allocate attribute table:
						int iNumAtts = design.AttributeCount;
						aiNumLevels = new int[iNumAtts];
						aenumCodings = new AttributeCodingMethod[iNumAtts];
						for (int i = 0; i < iNumAtts; ++i)
							aenumCodings[i] = AttributeCodingMethod.Categorical; // init to unknown
						bAllocated = true;
					}
					// set up attribute table and test for proper integer coding
					foreach (ConjointTask card in version)
						foreach (var row in card.Concepts)
						{
							for (int i = 0; i < row.Length; ++i)
								if (aenumCodings[i] != AttributeCodingMethod.Linear) // not integer
								{
									double fValue = row[i];
									// A non-negative whole value raises the level count to the
									// largest value seen: 0, 1, 2, 3 gives 3 levels. One
									// fractional or negative value, such as 2.5, makes the
									// attribute Linear with 0 levels. It is never reverted, since
									// Linear columns are skipped afterwards.
									if (fValue >= 0 && (fValue % 1.0) == 0.0)
										aiNumLevels[i] = Math.Max(aiNumLevels[i], Convert.ToInt32(fValue));
									else
									{
										aenumCodings[i] = AttributeCodingMethod.Linear;
										aiNumLevels[i] = 0;
									}
								}
						}
				}
			}

			// special case: if there is only one value level and all values are cat (0 or 1),
			// then turn them all to linear.
			bool bAllOnes = true;
			// If every attribute is Categorical with at most 1 level (only 0/1 values), all of
			// them are switched to Linear.
			for (int i = 0; i < aiNumLevels.Length && bAllOnes; ++i)
				if (aiNumLevels[i] > 1 || aenumCodings[i] != AttributeCodingMethod.Categorical)
					bAllOnes = false;
			if (bAllOnes)
				for (int i = 0; i < aenumCodings.Length; ++i)
					aenumCodings[i] = AttributeCodingMethod.Linear;

		}

		public void Dispose()
		{
			Close();
		}
	}
}
