/*
 * Shared writer for log lines. When LogProperties has IsFileLocked set, one append-mode
 * StreamWriter with auto-flush stays open for the process. Otherwise each line opens the
 * configured file, appends to it and closes it again.
 */
using System;
using System.IO;
using System.Text;

namespace Brinevex.Common.Logging
{
	public class FileWriter
	{
		private readonly object writerLock = new object();

		private static FileWriter instance;

		private TextWriter writter;

		FileWriter(string filePath, Encoding encoding)
		{
			if (filePath != null && LogProperties.Instance.IsFileLocked)
			{
				try
				{
					writter = new StreamWriter(filePath, true, encoding) { AutoFlush = true };
				}
				catch (IOException)
				{
					// If the log file cannot be opened, a side file is named from the original
					// name plus a new GUID and .log, such as Log\app.<guid>.log.
					FileInfo fi = new FileInfo(filePath);
					filePath = Path.Combine(fi.Directory.FullName, fi.Name.Replace(fi.Extension, ""));

					writter = new StreamWriter(string.Format("{0}.{1}.log", filePath, Guid.NewGuid()), true, encoding) { AutoFlush = true };
				}
			}
		}

		internal static FileWriter Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new FileWriter(LogProperties.Instance.LogFilePath, Encoding.UTF8);
				}

				return instance;
			}
		}

		public void WriteLine(string value)
		{
			// The lock serialises lines from every logger so they do not interleave in the file.
			lock(writerLock)
			{
				if (LogProperties.Instance.IsFileLocked &&
					writter != null)
				{
					writter.WriteLine(value);
					return;
				}

				if (LogProperties.Instance.LogFilePath != null)
				{
					using (TextWriter writter = new StreamWriter(LogProperties.Instance.LogFilePath, true, Encoding.UTF8))
					{
						writter.WriteLine(value);
					}
				}
			}
		}
	}
}
