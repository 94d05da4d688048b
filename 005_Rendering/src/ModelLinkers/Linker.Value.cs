using Obberio.Rendering.Converters;

namespace Obberio.Rendering.ModelLinkers
{
	public abstract partial class Linker<T>
	{
		/// <summary>
		/// Converts the stored string into the linker's value; data that does not convert gives the default value.
		/// </summary>
		private T GetValue(string stringValue, string caption)
		{
			if (stringValue == null)
				return default;

			try
			{
				return ConverterManager.Convert<T>(stringValue, caption);
			}
			catch (ConverterException)
			{
				return default;
			}
		}
	}
}
