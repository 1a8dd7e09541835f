/*
 * xUnit tests of DualCsvChoiceFile, which write design and response text to temporary files and
 * open them with the invariant culture unless a test says otherwise. A response row holds an ID, a
 * version, then answers whose count and meaning depend on the response type and none option. The
 * tests check how rows become response arrays, dual-none codes and added none concepts, and the
 * messages for bad rows. They also cover rewinding, closing, locale parsing, quoting, design
 * order, the none-concept check and the attribute table.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BRASATEC.Data.Cbc.Abstractions;
using BRASATEC.Data.Conjoint.Attributes.Abstractions;
using BRASATEC.Files.Readers.Cbc.DualCsv;
using Xunit;
using Rt = BRASATEC.Data.Cbc.Abstractions.CbcChoiceTaskResponseType;
using No = BRASATEC.Data.Cbc.Abstractions.CbcChoiceTaskNoneOption;

namespace DualCsv.Tests
{
	public class DualCsvChoiceFileTests
	{
		// two versions of two tasks with two concepts; the design values are version * 10 + concept
		private const string Design = "Version,Task,Concept,Brand,Price\n1,1,1,1,11\n1,1,2,2,12\n1,2,1,2,11\n1,2,2,1,12\n2,1,1,1,21\n2,1,2,2,22\n2,2,1,2,21\n2,2,2,1,22\n";
		/// <summary>
		/// One version whose second concept in task 1 is all zeros, the none concept the
		/// design-none tests look for.
		/// </summary>
		private const string NoneDesign = "1,1,1,1,2\n1,1,2,0,0\n";
		private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		/// <summary>
		/// Each call makes a new temporary file, so no two cases share a file.
		/// </summary>
		private static string Write(string strText)
		{
			string strFile = Path.GetTempFileName();
			File.WriteAllText(strFile, strText);
			return strFile;
		}
		private static DualCsvChoiceFile Open(string strDesign, string strResponses, Rt type, No none)
		{
			return new DualCsvChoiceFile(Write(strDesign), Write(strResponses), type, none, Inv);
		}
		/// <summary>
		/// Uses the shared two-version design; Assert.Throws demands exactly Exception, not a
		/// subclass, and the message is returned for Contains checks.
		/// </summary>
		private static string Error(string strResponses, Rt type, No none)
		{
			using (var file = Open(Design, strResponses, type, none))
				return Assert.Throws<Exception>(() => file.ReadNextRespondent()).Message;
		}

		[Fact]
		public void OpenChecksTheFilesAndTheNoneOption()
		{
			// The response row is ID 1, version 1, then choices 1 and 2.
			string strDesign = Write(Design), strNoneDesign = Write(NoneDesign), strResponses = Write("1,1,1,2\n");
			// A missing file of either kind is expected to fail in the constructor, before any
			// read.
			Assert.Throws<FileNotFoundException>(() => new DualCsvChoiceFile(strDesign, strDesign + ".missing", Rt.PerTask, No.None, Inv));
			Assert.Throws<FileNotFoundException>(() => new DualCsvChoiceFile(strDesign + ".missing", strResponses, Rt.PerTask, No.None, Inv));
			// per-concept with a design none concept turns Dual to PerTask, and adds no none row
			using (var file = new DualCsvChoiceFile(strNoneDesign, Write("1,1,70,30\n"), Rt.PerConcept, No.Dual, Inv))
				Assert.Equal(new double[] { 70, 30 }, file.ReadNextRespondent().Tasks[0].Responses);
			// Per-concept answers with Dual are refused when the design has no none concept.
			Assert.Contains("per-concept", Assert.Throws<Exception>(() => new DualCsvChoiceFile(strDesign, strResponses, Rt.PerConcept, No.Dual, Inv)).Message);
			// A design none concept with per-task answers cannot take Dual.
			Assert.Contains("none concepts in the design", Assert.Throws<Exception>(() => new DualCsvChoiceFile(strNoneDesign, strResponses, Rt.PerTask, No.Dual, Inv)).Message);
		}

		[Fact]
		public void PerTaskReadsOneChoiceATaskWithAnAddedNone()
		{
			// Choice 3 with two concepts picks the added none; 0 and an empty field both leave a
			// task with no choice.
			using (var file = Open(Design, "1001,1,3,0\n1002,2,,2\n", Rt.PerTask, No.PerTask))
			{
				var first = file.ReadNextRespondent();
				Assert.Equal("1001", first.ID);
				Assert.Equal(new double[] { 0, 0, 1 }, first.Tasks[0].Responses);
				// The added none concept is an all-zero row appended after the design's concepts.
				Assert.Equal(new[] { new double[] { 1, 11 }, new double[] { 2, 12 }, new double[] { 0, 0 } }, first.Tasks[0].Concepts);
				Assert.Equal(new double[] { 0, 0, 0 }, first.Tasks[1].Responses);
				var second = file.ReadNextRespondent();
				Assert.Equal(new double[] { 0, 0, 0 }, second.Tasks[0].Responses);
				Assert.Equal(new double[] { 0, 1, 0 }, second.Tasks[1].Responses);
				// Version 2, task 2, concept 2 has the design row 1, 22.
				Assert.Equal(new double[] { 1, 22 }, second.Tasks[1][1]);
			}
			// Two concepts plus the none give 3, so 4 is out of range.
			Assert.Contains("(4) is greater than the number of concepts", Error("1,1,1,4\n", Rt.PerTask, No.PerTask));
			// One answer for two tasks.
			Assert.Contains("equal to the number of tasks (2)", Error("1,1,1\n", Rt.PerTask, No.None));
			// The design has only versions 1 and 2.
			Assert.Contains("invalid version (3)", Error("1,3,1,1\n", Rt.PerTask, No.None));
		}

		[Fact]
		public void PerTaskWithDualReadsADualCodeAfterEachChoice()
		{
			// After the version, each task takes a choice then a dual code: 2 then 1 gives {0,1}
			// and Acceptable, and 1 then 0 gives {1,0} and Both.
			using (var file = Open(Design, "1,1,2,1,1,0\n", Rt.PerTask, No.Dual))
			{
				var tasks = file.ReadNextRespondent().Tasks;
				Assert.Equal(new double[] { 0, 1 }, tasks[0].Responses);
				Assert.Equal(CbcDualNoneResponse.Acceptable, tasks[0].DualResponseChoice);
				Assert.Equal(new double[] { 1, 0 }, tasks[1].Responses);
				Assert.Equal(CbcDualNoneResponse.Both, tasks[1].DualResponseChoice);
			}
			// Dual codes run 0 to 2, so 3 is refused.
			Assert.Contains("dual-none response for task 2 (3)", Error("1,1,2,1,1,3\n", Rt.PerTask, No.Dual));
			// Two answers where two tasks with dual codes need four.
			Assert.Contains("twice the number of tasks (2)", Error("1,1,2,1\n", Rt.PerTask, No.Dual));
		}

		[Fact]
		public void PerConceptReadsOneValueAConceptWithTheNoneLast()
		{
			// Three values per task, the last for the none: 60, 40, 0 then 50, 25, 25.
			using (var file = Open(Design, "1,1,60,40,0,50,25,25\n", Rt.PerConcept, No.PerTask))
			{
				var tasks = file.ReadNextRespondent().Tasks;
				Assert.Equal(new double[] { 60, 40, 0 }, tasks[0].Responses);
				Assert.Equal(new double[] { 50, 25, 25 }, tasks[1].Responses);
			}
			// Four values where two tasks of three concepts need six.
			Assert.Contains("total number of concepts (including none) for all tasks (6)", Error("1,1,60,40,50,50\n", Rt.PerConcept, No.PerTask));
		}

		[Fact]
		public void BestWorstReadsBestAndWorstThenTheDualCode()
		{
			// Each task takes best, worst, then a dual code; the best concept gets 1 and the worst
			// -1, so 1, 2, 2 gives {1,-1} and Preferred.
			using (var file = Open(Design, "1,2,1,2,2,2,1,0\n", Rt.BestWorst, No.Dual))
			{
				var tasks = file.ReadNextRespondent().Tasks;
				Assert.Equal(new double[] { 1, -1 }, tasks[0].Responses);
				Assert.Equal(CbcDualNoneResponse.Preferred, tasks[0].DualResponseChoice);
				Assert.Equal(new double[] { -1, 1 }, tasks[1].Responses);
				Assert.Equal(CbcDualNoneResponse.Both, tasks[1].DualResponseChoice);
			}
			// Five answers with no dual codes, where two tasks need four.
			Assert.Contains("twice the number of tasks (2)", Error("1,1,1,2,2,1,1\n", Rt.BestWorst, No.None));
		}

		[Fact]
		public void SeekToBeginReadsAgainAndCloseOrAnErrorEndsReading()
		{
			// The header line is skipped; respondent C's choice 9 is out of range.
			using (var file = Open(Design, "ID,Version,T1,T2\nA,1,1,2\nB,2,2,1\nC,2,9,1\n", Rt.PerTask, No.None))
			{
				Assert.Equal("A", file.ReadNextRespondent().ID);
				Assert.Equal("B", file.ReadNextRespondent().ID);
				file.SeekToBegin();
				Assert.Equal("A", file.ReadNextRespondent().ID);
				file.ReadNextRespondent();
				// After this error every further read reports the file as not opened, so an error
				// ends reading.
				Assert.Throws<Exception>(() => file.ReadNextRespondent());
				Assert.Equal("The file has not been opened.", Assert.Throws<Exception>(() => file.ReadNextRespondent()).Message);
			}
			using (var file = Open(Design, "A,1,1,2\n", Rt.PerTask, No.None))
			{
				Assert.Equal("A", file.ReadNextRespondent().ID);
				// At the end of the file a read returns null and the file stays open until Close.
				Assert.Null(file.ReadNextRespondent());
				file.Close();
				Assert.Equal("The file has not been opened.", Assert.Throws<Exception>(() => file.ReadNextRespondent()).Message);
			}
		}

		[Fact]
		public void DesignHasNoneOptionLooksForAnAllZeroConceptInTheFirstTask()
		{
			Assert.True(DualCsvChoiceFile.DesignHasNoneOption(Write(NoneDesign), Inv));
			Assert.False(DualCsvChoiceFile.DesignHasNoneOption(Write(Design), Inv));
			// A missing file gives false rather than an exception.
			Assert.False(DualCsvChoiceFile.DesignHasNoneOption(Write(Design) + ".missing", Inv));
		}

		[Fact]
		public void BuildAttributeTableFindsLevelsCodingsAndLabels()
		{
			int[] aiLevels = null;
			AttributeCodingMethod[] aenumCodings = null;
			string[] astrLabels = null;
			DualCsvChoiceFile.BuildAttributeTable(Write(Design), Inv, ref aiLevels, ref aenumCodings, ref astrLabels);
			// Brand codes reach 2 and Price codes reach 22, and each count equals that column's
			// largest code.
			Assert.Equal(new[] { 2, 22 }, aiLevels);
			Assert.Equal(new[] { AttributeCodingMethod.Categorical, AttributeCodingMethod.Categorical }, aenumCodings);
			Assert.Equal(new[] { "Brand", "Price" }, astrLabels);

			DualCsvChoiceFile.BuildAttributeTable(Write("1,1,1,3,2.5\n1,1,2,1,-1\n"), Inv, ref aiLevels, ref aenumCodings, ref astrLabels);
			// Codes 3 and 1 give 3 categorical levels; 2.5 and -1 give a linear attribute with 0
			// levels; without a header the labels are null.
			Assert.Equal(new[] { 3, 0 }, aiLevels);
			Assert.Equal(new[] { AttributeCodingMethod.Categorical, AttributeCodingMethod.Linear }, aenumCodings);
			Assert.Null(astrLabels);

			DualCsvChoiceFile.BuildAttributeTable(Write("1,1,1,1,0\n1,1,2,0,1\n"), Inv, ref aiLevels, ref aenumCodings, ref astrLabels);
			// Each column holds codes 1 and 0, and both are expected linear.
			Assert.Equal(new[] { AttributeCodingMethod.Linear, AttributeCodingMethod.Linear }, aenumCodings);
		}

		[Fact]
		public void GermanFilesUseSemicolonsAndDecimalCommasWhateverTheThreadCulture()
		{
			// With the thread culture invariant, only the de-DE argument can make semicolons and
			// decimal commas parse.
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			string strDesign = Write("Version;Task;Concept;Gewicht\n1;1;1;0,5\n1;1;2;1,5\n");
			using (var file = new DualCsvChoiceFile(strDesign, Write("1001;1;0,5;0,5\n"), Rt.PerConcept, No.None, new CultureInfo("de-DE")))
			{
				var task = file.ReadNextRespondent().Tasks[0];
				Assert.Equal(new double[] { 0.5, 0.5 }, task.Responses);
				// The second concept's Gewicht is 1,5 in the file.
				Assert.Equal(1.5, task[1][0]);
			}
		}

		[Fact]
		public void QuotedFieldsMayHoldTheSeparatorAndQuotes()
		{
			// The quoted ID holds the separator and doubled quotes, each pair read as one quote;
			// the quoted version 1 still parses.
			using (var file = Open(Design, "\"Smith, \"\"J\"\"\",1,\"1\",2\n", Rt.PerTask, No.None))
				Assert.Equal("Smith, \"J\"", file.ReadNextRespondent().ID);
		}

		[Theory]
		[InlineData("2,1,1,1\n", 1)]
		[InlineData("V,T,C,A\n1,1,1,1\n1,1,3,2\n", 3)]
		[InlineData("1,1,1,1\n1,2,2,1\n", 2)]
		[InlineData("1,1,1,1\n1,1,2\n", 2)]
		public void DesignRowsMustBeNumberedInOrder(string strDesign, int iLine)
		{
			string strFile = Write(strDesign);
			// The design doubles as the response file, since the constructor fails before any
			// response is read.
			var ex = Assert.Throws<Exception>(() => new DualCsvChoiceFile(strFile, strFile, Rt.PerTask, No.None, Inv));
			Assert.StartsWith(string.Format("Error in '{0}' on line {1}:", strFile, iLine), ex.Message);
		}
	}
}
