using System.IO;
using System.Collections.Generic;
using PelsaLio.InetSuite;


namespace PelsaLio.InetSuite
{
	/// <summary>
	/// Enumerates all files and directories withing the specified path
	/// </summary>
	public class SFtpFileSystemEnumerator : SFtpFileEnumerator
	{
		private IEnumerator<string> enumerator;

		#region SFtpFileEnumerator implementation

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
                if (enumerator != null)
                {
				    enumerator.Dispose();
                }
			}
			enumerator = null;
			base.Dispose(disposing);
		}

		/// <param name="path">File system path to be enumerated</param>
		/// <param name="fileMask">File system mask of files to be listed</param>
		public SFtpFileSystemEnumerator(string path, string fileMask)
			: base(path, fileMask)
		{
			if (StringUtils.IsEmpty(fileMask))
			{
				path = FileUtils.RemoveTrailingPathDelimiter(path);
				fileMask = Path.GetFileName(path);
				path = Path.GetDirectoryName(path);
			}

			this.enumerator = Directory
				.EnumerateFileSystemEntries(path, fileMask, SearchOption.TopDirectoryOnly)
				.GetEnumerator();

		}

		/// <summary>
		/// Gets the element in the collection at the current position of the enumerator
		/// </summary>
		public override SFtpFileInfo Current
		{
			get
			{
				var result = new SFtpFileInfo();
				var fileInfo = new FileInfo(enumerator.Current);

				result.FileName = fileInfo.Name;
				result.Attributes.SetDate(
					fileInfo.LastAccessTimeUtc, fileInfo.LastWriteTimeUtc);
				if (fileInfo.IsReadOnly)
				{
					result.Attributes.SetPermissions(SFtpFilePermissions.OwnerRead
						| SFtpFilePermissions.GroupRead | SFtpFilePermissions.OtherRead);
				} else 
				{
					result.Attributes.SetPermissions(SFtpFilePermissions.OwnerRead
						| SFtpFilePermissions.OwnerWrite | SFtpFilePermissions.OwnerExec
						| SFtpFilePermissions.GroupRead | SFtpFilePermissions.GroupWrite
						| SFtpFilePermissions.GroupExec | SFtpFilePermissions.OtherRead
						| SFtpFilePermissions.OtherWrite | SFtpFilePermissions.OtherExec);
				}

                if ((fileInfo.Attributes & FileAttributes.Directory) != 0)
				{
					result.Attributes.SetIsDir(true);
				} 
				else 
				{
					result.Attributes.SetSize(fileInfo.Length);
				}
				if ((fileInfo.Attributes & FileAttributes.ReparsePoint) != 0)
				{
					result.Attributes.SetIsLink(true);
				}

				return result;
			}
		}

		/// <summary>
		/// Advances the enumerator to the next element of the collection.
		/// </summary>
		/// <returns>Returns true if the enumerator was successfully advanced; if the enumerator has passed the 
		/// end of the collection, returns false.</returns>
		public override bool MoveNext()
		{
			return enumerator.MoveNext();
		}

		/// <summary>
		/// Sets the enumerator to its initial position. 
		/// </summary>
		public override void Reset()
		{
			enumerator.Reset();
		}

		#endregion
		
	}
}
