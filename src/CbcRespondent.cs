/*
 * Holds a respondent's ID and answered tasks, in the order added.
 */
using System.Collections.Generic;

namespace BRASATEC.Data.Cbc.Abstractions
{
	public class CbcRespondent
	{
		public string ID { get; set; }
		public List<CbcChoiceTask> Tasks { get; } = new List<CbcChoiceTask>();

		public void AddTask(CbcChoiceTask task)
		{
			Tasks.Add(task);
		}
	}
}
