/// <summary>
/// Storage kinds with fixed numeric values; no member has the value 1.
/// </summary>
public enum Storages
{
    Private = 0, Company = 2,
}
