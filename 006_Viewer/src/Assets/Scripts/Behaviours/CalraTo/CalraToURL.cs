/*
 * Turns a URL template into placeholder objects and resolves each one to text for the URL.
 * GetCalraToUrlParameters finds every @[...] placeholder, then every @{...} placeholder, and wraps
 * them as single-value or group parameters in that order. Each placeholder body is split on "|":
 * the first part is "key" or "key->textvalue", and later parts are options such as escape=,
 * separator= and filter=. GetUrlData reads the bound values from ViewerData.DataBindingManager,
 * joins group members, and percent-escapes the result unless escape=false was given.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class CalraToURL : MonoBehaviour {

	static string partsSeparator = "|";
	/// <summary>
	/// The match is lazy, so a placeholder ends at its first closing bracket (for @[) or brace (for
	/// @{). An option value therefore cannot contain that character, nor "|", which splits the
	/// parts.
	/// </summary>
	static string supportedChars = ".*?";
	static string separatorPattern = "separator=";
	static string filterPattern = "filter=";
	static string escapePattern = "escape=";
	static string urlParametersPattern = "@\\[" + supportedChars + "\\]";
	static string urlGroupParametersPattern = "@\\{" + supportedChars + "\\}";
	static string DEFAULT_SEPARATOR = ";";

	public static List<CalraToUrlParameter> GetCalraToUrlParameters(string url)
    {
		List<CalraToUrlParameter> list = new List<CalraToUrlParameter>();

		// URL PARAMETERS
		foreach (var item in Regex.Matches(url, urlParametersPattern))
        {
			list.Add(new CalraToUrlParameter(item.ToString()));
		}

		// URL GROUP PARAMETERS
		foreach (var item in Regex.Matches(url, urlGroupParametersPattern)) 
		{
			list.Add(new CalraToUrlGroupParameter(item.ToString()));
		}

		return list;
    }

	public class CalraToUrlParameter
	{
		public string UrlSubstring { get; set; }
		public string Key { get; set; }
		public bool TextValue { get; set; }
		public bool Escape { get; set; }
		string[] StringParts;

		public CalraToUrlParameter(string substring) {
			Escape = true;
			UrlSubstring = substring;
			
			// Drops the two-character opener and the one-character closer, so
			// "@[city->textvalue|escape=false]" becomes "city->textvalue|escape=false", which then
			// splits into two parts.
			string cleanString = substring.Substring(2, substring.Length - 3);
			StringParts = cleanString.Split(new string[] { partsSeparator }, System.StringSplitOptions.RemoveEmptyEntries);
			
			// HandlePart is virtual and runs inside this base constructor, so a subclass override
			// executes before the subclass constructor body does.
			for (int i = 0; i < StringParts.Length; i++)
				 HandlePart(StringParts[i], i);
		}

		protected virtual void HandlePart(string part, int index)
		{
			if (index == 0) {
				HandleBaseData(part);
			}
			else
			{
				if (part.StartsWith(escapePattern)) { 
					HandleEscape(part);
				}
			}
		}
		
		protected virtual void HandleBaseData(string input) { 
			// "city->textvalue" gives Key "city" and TextValue true, compared case-insensitively.
			// Any other text after "->" leaves TextValue false.
			var baseDataSplit = input.Split(new string[] { "->" }, System.StringSplitOptions.RemoveEmptyEntries);
			Key = baseDataSplit[0];
			if (baseDataSplit.Length > 1 && baseDataSplit[1].ToLower() == "textvalue") {
				TextValue = true;
			}
		}
		protected virtual void HandleEscape(string input) { 
			string escapeString = input.Replace(escapePattern, "");
			bool parsedEscape = true;
			// bool.TryParse accepts "true" or "false" in any case; any other text leaves Escape at
			// its default of true.
			if (bool.TryParse(escapeString, out parsedEscape)) {
				Escape = parsedEscape;
			}
		}


		public override string ToString()
        {
			return this.GetType().Name + " UrlSubstring=" + UrlSubstring + " Key=" + Key + " TextValue=" + TextValue;
		}

		public virtual string GetUrlData()
        {
			string result = "";
			object value = null;
			if (TextValue)
			{
				value = ViewerData.DataBindingManager.GetTextValue(Key);
			}
			else {
				value = ViewerData.DataBindingManager.GetValue(Key);
			}
			if (value != null) { result = value.ToString(); }
			if (Escape && !string.IsNullOrEmpty(result)) { result = WWW.EscapeURL(result).Replace("+", "%20"); }
			return result;
        }
	}

	public class CalraToUrlGroupParameter : CalraToUrlParameter
    {
		public string Separator { get; set; }
		public bool IncludeNullOrEmpty { get; set; }
		public List<CalraToUrlFilter> Filters { get; set; }

		/// <summary>
		/// The base constructor has already parsed the parts, so this default of ";" applies only
		/// when no separator= part, or an empty one, was given.
		/// </summary>
		public CalraToUrlGroupParameter(string substring) : base(substring) {
			if (string.IsNullOrEmpty(Separator)) {
				Separator = DEFAULT_SEPARATOR;
			}
		}

		protected override void HandlePart(string part, int index)
		{
			base.HandlePart(part, index);

			if (part.StartsWith(separatorPattern))
			{
				HandleSeparator(part);
			}
			else if (part.StartsWith(filterPattern)) {
				HandleFilter(part, index);
			}
		}

		protected virtual void HandleSeparator(string input) {
			Separator = input.Replace(separatorPattern, "");
		}
		protected virtual void HandleFilter(string input, int index) {
			if (Filters == null) { Filters = new List<CalraToUrlFilter>(); }
			CalraToUrlFilter filter = new CalraToUrlFilter(input.Replace(filterPattern, ""));
			Filters.Add(filter);
		}

		public override string GetUrlData()
		{
			string result = "";
			List<string> groupCollection = new List<string>();

			// COLLECTION
			if (Filters != null && Filters.Count > 0)
			{
				// Each filter scans the whole group and appends every key it passes, so with
				// several filters the kept keys are concatenated in filter order.
				foreach (var filter in Filters)
				{
					foreach (var key in ViewerData.DataBindingManager.GetGroup(Key))
					{
						string value = null;
						// Get Value
						if (filter.TextValue)
						{
							value = ViewerData.DataBindingManager.GetTextValue(key);
						}
						else
						{
							value = ViewerData.DataBindingManager.GetValue(key)?.ToString();
						}
						
						// Apply filter to collection
						try
						{
							// Reflection finds the named string method that takes one string, such
							// as Contains or StartsWith, and calls it on the value with Parameter,
							// casting the result to bool. A null value, an unknown name or a
							// non-bool result throws, is logged, and that key is left out.
							bool filterPassed = (bool)value.GetType().GetMethod(filter.Operation, new System.Type[] { typeof(string) }).Invoke(value, new object[] { filter.Parameter });
							if (filterPassed)
							{
								groupCollection.Add(key);
							}
						}
						catch (System.Exception e)
						{
							Debug.LogError(e.Message);
						}
					}
				}
			}
			else {
				groupCollection = ViewerData.DataBindingManager.GetGroup(Key);
			}

			foreach (var item in groupCollection) {
				object value = null;

				if (TextValue)
				{
					value = ViewerData.DataBindingManager.GetTextValue(item);
				}
				else {
					value = ViewerData.DataBindingManager.GetValue(item);
				}

				// Null values are skipped unless IncludeNullOrEmpty is set, in which case they are
				// written as "null".
				if (value != null || IncludeNullOrEmpty) { 
					result += (value == null ? "null" : value.ToString()) + Separator;
				}
			}
			// Removes the trailing separator: values "a" and "b" with ";" build "a;b;", which
			// becomes "a;b".
			if (result.Length > Separator.Length) result = result.Substring(0, result.Length - Separator.Length);
			
			// ESCAPE STRING
			if (Escape && !string.IsNullOrEmpty(result))
			{
				result = WWW.EscapeURL(result).Replace("+", "%20");
			}

			return result;
		}


		public override string ToString()
        {
			return base.ToString() + " Separator=" + Separator;
        }
	}

	public class CalraToUrlFilter
	{
		public bool TextValue { get; set; }
		public string Operation { get; set; }
		public string Parameter { get; set; }

		public CalraToUrlFilter(string input)
		{
			// Splits into at most three words, so the parameter may itself contain spaces: "value
			// Contains New York" gives Parameter "New York". Input with fewer than three words
			// leaves all three properties at their defaults.
			var filterSplit = input.Split(new string[] { " " }, 3, System.StringSplitOptions.RemoveEmptyEntries);
			if (filterSplit.Length == 3)
			{
				TextValue = filterSplit[0].ToLower() == "textvalue";
				Operation = filterSplit[1];
				Parameter = filterSplit[2];
			}
		}

		public override string ToString()
        {
			return string.Format("[CalraToUrlFilter: TextValue={0}, Operation={1}, Parameter={2}]", TextValue, Operation, Parameter);
		}
	}

	public class CalraToFilterCollectionEntry { 
		public object Value { get; set; }
		public string TextValue { get; set; }
		public string Key { get; set; }
	}
}
