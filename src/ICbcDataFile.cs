/*
 * Reads respondents in turn; restarts from the beginning; closes.
 */
namespace BRASATEC.Data.Cbc.Abstractions
{
	public interface ICbcDataFile
	{
		CbcRespondent ReadNextRespondent();
		void SeekToBegin();
		void Close();
	}
}
