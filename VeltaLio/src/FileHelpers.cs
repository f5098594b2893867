namespace VeltaLio {
	using System;
	using System.IO;

	/// <summary>
	/// File and path helpers. Paths are joined with the separator of the platform the program
	/// runs on; a name written with '\' has it turned into that separator.
	/// </summary>
	public class FileHelpers {
		private static readonly char[] kSeparators = new char[] { '\\', '/' };

		/// <summary>
		/// Joins a directory and a name. A null name gives the directory; a rooted name wins.
		/// </summary>
		public static string AppendPath(string iDir, string iName) {
			if (iName == null)
				iName = "";
			return Path.Combine(iDir, iName.Replace('\\', Path.DirectorySeparatorChar));
		}

		public static string GetParent(string iPath) {
			string aPath = iPath.TrimEnd(kSeparators);
			int aIndex = aPath.LastIndexOfAny(kSeparators);
			if (aIndex <= 0)
				return iPath.Substring(0, 1);
			return aPath.Substring(0, aIndex);
		}

		/// <summary>
		/// The last part of a path; the root gives itself.
		/// </summary>
		public static string GetChild(string iPath) {
			string aPath = iPath.TrimEnd(kSeparators);
			if (aPath.Length == 0)
				return iPath;
			return aPath.Substring(aPath.LastIndexOfAny(kSeparators) + 1);
		}

		/// <summary>
		/// The extension without its dot ("xml"), or "" when there is none.
		/// </summary>
		public static string FileExtension(string iPath) {
			return Path.GetExtension(iPath).TrimStart('.');
		}

		public static void MakeFileWritable(string iPath) {
			if (File.Exists(iPath))
				File.SetAttributes(iPath, File.GetAttributes(iPath) & ~FileAttributes.ReadOnly);
		}

		/// <summary>
		/// Clears the read-only flag of a directory and of everything under it.
		/// </summary>
		public static void MakeDirWritable(string iPath) {
			DirectoryInfo aDir = new DirectoryInfo(iPath);
			aDir.Attributes &= ~FileAttributes.ReadOnly;
			foreach (string aFile in Directory.GetFiles(iPath))
				MakeFileWritable(aFile);
			foreach (string aSubDir in Directory.GetDirectories(iPath))
				MakeDirWritable(aSubDir);
		}

		public static bool CopyFile(string iSrc, string iDst) {
			File.Copy(iSrc, iDst, true);
			return true;
		}

		/// <summary>
		/// Puts the source file in place of the destination, which may or may not exist.
		/// </summary>
		public static bool ReplaceFile(string iSrc, string iDst) {
			MakeFileWritable(iDst);
			File.Copy(iSrc, iDst, true);
			return true;
		}

		public static bool DeleteFile(string iPath) {
			if (!File.Exists(iPath))
				return false;
			MakeFileWritable(iPath);
			File.Delete(iPath);
			return true;
		}
	}
}
