using System.Text.RegularExpressions;

namespace Quad
{
	public class zenmerexTools
	{
		/// <summary>
		/// parseTemplate : replaces each ${name} in the template with the value of that name in the bag,
		/// a name the bag doesn't hold stays as it is
		/// </summary>
		public static string parseTemplate(string a_template, zenmerexPropertyBag a_propBag)
		{
			return Regex.Replace(a_template, @"\$\{(\w+)\}", m => a_propBag.query(m.Groups[1].Value, m.Value));
		}
	}
}
