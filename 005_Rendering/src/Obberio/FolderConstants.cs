/*
 * Builds application data folder paths and tests folder paths for default media folder names.
 * IsDefaultImagesFolder and IsDefaultVideosFolder strip accents and lower-case the path, then
 * require both a media word and a reference-or-default word.
 */
using System;
using System.IO;
using Peak.Tools;

namespace Obberio
{
	internal static class FolderConstants
	{
		private const string ExternalLinkFolderName = "ExternalLink";
		private const string LogoFolderName = "Logo";
		private const string LoginImagesFolderName = "LoginImages";
		private const string CommonLoginImagesFolderName = "CommonLoginImages";
		private const string FormAttachmentsFolderName = "FormImages";
		private const string DraftAttachmentsFolderName = "DraftImages";
		private const string SsoTokensFolderName = "Sso";
		private const string CompanyFolderName = "Brivevia";
		
		/// <summary>
		/// Both slash styles, so paths can be split whichever separator they use.
		/// </summary>
		public static readonly char[] DirectorySepartorChars = new[] { '/', '\\' };
		public static readonly string Documents = "Paperless";
		/// <summary>
		/// Shared machine-wide data folder, with the external-links folder nested inside it.
		/// </summary>
		public static readonly string PaperlessMainFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Documents);
		public static readonly string ExternalLinks = Path.Combine(PaperlessMainFolder, ExternalLinkFolderName);

		/// <summary>
		/// Per-user local folder, with the SSO token folder inside it.
		/// </summary>
		public static readonly string BriveviaLocalFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CompanyFolderName);
		public static readonly string SsoTokens = Path.Combine(BriveviaLocalFolder, SsoTokensFolderName);

		/// <summary>
		/// Example: a path with "Fotos Referência" becomes "fotos referencia", which contains
		/// "foto" and "referencia", so it returns true. "Fotos" alone returns false.
		/// </summary>
		public static bool IsDefaultImagesFolder(string path)
		{
			var normalizedPath = path.RemoveAccents().ToLower();

			if (normalizedPath.Contains("photo") || normalizedPath.Contains("photos") || normalizedPath.Contains("image") || normalizedPath.Contains("images") ||
			    normalizedPath.Contains("foto") || normalizedPath.Contains("fotos") || normalizedPath.Contains("imagens") || normalizedPath.Contains("imagenes"))
			{
				if (normalizedPath.Contains("reference") || normalizedPath.Contains("defaut") || normalizedPath.Contains("default") ||
				    normalizedPath.Contains("referencia") || normalizedPath.Contains("defecto"))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Same two-word test as for images, with video words and "padrao" added to the default
		/// words.
		/// </summary>
		public static bool IsDefaultVideosFolder(string path)
		{
			var normalizedPath = path.RemoveAccents().ToLower();

			if (normalizedPath.Contains("video") || normalizedPath.Contains("videos"))
			{
				if (normalizedPath.Contains("reference") || normalizedPath.Contains("defaut") || normalizedPath.Contains("default") ||
				    normalizedPath.Contains("referencia") || normalizedPath.Contains("defecto") || normalizedPath.Contains("padrao"))
				{
					return true;
				}
			}

			return false;
		}
	}
}
