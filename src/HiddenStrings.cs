// Stand-ins for the lookups that hide the program's strings and constants from a reader. They decode
// nothing: each returns a neutral value made from the id it is given (its digits as text, the number itself).
internal static class StringTable
{
    public static string dao(int id) => id.ToString(System.Globalization.CultureInfo.InvariantCulture);

    public static string Get(int id) => dao(id);
}

internal static class ResourceLookup
{
    public static string dao(int id) => StringTable.dao(id);
}

internal static class ConstantProvider
{
    public static int dar(int id) => id;
}

internal static class ConstantResolver
{
    public static int dar(int id) => id;
}
