/// <summary>
/// Holds a primary name, a secondary name and an environment ID.
/// </summary>
internal class NamePair
{
    public string PrimaryName { get; set; }

    public string SecondaryName { get; set; }

    public string EnvironmentID { get; set; }
}
