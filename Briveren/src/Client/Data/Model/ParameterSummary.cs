/*
 * Holds running int totals of distance and duration; AddValues adds one pair to both totals, and
 * the copying constructor starts from another summary's totals.
 */
namespace Briveren.Client.Data.Model
{
	public class ParameterSummary {
		public ParameterSummary ()
		{
		}

		public ParameterSummary (ParameterSummary summaryToClone)
		{
			this.Distance = summaryToClone.Distance;
			this.Duration = summaryToClone.Duration;
		}
		
		public void AddValues (int distance, int duration)
		{
			this.Duration += duration;
			this.Distance += distance;
		}
		
		public int Distance { get; set; }

		public int Duration { get; set; }
	}

}
