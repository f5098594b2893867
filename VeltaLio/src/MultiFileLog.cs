/*
 * Writes text lines to a rotating set of timestamp-named .txt files in one directory. Initialize
 * sets the directory, the name prefix and the limits. Start or Open then picks the current file,
 * and AddText appends to it, moving to a new file when the size limit would be passed. After each
 * new file, deleteOldest removes the files with the earliest creation times until no more than
 * mMaxFileCount .txt files remain. mFileLock serializes AddText and reads of the current file.
 */
using System;
using System.Data;
using System.IO;

namespace VeltaLio
{
	/// <summary>
	/// Summary description for MultiFileLog.
	/// </summary>
	public class MultiFileLog
	{
		private		string	mLogDirectoryName;
		private		string	mFilePrefix;
		private		long	mMaxFileSize   = 32000;
		private		long	mMaxFileCount  = 3;
		/// <summary>
		/// Null until Start or Open runs. While it is null or points at a missing file, AddText
		/// writes nothing.
		/// </summary>
		private		string	mCurrentFile   = null;
		private		object	mFileLock      = new object();

		public MultiFileLog()
		{
		}

		public bool Initialize (string	iBasePath,
								string	iFilePrefix,
								long	iMaxFileSize,
								long	iMaxFileCount)
		{
			try
			{
				mLogDirectoryName = iBasePath;
				// Creating the directory and then checking again reports failure as false instead
				// of as an exception.
				if( System.IO.Directory.Exists (iBasePath) == false )
				{
					System.IO.Directory.CreateDirectory (mLogDirectoryName);
					if( System.IO.Directory.Exists (iBasePath) == false )
						return false;
				}
				mFilePrefix      = iFilePrefix;
				mMaxFileSize     = iMaxFileSize;
				mMaxFileCount    = iMaxFileCount;
				return true;
			}
			catch
			{
				return false;
			}
		}

