/*
 * Single-sign-on provider, converted for JSON by TolerantStringEnumConverter; Okta and Entra carry
 * lowercase EnumMember values.
 */
using Newtonsoft.Json;
using Peak.Tools.Serialization;
using System.Runtime.Serialization;

namespace Obberio.Models;

[JsonConverter(typeof(TolerantStringEnumConverter))]
public enum SsoProvider
{
    None = 0,
    [EnumMember(Value = "okta")]
    Okta,
    [EnumMember(Value = "entra")]
    Entra
}
