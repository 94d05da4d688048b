using System.Linq;

namespace Peak.Tools;

/// <summary>
/// This class regroups all characters that are valid for a document id or a boolean value and other usefull extension directly linked to these characters
/// </summary>
public static class CharacterHelper
{
    /// <summary>
    /// Allowed characters in document Id and file name
    /// </summary>
    public static readonly string ValidCharacterInDocumentIdAndFileNames = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789 !$&'()*+,-.:;<=>@[]^_`{|}~çÇÀÈÌÒÙàèìòùÁÉÍÓÚÝáéíóúýÂÊÎÔÛâêîôûÃÑÕãñõÄËÏÖÜŸäëïöüÿœŒ";

    /// <summary>
    /// Allowed characters in database name
    /// </summary>
    public static readonly string ValidCharacterInDatabaseName = "abcdefghijklmnopqrstuvwxyz0123456789_$()+-";
    /// <summary>
    /// Test if the current string instance is a valid document id
    /// </summary>
    /// <param name="documentId">Current string instance to test</param>
    /// <returns>true if the current string instance is a valid document id</returns>
    public static bool IsValidDocumentId(this string documentId)
    {
        // An empty string passes, since All is true on no characters. A null string throws.
        // Accented letters pass only in their single precomposed form.
        return documentId.All(c => c.IsValid(ValidCharacterInDocumentIdAndFileNames));
    }

    /// <summary>
    /// Get all invalid characters in current instance
    /// </summary>
    /// <param name="name">Current string instance to test</param>
    /// <returns>all invalid characters in current instance</returns>
    public static string GetInvalidCharacterInDocumentIdAndFileNames(this string name)
    {
        // Invalid characters come back in their original order, and repeats are kept, so "a/b/c"
        // gives "//". An empty result means every character is allowed.
        return new string(name.Where(c => !c.IsValid(ValidCharacterInDocumentIdAndFileNames)).ToArray());
    }

    /// <summary>
    /// Test if the current string instance is a valid database name
    /// </summary>
    /// <param name="databaseName">Current string instance to test</param>
    /// <returns>true if the current string instance is a valid database name</returns>
    public static bool IsValidDatabaseName(this string databaseName)
    {
        // Only lowercase letters are listed, so "Sales" fails while "sales" passes. An empty name
        // passes too.
        return databaseName.All(c => c.IsValid(ValidCharacterInDatabaseName));
    }

    /// <summary>
    /// Test if char is contained in another string
    /// </summary>
    /// <param name="c">Current char instance to test</param>
    /// <param name="validChar">Valid char to test with</param>
    /// <returns>true if validChar contains c</returns>
    private static bool IsValid(this char c, string validChar)
    {
        // The match is an exact, case-sensitive comparison of each character against the list,
        // scanning the whole list in the worst case.
        return validChar.Any(v => v == c);
    }
}
