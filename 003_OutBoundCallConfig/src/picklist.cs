/*
 * One option of a picklist, state or status attribute, with all values as strings.
 */
namespace OutBoundCallConfig
{
	/// <summary>
	/// </summary>
	public class picklist
	{
		public picklist()
		{

		}
		public string OptionValue=null;
		public string Description=null;
        public string DefaultStatus = null;
        public string State = null;
	}
}