		public bool Finalize()
		{
			try 
			{
				mFileLock = null;
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// If you want to force a start completely over again
		/// </summary>
		public void Start()
		{
			mCurrentFile = makeFileName();
			StreamWriter sw = File.CreateText (mCurrentFile);
			sw.Close();
			deleteOldest();
		}


		/// <summary>
		/// Start, using the youngest file if possible
		/// </summary>
		public void Open()
		{
			// The newest .txt file by creation time is reused. A new file is made only when the
			// directory has none.
			mCurrentFile = getYoungest();
            if (mCurrentFile == null)
            {
                mCurrentFile = makeFileName();
                StreamWriter sw = File.CreateText(mCurrentFile);
                sw.Close();
            }
            deleteOldest();
		}

		public void End()
		{
			// AddText then finds no file and drops its text until Start or Open runs again.
			mCurrentFile = null;
		}

		public void AddText(string iString)
		{
			try
			{
				lock(mFileLock)
				{
					if( File.Exists( mCurrentFile ) == false )
						return;

					FileInfo currentFileInfo = new FileInfo(mCurrentFile);
					StreamWriter sw;
					// Compares characters, not bytes, and leaves out the line break that WriteLine
					// adds. With a limit of 32000, a file of length 31990 and a 20-character
					// string give 32010, which starts a new file.
					long newFileLength = currentFileInfo.Length + iString.Length;
					if (newFileLength > mMaxFileSize)
					{
						string myNewFile = makeFileName( );
						if (myNewFile == mCurrentFile)
						{
							sw = File.AppendText (mCurrentFile);
						}
						else
						{
							mCurrentFile = myNewFile;
							sw = File.CreateText( mCurrentFile );
							// Pruning runs after the new file exists, so the new file counts
							// toward the limit.
							deleteOldest();
						}
					}
					else
					{
						sw = File.AppendText (mCurrentFile);
					}
					sw.WriteLine (iString);
					sw.Close();
				}
			}
			catch
			{
			}
		}



		/// <summary>
		/// Get an array of strings of file names (full path)
		/// </summary>
		public string[] GetFiles()
		{
			string[] files = Directory.GetFiles(mLogDirectoryName, "*.txt");
			return SortFiles(files);
		}

		/// <summary>
		/// Get the text from a file
		/// </summary>
		public string GetText(string iFileName, bool iAppendCRLF)
		{
			string ret = "";
			TextReader tr;
			string readString;
			// Only reads of the current file take the lock, because AddText may be writing to that
			// file.
			if( iFileName == mCurrentFile )
			{
				lock(mFileLock)
				{
					tr = new StreamReader(iFileName);
					using (tr)
					{
						readString = tr.ReadLine ();
						while( readString != null )
						{
							ret += readString;
							if( iAppendCRLF == true )
								ret += "\r\n";
							readString = tr.ReadLine ();
						}
						tr.Close();
					}
				}
			}
			else
			{
                tr = new StreamReader(iFileName);
				using (tr)
				{
					readString = tr.ReadLine ();
					while( readString != null )
					{
						ret += readString;
						if( iAppendCRLF == true )
							ret += "\r\n";
						readString = tr.ReadLine ();
					}
					tr.Close();
				}
			}

			return ret;
		}

		public string makeFileName()
		{
			DateTime now = DateTime.Now;
			// Names have one-second resolution, so two rotations in the same second reuse one file,
			// which AddText then appends to.
			string fileName = mFilePrefix + now.Year.ToString("0000") + now.Month.ToString("00") + now.Day.ToString("00") +  now.Hour.ToString("00") +  now.Minute.ToString("00") + now.Second.ToString("00") + ".txt";
			return FileHelpers.AppendPath(mLogDirectoryName, fileName);
		}

		protected void deleteOldest()
		{
			// create and initialize a DirectoryInfo object
			DirectoryInfo dirInfo = new DirectoryInfo(mLogDirectoryName);

			// returns an array of all files
			FileInfo[] files = dirInfo.GetFiles("*.txt");

			// Counts every .txt file in the directory, whatever its prefix. The list is read again
			// after each delete so the loop can end.
			while( files.Length > mMaxFileCount )
			{
				int oldestIndex = 0;
				DateTime oldest = files[0].CreationTime;
				for( int i = 1; i < files.Length; ++ i )
				{
					if( files[i].CreationTime < oldest )
					{
						oldest = files[i].CreationTime;
						oldestIndex = i;
					}
				}
				File.Delete(files[oldestIndex].FullName);

				//get the files again
				files = dirInfo.GetFiles("*.txt");
			}
		}

		protected string getYoungest()
		{
			// create a DirectoryInfo object
			DirectoryInfo dirInfo = new DirectoryInfo(mLogDirectoryName);

			// returns an array of all files with the .txt extension
			FileInfo[] files = dirInfo.GetFiles("*.txt");
			if( files.Length == 0 )
				return null;

			int newestIndex = 0;
			DateTime newest = files[0].CreationTime;
			for( int i = 1; i < files.Length; ++ i )
			{
				if( files[i].CreationTime > newest )
				{
					newest = files[i].CreationTime;
					newestIndex = i;
				}
			}
			return files[newestIndex].FullName;
		}

		public string[] SortFiles(string[] strFiles)
		{			
			for (int i = strFiles.Length - 1; i > 0; i--)
			{
				for (int j = 0; j < i; j++)
				{
					// Swapping whenever the earlier name sorts lower leaves the array in
					// descending order, so with a single prefix the newest timestamp comes first.
					int compResult = string.Compare(strFiles.GetValue(j).ToString(), strFiles.GetValue(j + 1).ToString());
					if (compResult < 0)
					{
						string temp = strFiles.GetValue(j).ToString ();
						strFiles.SetValue(strFiles.GetValue(j + 1), j);
						strFiles.SetValue(temp, j + 1);
					}
				}
			}
			return strFiles;

		}

		/// <summary>
		/// Takes effect the next time deleteOldest runs from Start, Open or a rotation in AddText.
		/// </summary>
		public void setFilecount(int iFileCount)
		{
			// Just resets the file count.  Does not delete old files
			mMaxFileCount = iFileCount;
		}
	}
}
