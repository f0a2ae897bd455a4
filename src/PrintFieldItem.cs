/*
 * Pairs a print field name with its description, which defaults to "Invalid Print Field".
 */
namespace Dorleno
{
	public class PrintFieldItem
	{
		public string Field { get; set; }
		public string Description { get; set; } = "Invalid Print Field";

	}
}
