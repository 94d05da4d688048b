/*
 * Turns a ComboModel into a string and back. An NA model becomes the displayable NA constant.
 * Otherwise the custom input and keys are packed into the private ComboData record and serialized
 * with Park, and null is returned when both are absent. Reading reverses this: null stays null, an
 * NA string yields an NA model, and any other string is deserialized into ComboData and rebuilt.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using ParkFramework;
using Peak.Tools;
using UIUtilities.Editors.Models;

namespace Obberio.Rendering.Converters;

public class ComboConverter : IConverter<ComboModel>
{
    public string Convert(ComboModel value)
    {
        if (value == null)
        {
            return null;
        }
        
        if (value.IsNa)
        {
            return NAHelper.Constants.DisplayableNAValue;
        }

        var data = new ComboData();

        if (!string.IsNullOrEmpty(value.CustomInput))
        {
            data.CustomInput = value.CustomInput;
        }

        // An empty key set leaves Keys null rather than an empty array, so an empty model with no
        // custom input reaches the null return below.
        if (value.Any())
        {
            data.Keys = value.ToArray();
        }

        // Value cannot be empty; all properties should be non-null
        if (data.CustomInput == null && data.Keys == null)
        {
            return null;
        }

        return Park.Serialize(data);
    }

    public ComboModel Convert(string value)
    {
        // Value cannot be empty
        if (value == null)
        {
            return null;
        }

        if (NAHelper.IsNA(value))
        {
            return new ComboModel(true);
        }

        var data = Park.Deserialize<ComboData>(value);
        return new ComboModel(data.Keys, data.CustomInput);
    }

    private class ComboData
    {
        [JsonProperty(Order = 1)]
        public string CustomInput { get; set; }
        [JsonProperty(Order = 2)]
        public string[] Keys { get; set; }
    }
}
