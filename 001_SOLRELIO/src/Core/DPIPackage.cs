using System.IO;

namespace SOLRELIO.Core
{
	/// <summary>
	/// The installed files of an application below its install folder.
	/// </summary>
	public class DPIPackage : IDPIPackage
	{
		private string _AbsolutePath;

		public DPIPackage(string absolutePath)
		{
			_AbsolutePath = absolutePath;
		}

		public string AbsolutePath
		{
			get { return _AbsolutePath; }
		}

		/// <summary>
		/// The path of a package file; a leading separator of the relative path is dropped.
		/// </summary>
		public string GetFileAbsoultePath(string relativePath)
		{
			return Path.Combine(_AbsolutePath, relativePath.TrimStart('\\', '/'));
		}
	}
}
