namespace CalraTo.DataBinding
{
	public delegate void OnValueSettedDel(string key, string value);

	public interface IDataBindingManager
	{
		OnValueSettedDel OnValueSetted { get; set; }
		DataExporter Exporter { get; set; }

		object GetValue(string key);
		void Clear();
	}
}
