using System.Collections.Generic;

namespace Quad
{
	/// <summary>
	/// zenmerexPropertyBag - named string values that a template is filled from
	/// </summary>
	public class zenmerexPropertyBag
	{
		private Dictionary<string, string> ix_properties = new Dictionary<string, string>();

		public void add(string a_name, string a_value)
		{
			ix_properties[a_name] = a_value;
		}

		public string query(string a_name, string a_default)
		{
			string ls_value;
			if (ix_properties.TryGetValue(a_name, out ls_value))
				return ls_value;
			return a_default;
		}
	}
}
