/*
 * Contract the key uses to ask each segment for its value.
 */
namespace Obberio.Models.AutoincrementKey
{
    public interface IAutoincrementEntry
    {
        string ValueAsString { get; }

        string Format { get; set; }

        string GenerateNextValue();
    }
}
