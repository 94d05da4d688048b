/*
 * Serializes ListComboModel with Park and reads it back, with null staying null both ways. When
 * deserialization throws, the input is checked for NA. An NA string yields an empty model whose
 * Display is the NA constant, and any other unreadable input rethrows the original exception.
 */
using System;
using ParkFramework;
using Peak.Tools;
using UIUtilities.Editors.Models;

namespace Obberio.Rendering.Converters;

public class ListComboModelConverter: IConverter<ListComboModel>
{
    public string Convert(ListComboModel value)
    {
        if (value == null)
        {
            return null;
        }

        return Park.Serialize(value);
    }

    public ListComboModel Convert(string value)
    {
        // Value cannot be empty
        if (value == null)
        {
            return null;
        }

        try
        {
            return Park.Deserialize<ListComboModel>(value);
        }
        catch (Exception)
        {
            ListComboModel newValue = new ListComboModel();
            if (NAHelper.IsNA(value))
            {
                newValue.Display = NAHelper.Constants.DisplayableNAValue;
                return newValue;
            }

            throw;
        }
    }
}
